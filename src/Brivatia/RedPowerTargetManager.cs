/*
 * Drives a charge wave through networks of RedChargeItem objects whose bounding zones overlap.
 * Items register with their zones in a lazily created singleton, and an entity that starts
 * charging adds root sources. Each UpdateWave call first rebuilds parent and child links from the
 * roots and collects leaf items. It then moves the set of active items along those links, using
 * elapsed time against each item's resistance, and pushes nearby rigid bodies. When the secondary
 * charge input is released or the charging entity is destroyed, a force burst is applied around
 * active items and the wave state is cleared, after a short sphere animation when visuals are on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivatia
{
    public class RedPowerTargetManager
    {
        /// <summary>
        /// Non-null only while at least one root source is held; RemoveRootSource clears it when
        /// the last source goes.
        /// </summary>
        private EntityBase currentInteractingEntity;
        /// <summary>
        /// Kept after charging stops, so release forces and wave updates can still read the
        /// entity's charge component.
        /// </summary>
        private EntityBase mostRecentInteractingEntity;
        private EntityBase previousInteractingEntity;
        /// <summary>
        /// Items the charging entity feeds directly; they seed each wave and are topped up to
        /// amplitude 1.
        /// </summary>
        private List<RedChargeItem> rootSources = new List<RedChargeItem>();
        /// <summary>
        /// The wave front: items that are building up resistance time or holding at a leaf.
        /// </summary>
        private List<RedChargeItem> activeTargets = new List<RedChargeItem>();
        /// <summary>
        /// Leaves found from the roots; cleared only on release or reset, so entries build up
        /// during a charge.
        /// </summary>
        private List<RedChargeItem> endTargets = new List<RedChargeItem>();
        private GameObject spherePrefab;
        /// <summary>
        /// Radius in world units for both the per-frame pushes and the release burst, and the scale
        /// factor of the explosion sphere.
        /// </summary>
        private float explosionRadius = 3.0f;
        private float elapsedExplosionTime;
        private bool exploding;
        private static RedPowerTargetManager instance = null;
        /// <summary>
        /// Runs parallel to allTargets: index i of each list belongs to the same registration, and
        /// length counts the pairs.
        /// </summary>
        private List<ZoneBase> boundingZones = new List<ZoneBase>();
        private List<RedChargeItem> allTargets = new List<RedChargeItem>();
        private int length;

        /// <summary>
        /// Created on first access and then held by the static field; the instance is driven from
        /// outside through the static methods.
        /// </summary>
        public static RedPowerTargetManager Instance
        {
            get
            {
                return instance ?? (instance = new RedPowerTargetManager());
            }
        }

        /// <summary>
        /// A repeated registration of the same item is ignored, so the two lists stay in step.
        /// </summary>
        private void _Register(RedChargeItem item, ZoneBase boundingZone, bool register)
        {
            if (register)
            {
                if (!allTargets.Contains(item))
                {
                    allTargets.Add(item);
                    boundingZones.Add(boundingZone);
                    length++;
                }
            }
            else
            {
                allTargets.Remove(item);
                boundingZones.Remove(boundingZone);
                length--;
            }
        }

        public static void Register(RedChargeItem item, ZoneBase boundingZone, bool register)
        {
            RedPowerTargetManager.Instance._Register(item, boundingZone, register);
        }

        /// <summary>
        /// Returns every registered item whose zone overlaps the given zone, in registration order.
        /// Entries registered with that same zone are excluded, so an item is not its own
        /// neighbour.
        /// </summary>
        private RedChargeItem[] _GetConnectedItems(ZoneBase zone)
        {
            List<RedChargeItem> connectedItems = new List<RedChargeItem>();

            for (int i = 0; i < length; ++i)
            {
                if ((boundingZones[i] != zone) && boundingZones[i].Overlaps(zone))
                {
                    connectedItems.Add(allTargets[i]);
                }
            }
            return connectedItems.ToArray();
        }

        public static RedChargeItem[] GetConnectedItems(ZoneBase zone)
        {
            return RedPowerTargetManager.Instance._GetConnectedItems(zone);
        }

        /// <summary>
        /// Records which entity is charging and adds the target only once, even if called every
        /// frame.
        /// </summary>
        public static void AddRootSource(RedChargeItem target, EntityBase entity)
        {
            RedPowerTargetManager.Instance.currentInteractingEntity = entity;
            RedPowerTargetManager.Instance.mostRecentInteractingEntity = entity;
            if (!RedPowerTargetManager.Instance.rootSources.Contains(target))
            {
                RedPowerTargetManager.Instance.rootSources.Add(target);
            }
        }

        public static void RemoveRootSource(RedChargeItem target)
        {
            if (RedPowerTargetManager.Instance.rootSources.Contains(target))
            {
                RedPowerTargetManager.Instance.rootSources.Remove(target);
            }

            if (RedPowerTargetManager.Instance.rootSources.Count == 0)
            {
                RedPowerTargetManager.Instance.currentInteractingEntity = null;
            }
        }

        public static void UpdateWave(float elapsed, bool useRawTriggerInput, bool useVisuals)
        {
            RedPowerTargetManager.Instance._UpdateWave(elapsed, useRawTriggerInput, useVisuals);
        }

        private void _UpdateWave(float elapsed, bool useRawTriggerInput, bool useVisuals)
        {
            // Links are rebuilt before movement so that children found this frame can receive the
            // wave.
            UpdateConduitNetworks(useVisuals);
            UpdateWaveMovement(elapsed, useRawTriggerInput, useVisuals);
            UpdateGamepadVibration(useRawTriggerInput);

            float secondaryActionInput = 0.0f;
            // True only on the single frame the secondary charge control is let go.
            bool wasSecondaryActionReleased = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out secondaryActionInput, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly);
            //Entity was destroyed while charging
            bool entityWasDestroyed = (!currentInteractingEntity && !ReferenceEquals(currentInteractingEntity, null));
            // Unity's overloaded bool reports a destroyed object as false while the C# reference
            // is still non-null; this catches that case and drops the dangling reference.
            if (entityWasDestroyed)
                currentInteractingEntity = null;
            previousInteractingEntity = currentInteractingEntity;

            // Release fires the burst. With visuals the lists survive until
            // VisualizeSphereExplosionOnRelease finishes; without visuals they are cleared at
            // once.
            if (wasSecondaryActionReleased || entityWasDestroyed)
            {
                ApplyForceOnRelease();
                if (!useVisuals)
                {
                    rootSources.Clear();
                    activeTargets.Clear();
                    endTargets.Clear();
                }
            }
        }

        /// <summary>
        /// Works in three passes. It drops parents for items that no longer border a root-fed
        /// neighbour, resetting each inactive item to amplitude 1 at its entry point. It relinks
        /// each root to its overlapping neighbours, and those neighbours to theirs. It then records
        /// every childless node reachable from a root as a leaf.
        /// </summary>
        private void UpdateConduitNetworks(bool useVisuals)
        {
            foreach (var target in allTargets)
            {
                if (target.GetParent())
                {
                    bool hasParentSource = false;
                    // An item keeps its parent only if some overlapping neighbour has a root
                    // source among its parents.
                    RedChargeItem[] rc_array_1 = GetConnectedItems(target.GetBoundingZone());
                    int rc_length = rc_array_1.Length;
                    for (int i = 0; i < rc_length; ++i)
                    {
                        RedChargeItem neighbor = rc_array_1[i];
                        List<RedChargeItem> parents = new List<RedChargeItem>();
                        neighbor.GetParents(ref parents);
                        foreach (var parent in parents)
                        {
                            if (rootSources.Contains(parent))
                            {
                                hasParentSource = true;
                            }
                        }
                    }

                    if (!hasParentSource)
                    {
                        target.SetParentToNull();
                    }
                }

                if (!activeTargets.Contains(target)) //Resets all non-active targets to 1 amplitude
                {
                    target.SetCurrentAmplitude(1);
                    // Parks the wave point on the item's entry point so the wave restarts there
                    // when the item is next activated.
                    Vector3 sourcePosition = GetSourcePosition(target);
                    target.SetWavePos(sourcePosition);
                    target.SetElapsedResistanceTime(0.0f);
                    if (useVisuals)
                        ResetSphere(target);
                }
            }

            if (rootSources.Count > 0)
            {
                foreach (var root in rootSources)
                {
                    RedChargeItem[] level_1 = GetConnectedItems(root.GetBoundingZone());
                    List<RedChargeItem> level1List = level_1.OfType<RedChargeItem>().ToList();
                    // Roots have no parent; their children are everything that overlaps their
                    // zone.
                    root.SetParentAndChildrenRecursive(null, level1List); //Recreate the root source's network
                    int l_length = level_1.Length;
                    for (int i = 0; i < l_length; ++i)
                    {
                        RedChargeItem neighbor = level_1[i];
                        RedChargeItem[] level_2 = GetConnectedItems(neighbor.GetBoundingZone());
                        List<RedChargeItem> level2List = level_2.OfType<RedChargeItem>().ToList();
                        // Each direct neighbour is parented to the root and given its own overlaps
                        // as children.
                        neighbor.SetParentAndChildrenRecursive(root, level2List);
                    }
                }

                foreach (var root in rootSources)
                {
                    List<RedChargeItem> nodes = new List<RedChargeItem>();
                    List<int> depths = new List<int>();
                    root.GetChildrenRecursive(0, ref nodes, ref depths);
                    foreach (var target in nodes)
                    {
                        // A node with no children is a dead end, where the wave stops and waits.
                        if (target.GetChildren().Count == 0)
                        {
                            if (!endTargets.Contains(target))
                            {
                                endTargets.Add(target);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances the wave one step. It refills the front from the roots when the front is empty
        /// or holds only leaves, and ticks each active item's resistance timer scaled by the charge
        /// input. When a timer runs out, the item hands the wave to its children. Finally it moves
        /// each node's wave point and visual sphere.
        /// </summary>
        private void UpdateWaveMovement(float elapsed, bool useRawTriggerInput, bool useVisuals)
        {
            if (mostRecentInteractingEntity)
            {
                // True when every active item is a leaf, meaning the wave has nowhere further to
                // go this round; also true when there are no active items.
                bool leavesAreAllActive = true;
                foreach (var target in activeTargets)
                {
                    if (!endTargets.Contains(target))
                    {
                        leavesAreAllActive = false;
                        break;
                    }
                }

                //Restart activeChildren if entity is still charging
                if ((activeTargets.Count == 0 || leavesAreAllActive) && rootSources.Count > 0)
                {
                    foreach (var root in rootSources)
                    {
                        if (!activeTargets.Contains(root))
                        {
                            activeTargets.Add(root);
                        }
                    }
                }

                EntityComponentChargePower chargePower = mostRecentInteractingEntity.GetEntityComponent<EntityComponentChargePower>();
                if (chargePower && activeTargets.Count > 0)
                {
                    float speedModifier = 0.0f;

                    if (useRawTriggerInput)
                    {
                        InputControllerSomerville.eControlType controlType = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;
                        // The value read for the held control becomes the speed multiplier
                        // directly.
                        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(controlType, out speedModifier, InputControllerSomerville.eTrigger.OnHeld);
                    }
                    else
                    {
                        // Without raw input the speed is a coarse step: intensity at or below 0.5
                        // runs at a tenth of full speed, and anything above runs at full speed.
                        if (chargePower.currentIntensity <= 0.5f)
                        {
                            speedModifier = 0.1f;
                        }
                        else
                        {
                            speedModifier = 1.0f;
                        }
                    }

                    // Changes are collected and applied after the loop, because altering
                    // activeTargets while enumerating it would throw.
                    List<RedChargeItem> addNextTargets = new List<RedChargeItem>();
                    List<RedChargeItem> removePrevTargets = new List<RedChargeItem>();

                    foreach (var target in activeTargets)
                    {
                        // Source nodes keep their amplitude topped up
                        if (rootSources.Contains(target))
                        {
                            target.SetCurrentAmplitude(1); // Enough to activate any target
                        }

                        float resistance = target.GetConductiveResistance();
                        float time = target.GetElapsedResistanceTime();
                        // Example: with resistance 0.5, speed 0.1 and 0.02 s frames, each frame
                        // adds 0.002, so the item needs 250 frames; at full speed it needs 25.
                        if (time < resistance)
                        {
                            target.SetElapsedResistanceTime(time += (elapsed * speedModifier));
                        }
                        else
                        {
                            // move the wave, boosting the amplitude by 1 on activation
                            int newAmplitude = target.GetCurrentAmplitude();
                            // The postfix increment passes the old value, so this item keeps its
                            // amplitude and only newAmplitude, now one higher, goes to its
                            // children. Example: a root at 1 gives its children 2, and they give
                            // theirs 3.
                            target.SetCurrentAmplitude(newAmplitude++);

                            if (!endTargets.Contains(target))// Don't propagate charge from dead ends
                            {
                                target.SetElapsedResistanceTime(0.0f);
                                // Only children whose parent is this item receive the wave, and
                                // each is queued once, so a shared neighbour is fed by a single
                                // parent.
                                foreach (var child in target.GetChildren())
                                {
                                    // parent already gave its node its amplitude so we should already be good to go
                                    if (child.GetParent() == target && !addNextTargets.Contains(child))
                                    {
                                        child.SetCurrentAmplitude(newAmplitude);
                                        addNextTargets.Add(child);
                                    }
                                }
                                // Leaves are never moved out here, so they stay active until a
                                // reset.
                                removePrevTargets.Add(target);
                            }
                        }
                    }

                    foreach (var adder in addNextTargets)
                    {
                        if (!activeTargets.Contains(adder))
                        {
                            activeTargets.Add(adder);
                        }
                    }

                    foreach (var remover in removePrevTargets)
                    {
                        if (activeTargets.Contains(remover))
                        {
                            activeTargets.Remove(remover);
                        }
                    }
                }

                //Used to calculate wave position
                foreach (var root in rootSources)
                {
                    List<RedChargeItem> nodes = new List<RedChargeItem>(); //Nodes (including root source)
                    List<int> depths = new List<int>(); //Depths from root source
                    root.GetChildrenRecursive(0, ref nodes, ref depths);

                    if (nodes.Count > 1) //Network has extended to at least 1 other node
                    {
                        foreach (var target in nodes)
                        {
                            Vector3 start = GetSourcePosition(target);
                            if (activeTargets.Contains(target))
                            {
                                // An active leaf sweeps from its entry point toward the far side
                                // of its own collider: start plus the bounds size, clamped back
                                // onto the bounds.
                                if (endTargets.Contains(target))
                                {
                                    Collider c = target.Owner().GetComponentInChildren<Collider>();
                                    Vector3 size = c.bounds.size;
                                    Vector3 overshoot = start + size;
                                    Vector3 end = c.ClosestPointOnBounds(overshoot);
                                    UpdateWavePos(target, start, end);
                                    if (useVisuals)
                                        UpdateVisualizationSphere(target);
                                }
                                else
                                {
                                    // With several children, each call overwrites the wave point,
                                    // so the last child in the list decides where it ends up this
                                    // frame.
                                    foreach (var child in target.GetChildren())
                                    {
                                        Collider cc = child.Owner().GetComponentInChildren<Collider>();
                                        Vector3 end = cc.ClosestPointOnBounds(start);
                                        UpdateWavePos(target, start, end);
                                        if (useVisuals)
                                            UpdateVisualizationSphere(target);
                                    }
                                }
                            }
                            else
                            {
                                // Inactive nodes hold their wave point at the entry point.
                                target.SetWavePos(start);
                                if (useVisuals)
                                    ResetSphere(target);
                            }
                        }
                    }
                }

            }

            // Once ApplyForceOnRelease has set exploding, the release animation runs from here
            // each frame.
            if (useVisuals && exploding)
                VisualizeSphereExplosionOnRelease(elapsed);
        }

        private void UpdateGamepadVibration(bool useRawTriggerInput)
        {
        }

        /// <summary>
        /// Places the wave point along start to end by the share of resistance time spent, and
        /// pushes loose rigid bodies near it. Example: 0.25 s out of 0.5 s puts the point halfway,
        /// and amplitude 2 gives an explosion force of 20 within a radius of 3.
        /// </summary>
        private void UpdateWavePos(RedChargeItem chargeItem, Vector3 startPosition, Vector3 endPosition)
        {
            if (mostRecentInteractingEntity)
            {
                EntityComponentChargePower chargePower = mostRecentInteractingEntity.GetEntityComponent<EntityComponentChargePower>();

                if (chargePower && chargePower.currentIntensity > 0.0f)
                {
                    float conductiveResistance = chargeItem.GetConductiveResistance();
                    float elapsedResistanceTime = chargeItem.GetElapsedResistanceTime();

                    Vector3 pointBetween = Vector3.Lerp(startPosition, endPosition, elapsedResistanceTime / conductiveResistance);

                    chargeItem.SetWavePos(pointBetween);

                    Collider[] nearbyColliders = Physics.OverlapSphere(pointBetween, explosionRadius);

                    float upwardsModifier = 0.5f; //(0.0f == the origin | 1.0f == upward)
                    float amplitudeMultiplier = 10.0f;

                    foreach (var col in nearbyColliders)
                    {
                        // A collider without a parent transform is searched from its own transform.
                        Rigidbody body = (col.transform.parent ? col.transform.parent : col.transform).GetComponentInChildren<Rigidbody>();
                        if (body && !body.isKinematic)
                        {
                            // Velocity is zeroed first, so each push starts from rest instead of
                            // stacking on earlier motion.
                            body.velocity = Vector3.zero;
                            body.AddExplosionForce(chargeItem.GetCurrentAmplitude() * amplitudeMultiplier,
                                pointBetween, explosionRadius, upwardsModifier);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spawns the item's sphere on demand, keeps it on the wave point, and scales its size and
        /// glow with amplitude. It does nothing while charge intensity is zero.
        /// </summary>
        private void UpdateVisualizationSphere(RedChargeItem waveSphere)
        {
            if (mostRecentInteractingEntity)
            {
                EntityComponentChargePower chargePower = mostRecentInteractingEntity.GetEntityComponent<EntityComponentChargePower>();

                if (chargePower && chargePower.currentIntensity > 0.0f)
                {
                    if (!waveSphere.GetSphereInstance() && waveSphere.GetShouldShowSphere())
                    {
                        waveSphere.SpawnSphere(spherePrefab);
                    }

                    GameObject sphereInstance = waveSphere.GetSphereInstance();
                    if (sphereInstance)
                    {
                        // A sphere coming back from hidden first snaps to the entry point.
                        if (!sphereInstance.activeInHierarchy)
                        {
                            sphereInstance.transform.position = GetSourcePosition(waveSphere);
                            sphereInstance.SetActive(true);
                        }

                        sphereInstance.transform.position = waveSphere.GetWavePos();

                        float scaleMultiplier = 0.1f;
                        // Example: amplitude 2 gives a fifth of the prefab's scale, and amplitude
                        // 10 matches it.
                        Vector3 amplitudeScale = spherePrefab.transform.localScale * (waveSphere.GetCurrentAmplitude() * scaleMultiplier);
                        waveSphere.GetSphereInstance().transform.localScale = amplitudeScale;

                        var sourceRenderer = spherePrefab.GetComponent<Renderer>();
                        var instanceRenderer = waveSphere.GetSphereInstance().GetComponent<Renderer>();
                        if (sourceRenderer)
                        {
                            Color sourceColor = sourceRenderer.sharedMaterial.color;
                            float sourceAlpha = sourceColor.a;
                            // Brightness grows with amplitude: a prefab alpha of 0.5 and amplitude
                            // 2 multiply the base color by 2.5.
                            Color amplitudeColor = sourceColor * (sourceAlpha + waveSphere.GetCurrentAmplitude());

                            if (instanceRenderer)
                            {
                                instanceRenderer.material.SetColor("_EmissionColor", amplitudeColor);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hides the sphere at the wave point and restores the prefab's color, emission and scale.
        /// It needs both the prefab and a spawned instance.
        /// </summary>
        private void ResetSphere(RedChargeItem target)
        {
            GameObject sphereInstance = target.GetSphereInstance();
            if (spherePrefab && sphereInstance)
            {
                sphereInstance.SetActive(false);
                sphereInstance.transform.position = target.GetWavePos();

                var sourceRenderer = spherePrefab.GetComponent<Renderer>();
                var instanceRenderer = target.GetSphereInstance().GetComponent<Renderer>();
                if (sourceRenderer)
                {
                    Color sourceColor = sourceRenderer.sharedMaterial.color;


                    if (instanceRenderer)
                    {
                        instanceRenderer.material.color = sourceRenderer.sharedMaterial.color;
                        instanceRenderer.material.SetColor("_EmissionColor", sourceColor);
                    }
                }

                var sourceScale = spherePrefab.transform.localScale;
                target.GetSphereInstance().transform.localScale = sourceScale;
            }
        }



        /// <summary>
        /// For each active item with a collider, bursts force out to every collider within
        /// explosionRadius. The burst starts from the item's entry point if it is a leaf, or from
        /// its wave point otherwise. Sets exploding whether or not a charge entity is present.
        /// </summary>
        private void ApplyForceOnRelease()
        {
            if (mostRecentInteractingEntity && mostRecentInteractingEntity.GetEntityComponent<EntityComponentChargePower>())
            {
                foreach (var target in activeTargets)
                {
                    Collider collider = target.Owner().GetComponentInChildren<Collider>();
                    if (collider)
                    {
                        Vector3 start = endTargets.Contains(target) ? GetSourcePosition(target) : target.GetWavePos();
                        Collider[] nearbyColliders = Physics.OverlapSphere(start, explosionRadius);
                        foreach (var col in nearbyColliders)
                        {
                            // Amplitude is recomputed for each collider, so the multipliers below
                            // never compound across hits. Example: amplitude 2 on a charged
                            // levitating item becomes 10, and a hit item with release force 3
                            // raises it to 30.
                            float amplitude = target.GetCurrentAmplitude();

                            ChargeTargetLevitate levitatingCharged = target.Owner().GetComponent<ChargeTargetLevitate>();
                            if (levitatingCharged && levitatingCharged.charged)
                            {
                                float multiplier = 5.0f;
                                amplitude *= multiplier;
                            }

                            RedChargeItem chargedComponent = col.GetComponentInParent<RedChargeItem>();
                            Rigidbody body = (col.transform.parent ? col.transform.parent : col.transform).GetComponentInChildren<Rigidbody>();
                            if (chargedComponent)
                            {
                                amplitude *= chargedComponent.GetReleaseForce();
                                // When the hit item reports this override, its release force
                                // replaces the computed value outright.
                                if (chargedComponent.CheatReleaseForce())
                                {
                                    amplitude = chargedComponent.GetReleaseForce();
                                }
                                // A hit charge item has its own rigidbody pushed and also receives
                                // the amplitude through ApplyForce.
                                body = chargedComponent.GetRigidbody();
                                chargedComponent.ApplyForce(amplitude);
                            }
                            if (body && !body.isKinematic)
                            {
                                body.velocity = Vector3.zero;
                                // Uses the full item-level amplitude with no upward bias, unlike
                                // the smaller per-frame push in UpdateWavePos.
                                body.AddExplosionForce(amplitude, start, explosionRadius);
                            }
                        }
                    }
                }
            }

            exploding = true;
        }

        /// <summary>
        /// Over 0.1 s of accumulated time, grows each non-root active sphere toward the prefab
        /// scale times explosionRadius and brightens its emission up to tenfold. After that it
        /// resets the spheres and the wave. Without a prefab, the wave is reset on the first call.
        /// </summary>
        private void VisualizeSphereExplosionOnRelease(float elapsed)
        {
            if (spherePrefab)
            {
                float expandTime = 0.1f;
                if (elapsedExplosionTime < expandTime)
                {
                    foreach (var target in activeTargets)
                    {
                        GameObject sphereInstance = target.GetSphereInstance();

                        if (spherePrefab && sphereInstance && !rootSources.Contains(target))
                        {
                            sphereInstance.SetActive(true);

                            Vector3 sourceScale = sphereInstance.transform.localScale;
                            Vector3 explosionScale = spherePrefab.transform.localScale * explosionRadius;

                            // The start scale is re-read from the instance each frame, so the
                            // growth eases in rather than following a straight line.
                            sphereInstance.transform.localScale = Vector3.Lerp(sourceScale, explosionScale, elapsedExplosionTime / expandTime);

                            var sourceRenderer = spherePrefab.GetComponent<Renderer>();
                            var instanceRenderer = sphereInstance.GetComponent<Renderer>();
                            if (sourceRenderer)
                            {
                                float intensity = 10.0f;
                                Color baseColor = sourceRenderer.sharedMaterial.GetColor("_EmissionColor");
                                Color emissiveIntensity = Color.Lerp(baseColor, baseColor * intensity, elapsedExplosionTime / expandTime);

                                if (instanceRenderer)
                                {
                                    instanceRenderer.material.color = Color.white;
                                    instanceRenderer.material.SetColor("_EmissionColor", emissiveIntensity);
                                }
                            }
                        }
                    }

                    elapsedExplosionTime += elapsed;
                }
                else
                {
                    foreach (var target in activeTargets)
                    {
                        ResetSphere(target);
                    }

                    // Clearing exploding here stops UpdateWaveMovement from calling this again.
                    ResetWave();
                }
            }
            else
            {
                ResetWave();
            }
        }

        /// <summary>
        /// Root sources are cleared too, so a charge that is still held must add its sources again
        /// through AddRootSource.
        /// </summary>
        private void ResetWave()
        {
            elapsedExplosionTime = 0.0f;
            rootSources.Clear();
            activeTargets.Clear();
            endTargets.Clear();
            exploding = false;
        }

        /// <summary>
        /// An item's entry point is the spot on its collider nearest its parent's owner, or nearest
        /// the player entity when it has no parent. Assumes a collider exists under the item's
        /// owner.
        /// </summary>
        private Vector3 GetSourcePosition(RedChargeItem target)
        {
            RedChargeItem parent = target.GetParent();
            Collider collider = target.Owner().GetComponentInChildren<Collider>();
            Vector3 point = parent == null ? AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position : parent.Owner().transform.position;
            return collider.ClosestPointOnBounds(point);
        }
    }
}
