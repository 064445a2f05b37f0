/*
 * Simulates sculptable blobs of sediment that a charge laser drags out of fixed sources, and keeps
 * a pooled registry of those blobs. Each frame a blob eases toward its target radius. It then
 * either follows the laser as the single shared cursor, or runs its Neutral, Solid or Liquid
 * rules. Last, it falls at a speed set by how many hops separate it from a source. Volume moves
 * between blobs through Feed and LoseSediment, and the cursor drains its neighbours. The manager
 * answers the geometric questions: containment, encapsulation, neighbours and a depth-first search
 * for a path to a source. Blobs are recycled through an inactive list rather than destroyed.
 */
using DG.Tweening;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.HighDefinition;

namespace brivatia
{
    public class LaserTargetSediment : RegisteredObject
    {
        public enum eState
        {
            Neutral,
            Solid,
            Liquid
        }

        [SerializeField] private Transform myTransform;

        [SerializeField] private SphereCollider liquidCollider;
        [SerializeField] private SphereCollider neutralCollider;
        [SerializeField] private BoxCollider solidCollider;

        [SerializeField] private ShapeSphere sphereShape;
        [SerializeField] private ShapeCuboid boxShape;

        [SerializeField] private Rigidbody rb;

        [Space]
        [SerializeField] private float radius = 1f;

        public MetaballEntity metaball;
        public ZoneBase boundingZone;

        /// <summary>
        /// Radius that radius eases toward at growthSpeed per second; Feed and LoseSediment change
        /// this, not radius directly.
        /// </summary>
        private float targetRadius;
        /// <summary>
        /// Margin added around the sphere in containment and overlap tests, and the smallest target
        /// radius a blob may keep before it is returned to the pool.
        /// </summary>
        private const float shell = 0.1f;
        private const float feedRate = 4f;
        public const float newBornDelta = 0.5f;

        private const float fourPi = 4 * Mathf.PI;
        private const float fourThirdPi = 4f / 3 * Mathf.PI;
        /// <summary>
        /// Unit-diameter sphere volume; CreateNewShape declares a local of the same name, so this
        /// constant does not affect it.
        /// </summary>
        private const float newBornVolume = Mathf.PI / 6f;

        private const float timeToGoBackToNeutral = 10;

        private const float baseDrag = 25;
        private const float growthSpeed = 1;

        private const float minFallSpeed = .5f;
        private const float maxFallSpeed = 10f;
        private const float fluidity = .2f;

        private const float friction = 20;
        private const float gravity = 9.8f;

        /// <summary>
        /// Single-slot result array so the neutral overlap test reports whether anything is hit
        /// without allocating.
        /// </summary>
        private Collider[] buffer = new Collider[1];
        private Collider myCollider;

        private ChargePowerLaser laser;
        private eState currentState = eState.Neutral;

        /// <summary>
        /// Static and therefore shared by all blobs: at most one blob is the cursor following the
        /// laser, and at most one is the main connection it sculpts from.
        /// </summary>
        private static LaserTargetSediment sedimentCursor;
        private static LaserTargetSediment mainConnection;

        /// <summary>
        /// Hop count to the nearest source as computed by SetFallingSpeedFromNeighbours; 1 means
        /// touching a source and 1000 means unreachable.
        /// </summary>
        public int connectionsToSource { get; private set; }

        private float stateTimer;
        private float fallSpeed;
        private float currentFallRate;

        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<LaserTargetSediment>.Register(this, register);
        }

        /// <summary>
        /// Order matters: radius easing runs first with overrideTargetRadius false so targetRadius
        /// survives. The state logic then sets fallSpeed, and Fall applies it in the same frame.
        /// Blobs without a Rigidbody skip the state logic but still fall.
        /// </summary>
        public override void OnUpdate(float deltaTime)
        {
            stateTimer += deltaTime;

            if (radius != targetRadius)
            {
                SetRadius(Mathf.MoveTowards(radius, targetRadius, growthSpeed * deltaTime), false);
            }

            if (sedimentCursor == this)
            {
                CursorUpdate(deltaTime);
            }
            else if (rb)
            {
                CommonUpdate(deltaTime);
            }

            Fall(deltaTime);
        }

        #region Updates
        /// <summary>
        /// Moves the cursor to the laser hit point. Inside a source it grows the laser's sculpt
        /// radius and adopts it. When the cursor leaves the main connection's volume, it tries to
        /// spawn a new blob at the closest point on that connection's zone so the trail stays
        /// continuous, then pulls volume from its neighbours. Sculpting ends as soon as the laser
        /// reports it is no longer sculpting.
        /// </summary>
        private void CursorUpdate(float deltaTime)
        {
            myTransform.position = laser.targetPoint;

            if (LaserTargetSedimentManager.IsInsideOfSource(myTransform.position))
            {
                laser.GrowSculptRadius();
                SetRadius(laser.sculptRadius, true);
            }

            if (mainConnection)
            {
                if (!mainConnection.Contains(myTransform.position))
                {
                    LaserTargetSediment newShape = CreateNewShape(mainConnection.boundingZone.GetClosestPoint(myTransform.position));

                    if (newShape)
                    {
                        newShape.SetAsMainConnection(laser);
                    }
                }

                SculptToThis(deltaTime);
            }

            if (!laser.IsSculpting())
            {
                StopSculpting();
            }
        }

        /// <summary>
        /// Runs the per-state behaviour, then either merges this blob into one that fully encloses
        /// it or recycles it when it has left the rendered area.
        /// </summary>
        private void CommonUpdate(float deltaTime)
        {
            switch (currentState)
            {
                case eState.Neutral:
                    // Collider is off only while a laser exists, is not aiming and holds Blue
                    // power; with no laser assigned it stays on.
                    myCollider.enabled = !laser || laser.IsAiming() || laser.CurrentPower != EntityComponentChargePower.Power.Blue;

                    if (myCollider.enabled)
                    {
                        // If anything in layer mask 512 overlaps the collider plus its shell, the
                        // collider shrinks by shell per second and the player's rigidbody gets
                        // friction drag. Otherwise it regrows at growthSpeed up to 0.5 and drag
                        // returns to 0.
                        if(Physics.OverlapSphereNonAlloc(transform.position, neutralCollider.radius * transform.lossyScale.x + shell, buffer, 512) > 0)
                        {
                            neutralCollider.radius -= shell * deltaTime;

                            AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase.ikManager.owningRigidbody.drag = friction;
                        }
                        else if(neutralCollider.radius < .5f)
                        {
                            neutralCollider.radius += growthSpeed * deltaTime;

                            AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase.ikManager.owningRigidbody.drag = 0;
                        }

                        neutralCollider.radius = Mathf.Clamp(neutralCollider.radius, 0, .5f);
                    }

                    // Neutral adds one hop per link, so depth raises fall speed quadratically.
                    SetFallingSpeedFromNeighbours(1);
                    break;
                case eState.Solid:
                    myCollider.enabled = !laser || laser.IsAiming() || laser.CurrentPower != EntityComponentChargePower.Power.Blue;

                    // Solid uses offset 0 and then subtracts minFallSpeed. A solid blob touching a
                    // source gets 0.5 - 0.5 = 0 and is also forced to 0 below. A solid blob two
                    // hops out (count 2) gets 2*2*0.5*0.2 + 0.5 - 0.5 = 0.4.
                    SetFallingSpeedFromNeighbours(0);
                    fallSpeed -= minFallSpeed;

                    if (connectionsToSource == 1)
                    {
                        fallSpeed = 0;
                    }

                    break;
                case eState.Liquid:
                    // While the laser hit point is inside, the liquid collider shrinks by 1 per
                    // second. Once the beam's line no longer passes through the blob, it regrows
                    // by shell per second, clamped to 0..0.5.
                    if (Contains(laser.targetPoint))
                    {
                        liquidCollider.radius -= deltaTime;
                        liquidCollider.radius = Mathf.Clamp(liquidCollider.radius, 0, .5f);
                    }
                    else if(!LaserGoesThrough())
                    {
                        liquidCollider.radius += shell * deltaTime;
                        liquidCollider.radius = Mathf.Clamp(liquidCollider.radius, 0, .5f);
                    }

                    // Liquid reverts to Neutral ten seconds after it was entered, because
                    // SetSedimentState resets stateTimer.
                    if (stateTimer >= timeToGoBackToNeutral)
                    {
                        SetSedimentState(eState.Neutral);
                    }
                    break;
            }

            LaserTargetSediment encapsulator = LaserTargetSedimentManager.IsEncapsulated(this);

            // The enclosing blob receives this blob's full sphere volume 4/3*pi*r^3 before this
            // one is pooled. The cursor is excluded so it cannot absorb blobs while sculpting.
            if (encapsulator && encapsulator != sedimentCursor)
            {
                encapsulator.Feed(fourThirdPi * radius * radius * radius);

                LaserTargetSedimentManager.Destroy(this);
            }
            else if (!LaserTargetSedimentManager.IsRendered(this))
            {
                LaserTargetSedimentManager.Destroy(this);
            }
        }

        /// <summary>
        /// Speeds up toward fallSpeed at gravity (9.8 per second squared) but slows down at
        /// friction (20 per second squared), so braking is about twice as fast as accelerating. It
        /// then moves straight down by the current rate.
        /// </summary>
        private void Fall(float deltaTime)
        {
            if (currentFallRate < fallSpeed)
            {
                currentFallRate = Mathf.MoveTowards(currentFallRate, fallSpeed, gravity * deltaTime);
            }
            else if (currentFallRate > fallSpeed)
            {
                currentFallRate = Mathf.MoveTowards(currentFallRate, fallSpeed, friction * deltaTime);
            }

            Vector3 pos = myTransform.position;
            pos.y -= currentFallRate * deltaTime;
            myTransform.position = pos;
        }

        /// <summary>
        /// Derives connectionsToSource as the smallest neighbour count plus offset, then fallSpeed
        /// = n*n*0.5*0.2 + 0.5. For example, n = 3 gives 9*0.1 + 0.5 = 1.4. Touching a source gives
        /// n = 1 and 0.5. No neighbours, or no path to any source, gives 1000 and the maximum of
        /// 10.
        /// </summary>
        private void SetFallingSpeedFromNeighbours(int offset)
        {
            if (LaserTargetSedimentManager.IsDirectlyConnectedToSource(this))
            {
                connectionsToSource = 1;
                fallSpeed = minFallSpeed;
                return;
            }

            LaserTargetSediment[] connections = LaserTargetSedimentManager.GetConnectedTargets(this);

            if (connections.Length == 0 || !LaserTargetSedimentManager.IsConnectedToSource(this))
            {
                connectionsToSource = 1000;
                fallSpeed = maxFallSpeed;
                return;
            }

            // Reads counts that neighbours computed earlier this frame or in the last one, so
            // depth values settle over several frames rather than instantly.
            connectionsToSource = connections[0].connectionsToSource + offset;
            foreach (LaserTargetSediment oneConn in connections)
            {
                if (oneConn.connectionsToSource + offset < connectionsToSource)
                {
                    connectionsToSource = oneConn.connectionsToSource + offset;
                }
            }

            fallSpeed = connectionsToSource * connectionsToSource * minFallSpeed * fluidity + minFallSpeed;
        }
        #endregion

        /// <summary>
        /// Converts a volume gain into a radius gain using the current surface area. For example,
        /// at radius 1 a gain of 0.08 adds about 0.08 / 12.57 = 0.0064 to targetRadius.
        /// </summary>
        private void Feed(float rate)
        {
            targetRadius += GetDeltaRadiusFromDeltaVolume(rate);
        }

        /// <summary>
        /// Shrinks targetRadius by the radius equivalent of the lost volume. A NaN result counts as
        /// 0, and anything under shell pools the blob, releasing the laser first if this blob is
        /// the cursor.
        /// </summary>
        protected virtual void LoseSediment(float rate, LaserTargetSediment leecher)
        {
            float newRadius = targetRadius - GetDeltaRadiusFromDeltaVolume(rate);

            if(float.IsNaN(newRadius))
            {
                newRadius = 0;
            }

            if (newRadius < shell)
            {
                if (sedimentCursor == this)
                {
                    StopSculpting();
                }

                LaserTargetSedimentManager.Destroy(this);
            }
            else
            {
                targetRadius = newRadius;
            }
        }

        /// <summary>
        /// Newborn volume term is max(0.5*r^3, shell), its cube root is the new radius, and times
        /// 4/3*pi it is the volume this blob gives up. For example, at r = 1 the new radius is
        /// 0.5^(1/3), about 0.794, and the lost volume is about 2.09. A blob is created only when
        /// the point lies in no blob or only in the cursor.
        /// </summary>
        private LaserTargetSediment CreateNewShape(Vector3 position)
        {
            float newBornVolume = Mathf.Max(0.5f * radius * radius * radius, shell);
            float deltaVolume = newBornVolume * fourThirdPi;
            float newBornRadius = Mathf.Pow(newBornVolume, 1f / 3f);

            if (newBornRadius <= radius)
            {
                GetCombinedRadius(radius, -newBornRadius);
            }

            LaserTargetSediment creator = LaserTargetSedimentManager.IsInside(position);

            if (!creator || creator == sedimentCursor)
            {
                LaserTargetSediment newSediment = LaserTargetSedimentManager.Create(position, newBornRadius);

                if (newSediment)
                {
                    // The new blob becomes the main connection, so the cursor's next containment
                    // test is made against it.
                    newSediment.SetAsMainConnection(laser);
                    LoseSediment(deltaVolume, newSediment);
                }
            }

            return null;
        }

        /// <summary>
        /// Recursively turns connected blobs within radius of originPoint to Solid. chain records
        /// visited blobs so cycles do not recurse forever. Sources always stop the spread. While
        /// inSolid is true the spread passes through blobs that are already solid; the first
        /// non-solid blob clears the flag, after which an already-solid blob ends that branch.
        /// </summary>
        public void SpreadSolidify(Vector3 originPoint, float radius, List<LaserTargetSediment> chain, bool inSolid)
        {
            if ((myTransform.position - originPoint).sqrMagnitude > radius * radius)
            {
                return;
            }

            bool continueChain = currentState != eState.Solid;

            if (inSolid)
            {
                continueChain = true;
                if(currentState != eState.Solid)
                {
                    inSolid = false;
                }
            }

            if (this is LaserTargetSedimentSource || !continueChain)
            {
                return;
            }

            chain.Add(this);

            SetSedimentState(eState.Solid);
            foreach (LaserTargetSediment connections in LaserTargetSedimentManager.GetConnectedTargets(this))
            {
                if (!chain.Contains(connections))
                {
                    connections.SpreadSolidify(originPoint, radius, chain, inSolid);
                }
            }
        }

        /// <summary>
        /// Called on the blob the laser starts on: it spawns the cursor blob at the hit point with
        /// the laser's sculpt radius and makes itself the main connection. Nothing changes if the
        /// point is outside the renderer bounds and creation fails.
        /// </summary>
        public void StartSculpting(ChargePowerLaser source, Vector3 position)
        {
            laser = source;

            LaserTargetSediment newSculptPart = LaserTargetSedimentManager.Create(position, laser.sculptRadius);

            if (newSculptPart)
            {
                newSculptPart.SetAsCursor(laser);
                SetAsMainConnection(laser);
            }
        }

        /// <summary>
        /// Splits feedRate*deltaTime evenly as a loss across all connected blobs and gains the same
        /// total, so the volume moved is conserved. For example, with two neighbours at deltaTime
        /// 0.02, each loses 0.04 and the cursor gains 0.08.
        /// </summary>
        private void SculptToThis(float deltaTime)
        {
            LaserTargetSediment[] connections = LaserTargetSedimentManager.GetConnectedTargets(this);
            float connCount = connections.Length;

            if (connCount > 0)
            {
                float volumeRate = feedRate * deltaTime / connCount;

                for (int i = 0; i < connections.Length; i++)
                {
                    connections[i].LoseSediment(volumeRate, this);
                }

                Feed(feedRate * deltaTime);
            }
        }

        private void StopSculpting()
        {
            if (sedimentCursor == this)
            {
                sedimentCursor = null;
                laser.StopSculpting();
            }
        }

        private void SetAsCursor(ChargePowerLaser source)
        {
            sedimentCursor = this;
            laser = source;
        }

        private void SetAsMainConnection(ChargePowerLaser source)
        {
            mainConnection = this;
            laser = source;
        }

        /// <summary>
        /// Enables only the collider for the new state and resets stateTimer and the player's
        /// rigidbody drag. Neutral also zeroes the current fall rate, and Liquid sets the fall
        /// target to the maximum. Solid renders the metaball as a box; the other states render it
        /// as a sphere.
        /// </summary>
        public void SetSedimentState(eState newState)
        {
            currentState = newState;

            stateTimer = 0;


            neutralCollider.enabled = currentState == eState.Neutral;
            solidCollider.enabled = currentState == eState.Solid;
            liquidCollider.enabled = currentState == eState.Liquid;

            AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase.ikManager.owningRigidbody.drag = 0;

            switch (currentState)
            {
                case eState.Neutral:
                    currentFallRate = 0;

                    metaball.m_isBox = false;
                    myCollider = neutralCollider;
                    sphereShape.enabled = true;
                    boxShape.enabled = false;
                    break;
                case eState.Solid:
                    metaball.m_isBox = true;
                    myCollider = solidCollider;
                    sphereShape.enabled = false;
                    boxShape.enabled = true;
                    break;
                case eState.Liquid:
                    fallSpeed = maxFallSpeed;

                    metaball.m_isBox = false;
                    myCollider = liquidCollider;
                    sphereShape.enabled = true;
                    boxShape.enabled = false;
                    break;
            }
        }

        public virtual float GetRadius()
        {
            return radius;
        }

        /// <summary>
        /// The object scale is the diameter, while the sphere shape scale is radius plus shell. The
        /// cursor writes its radius back to the laser so the two stay in step. OnUpdate passes
        /// false so easing does not overwrite targetRadius.
        /// </summary>
        public virtual void SetRadius(float newRadius, bool overrideTargetRadius = true)
        {
            radius = newRadius;

            boxShape.transform.localScale = transform.localScale = radius * 2 * Vector3.one;
            sphereShape.transform.localScale = (radius + shell) * Vector3.one;

            if (overrideTargetRadius)
            {
                targetRadius = radius;
            }

            if (sedimentCursor == this)
            {
                laser.sculptRadius = radius;
            }
        }

        private float GetDeltaRadiusFromDeltaVolume(float deltaVolume)
        {
            // First-order sphere relation dr = dV / (4*pi*r^2), which is valid for small changes;
            // it uses radius, not targetRadius.
            return deltaVolume / (fourPi * radius * radius);
        }

        private float GetCombinedRadius(float radius1, float radius2)
        {
            return Mathf.Pow(radius1 * radius1 * radius1 + radius2 * radius2 * radius2, 1f / 3f);
        }

        protected virtual bool Overlaps(LaserTargetSediment target)
        {
            return (myTransform.position - target.transform.position).magnitude <= radius + target.radius + shell;
        }

        public virtual bool Contains(Vector3 point)
        {
            return (myTransform.position - point).sqrMagnitude <= (radius + shell) * (radius + shell);
        }

        /// <summary>
        /// Line-sphere test: it substitutes the line through the laser origin and target point into
        /// the sphere of radius plus shell. A non-negative discriminant of the quadratic means the
        /// infinite line touches the sphere, whether or not the hit lies between the two points.
        /// </summary>
        private bool LaserGoesThrough()
        {
            Vector3 D = laser.GetOrigin();
            Vector3 E = laser.targetPoint;
            Vector3 C = myTransform.position;

            float a = (E - D).sqrMagnitude;
            float b = 2 * Vector3.Dot((E - D), (D - C));
            float c = C.sqrMagnitude + D.sqrMagnitude - 2 * Vector3.Dot(C, D) - (radius + shell) * (radius + shell);

            return b * b - 4 * a * c >= 0;
        }

        /// <summary>
        /// Runs when the manager pools the blob through SetActive(false); it stops physics drift
        /// and unregisters from the active set.
        /// </summary>
        private void OnDisable()
        {
            if (rb)
            {
                rb.velocity = Vector3.zero;
            }

            if (isRegistered && DoRegister(false)) isRegistered = false;
        }
    }

    public class LaserTargetSedimentManager : RegisteredObjectManagerSingleton<LaserTargetSediment>
    {
        [SerializeField] private LaserTargetSediment prefab;
        [SerializeField] private MetaballRenderer metaballRenderer;

        /// <summary>
        /// Pool of deactivated blobs; _Create reuses from the front before instantiating a new one.
        /// </summary>
        private List<LaserTargetSediment> inactiveItems = new List<LaserTargetSediment>();
        private List<LaserTargetSedimentSource> sources = new List<LaserTargetSedimentSource>();

        /// <summary>
        /// Added to a squared radius, so the reach grows less than linearly. At radius 1 the reach
        /// is sqrt(1.4), about 1.18.
        /// </summary>
        private const float buffer = 0.4f;

        public static LaserTargetSedimentManager Instance
        {
            get { return instance as LaserTargetSedimentManager; }
        }

        public static LaserTargetSediment Create(Vector3 position, float radius)
        {
            return Instance._Create(position, radius);
        }

        public static void Destroy(LaserTargetSediment item)
        {
            Instance._Destroy(item);
        }

        /// <summary>
        /// Refuses, and returns null, for any position outside the metaball renderer's bounds.
        /// Pooled blobs keep the renderer they were given on first instantiation. Every returned
        /// blob starts Neutral with both its radius and target radius set.
        /// </summary>
        private LaserTargetSediment _Create(Vector3 position, float radius)
        {
            if (!metaballRenderer.m_renderer.bounds.Contains(position))
            {
                Debug.Log("attempt to create out of bounds");
                return null;
            }

            LaserTargetSediment newItem;

            if (inactiveItems.Count > 0)
            {
                newItem = inactiveItems[0];
                inactiveItems.RemoveAt(0);
                newItem.transform.position = position;
                newItem.gameObject.SetActive(true);
            }
            else
            {
                newItem = Instantiate(prefab, position, Quaternion.identity, instance.transform);
                newItem.metaball.m_renderer = metaballRenderer;
            }

            newItem.SetRadius(radius);
            newItem.SetSedimentState(LaserTargetSediment.eState.Neutral);

            return newItem;
        }

        private void _Destroy(LaserTargetSediment item)
        {
            inactiveItems.Add(item);
            item.SetSedimentState(LaserTargetSediment.eState.Neutral);
            item.gameObject.SetActive(false);
        }

        public static LaserTargetSediment IsInside(Vector3 position)
        {
            return Instance._IsInside(position);
        }

        public static LaserTargetSediment IsEncapsulated(LaserTargetSediment target)
        {
            return Instance._IsEncapsulated(target);
        }

        public static LaserTargetSediment[] GetConnectedTargets(LaserTargetSediment source)
        {
            return Instance._GetConnectedTargets(source);
        }

        public static bool IsRendered(LaserTargetSediment source)
        {
            if (!source.gameObject.activeInHierarchy)
            {
                return false;
            }
            // A blob counts as rendered if the point of its zone closest to the renderer's centre
            // falls inside the renderer's bounds.
            return Instance.metaballRenderer.m_renderer.bounds.Contains(source.boundingZone.GetClosestPoint(Instance.metaballRenderer.transform.position));
        }

        private LaserTargetSediment _IsInside(Vector3 position)
        {
            foreach (LaserTargetSediment item in ActiveItems)
            {
                if (item.Contains(position))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the point on the target's sphere that lies farthest from each other blob's centre.
        /// If that point falls within the other blob's squared radius plus buffer, the other blob
        /// encloses the target and the first such blob is returned.
        /// </summary>
        private LaserTargetSediment _IsEncapsulated(LaserTargetSediment target)
        {
            Vector3 pos = target.transform.position;
            float rad = target.GetRadius();

            foreach (LaserTargetSediment item in ActiveItems)
            {
                if (item == target)
                {
                    continue;
                }

                Vector3 itemPos = pos - item.transform.position;
                float dist = itemPos.magnitude;

                if ((pos + rad * itemPos / dist - item.transform.position).sqrMagnitude <= item.GetRadius() * item.GetRadius() + buffer)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Neighbours are blobs whose zone's closest point to the source centre lies within the
        /// source's squared radius plus buffer. Only the source's radius is used, so the relation
        /// need not be symmetric between a small and a large blob.
        /// </summary>
        private LaserTargetSediment[] _GetConnectedTargets(LaserTargetSediment source)
        {
            List<LaserTargetSediment> connections = new List<LaserTargetSediment>();

            foreach (LaserTargetSediment item in ActiveItems)
            {
                if (item == source)
                {
                    continue;
                }

                if ((source.transform.position - item.boundingZone.GetClosestPoint(source.transform.position)).sqrMagnitude < source.GetRadius() * source.GetRadius() + buffer)
                {
                    connections.Add(item);
                }
            }

            return connections.ToArray();
        }

        #region Connection to source
        public static bool RegisterSedimentSource(LaserTargetSedimentSource source, bool register)
        {
            Instance._RegisterSedimentSource(source, register);

            return true;
        }

        /// <summary>
        /// Passing one list as both the visited set and the chain is harmless, because the chain is
        /// only appended on the successful return path.
        /// </summary>
        public static LaserTargetSedimentSource IsConnectedToSource(LaserTargetSediment target)
        {
            List<LaserTargetSediment> checkedList = new List<LaserTargetSediment>();

            return Instance._IsRecursivelyConnectedToSource(target, checkedList, checkedList);
        }

        public static LaserTargetSedimentSource IsDirectlyConnectedToSource(LaserTargetSediment target)
        {
            return Instance._IsDirectlyConnectedToSource(target);
        }

        public static bool IsInsideOfSource(Vector3 position)
        {
            return Instance._IsInsideOfSource(position);
        }

        /// <summary>
        /// Chain is filled as the recursion unwinds. It starts with the blob touching a source and
        /// ends with target, and it is empty if no path exists.
        /// </summary>
        public static LaserTargetSediment[] GetConnectionsToSource(LaserTargetSediment target)
        {
            List<LaserTargetSediment> checkedList = new List<LaserTargetSediment>();
            List<LaserTargetSediment> chain = new List<LaserTargetSediment>();

            Instance._IsRecursivelyConnectedToSource(target, checkedList, chain);

            return chain.ToArray();
        }

        /// <summary>
        /// Depth-first search: a blob is marked visited before its neighbours are explored, so each
        /// blob is expanded at most once per query. The first source reached wins, which is not
        /// necessarily the nearest.
        /// </summary>
        private LaserTargetSedimentSource _IsRecursivelyConnectedToSource(LaserTargetSediment target, List<LaserTargetSediment> checkedList, List<LaserTargetSediment> chain)
        {
            LaserTargetSedimentSource connection = _IsDirectlyConnectedToSource(target);

            if (connection)
            {
                chain.Add(target);
                return connection;
            }

            checkedList.Add(target);
            foreach(LaserTargetSediment item in GetConnectedTargets(target))
            {
                if(checkedList.Contains(item))
                {
                    continue;
                }

                connection = _IsRecursivelyConnectedToSource(item, checkedList, chain);

                if(connection)
                {
                    chain.Add(target);
                    return connection;
                }
            }

            return null;
        }

        private LaserTargetSedimentSource _IsDirectlyConnectedToSource(LaserTargetSediment target)
        {
            foreach (LaserTargetSedimentSource source in sources)
            {
                if ((target.transform.position - source.boundingZone.GetClosestPoint(target.transform.position)).sqrMagnitude < target.GetRadius() * target.GetRadius() + buffer)
                {
                    return source;
                }
            }

            return null;
        }

        /// <summary>
        /// Registering adds a source once even if it is called repeatedly; unregistering removes it
        /// if present.
        /// </summary>
        private void _RegisterSedimentSource(LaserTargetSedimentSource source, bool register)
        {
            if(register && !sources.Contains(source))
            {
                sources.Add(source);
            }
            else if(!register)
            {
                sources.Remove(source);
            }
        }

        private bool _IsInsideOfSource(Vector3 position)
        {
            foreach (LaserTargetSedimentSource source in sources)
            {
                if (source.Contains(position))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
    }
}
