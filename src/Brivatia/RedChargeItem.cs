/*
 * Lets an object react to a held charge input from the player. When the player stands inside a
 * cylinder around the object or its bounding zone, faces it and holds requiredInput, the object is
 * added to RedPowerTargetManager as a root power source. A per-frame state machine registers the
 * item, then cycles through Idle, Charged and Released, vibrating the rigidbody while charge
 * arrives directly or through its power-source chain. Items form a tree through myPowerSource and
 * myChildren, which SetParentAndChildrenRecursive builds from the manager's connected items and
 * the Get methods walk.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace brivatia
{
    public class RedChargeItem : MonoBehaviour
    {
        [Header("Activation criteria")] [SerializeField] [Tooltip("If this is zero, it bugs out.")]
        private float activationRadiusXZ = 1.0f;
        [SerializeField] [Tooltip("If this is zero, it bugs out.")]
        private float activationRadiusY = 2.0f;
        [SerializeField] private float activationFacingRange = 90.0f;
        /// <summary>
        /// Setting this to None removes the input requirement, so HasRequiredInput always returns
        /// true.
        /// </summary>
        [SerializeField] private InputControllerSomerville.eControlType requiredInput =
            InputControllerSomerville.eControlType.ContextActionSecondaryCharge;

        /// <summary>
        /// When set, distances are measured from the closest point of this zone instead of from
        /// this transform.
        /// </summary>
        [SerializeField] private ZoneBase boundingZone;

        [SerializeField] [Range(0.1f, 1.0f)]
        private float baseVibrationIntensity = 0.1f;
        
        [Header("Vibration and Force")] [SerializeField] private Rigidbody myRigidbody;

        [SerializeField] [Tooltip("The higher this number, the more time it takes for vibration to travel through this object.")] [Range(1, 10)]
        private int conductiveResistance = 1;

        [SerializeField] 
        [Range(1.0f, 10.0f)]
        private float releaseForce = 1.0f;
        
        [SerializeField] [Tooltip("Sometimes it's really annoying getting the end target to be blasted away at just the right force, so we can fake it if necessary.")] 
        private bool cheatReleaseForce;
        
        [Header("Visuals")]
        [SerializeField] private bool showSphere = true;
        private GameObject waveVisualizationSphere;
        private Vector3 wavePos;
        
        private enum eState
        {
            Initializing,
            Idle,
            Charged,
            Released
        }

        private eState currentState = eState.Initializing;

        private EntityBase currentClient;
        private EntityComponentMasterPlayerController masterPlayerController;
        private EntityComponentIKManagerBiped entityComponentIKManager;
        /// <summary>
        /// Together with myPowerSource this forms the charge tree; StopCharging clears both links
        /// for this item.
        /// </summary>
        private List<RedChargeItem> myChildren = new();
        private RedChargeItem myPowerSource;
        
        /// <summary>
        /// Rest position, recorded on every Idle frame; vibration offsets from it and StopCharging
        /// restores it.
        /// </summary>
        private Vector3 originalPos;
        private float elapsedResistanceTime;
        private int currentAmplitude;
        
        private void OnDisable()
        {
        }
        
        private void OnDestroy()
        {
        }
        
        protected virtual void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // The start conditions are checked every frame, so OnInteractionStart and
                // AddRootSource run on each frame they hold, not only the first.
                EntityBase client = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
                if (HasRequiredInput() && IsTriggered(client))
                {
                    OnInteractionStart(client);
                }

                // The end check and the state update run on every ready frame, even without input.
                CheckForInteractionEnd();
                UpdateState();
            }
        }

        private void OnInteractionStart(EntityBase client)
        {
            currentClient = client;
            entityComponentIKManager = client.GetEntityComponent<EntityComponentIKManagerBiped>();
            masterPlayerController = client.GetEntityComponent<EntityComponentMasterPlayerController>();
            RedPowerTargetManager.AddRootSource(this, client);
        }

        private void CheckForInteractionEnd()
        {
            if (currentClient)
            {
                // Releasing the input only clears the client. The root source is removed from
                // RedPowerTargetManager only when the player leaves the area or turns away.
                if (!IsTriggered(currentClient) || !HasRequiredInput())
                {
                    if (!IsTriggered(currentClient))
                    {
                        RedPowerTargetManager.RemoveRootSource(this);
                    }
                            
                    currentClient = null;
                }
            }
        }

        private bool IsTriggered(EntityBase client)
        {
            // A null client is never triggered. Otherwise the area test runs first, and the facing
            // test runs only if that passed.
            bool triggered = client != null;
            if (client)
            {
                if (triggered)
                {
                    triggered = IsInTriggerArea(client);
                }

                if (triggered)
                {
                    triggered = IsFacingTarget(client);
                }
            }

            return triggered;
        }
        
        private bool IsInTriggerArea(EntityBase client)
        {
            // Offset from the nearest point of the zone (or this transform) to the client, tested
            // as a vertical cylinder. With radii 1 and 2, an offset of (0.6, 1.5, 0.6) has squared
            // horizontal length 0.72 ≤ 1 and height 1.5 ≤ 2, so it counts as inside.
            Vector3 toClient = client.WorldPosition - (boundingZone ? boundingZone.GetClosestPoint(client.WorldPosition) : transform.position);
            bool isInsideArea = true;
            Vector3 toClientXZ = toClient;
            toClientXZ.y = 0;
            isInsideArea = toClientXZ.sqrMagnitude <= activationRadiusXZ * activationRadiusXZ;
            if (isInsideArea)
            {
                isInsideArea = Mathf.Abs(toClient.y) <= activationRadiusY;
            }

            return isInsideArea;
        }
        
        private bool IsFacingTarget(EntityBase client)
        {
            // Only the direction to the item is flattened, not the client's forward. The facing
            // range is the full cone width, so 90 accepts angles under 45 degrees.
            Vector3 toTarget = transform.position - client.WorldPosition;
            toTarget.y = 0;
            bool isFacingTarget = Vector3.Angle(client.PositionTracker.forward, toTarget) < activationFacingRange * 0.5f;

            return isFacingTarget;
        }
        
        private bool HasRequiredInput()
        {
            if (requiredInput != InputControllerSomerville.eControlType.None)
            {
                if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                        requiredInput, InputControllerSomerville.eTrigger.OnHeld))
                {
                    return true;
                }

                return false;
            }
            
            return true;
        }
        
        public bool IsCharged()
        {
            // True while a client holds the input here, or while any power source further up the
            // chain is charged.
            return (currentClient && HasRequiredInput()) || myPowerSource != null && myPowerSource.IsCharged();
        }
        
        private void UpdateState()
        {
            // Each transition takes a frame: after charge is lost, the item enters Released, then
            // stops charging and returns to Idle on the next update.
            switch (currentState)
            {
                case eState.Initializing:
                    // Registration with RedPowerTargetManager happens once, on the first ready
                    // Update.
                    RedPowerTargetManager.Register(this, boundingZone, true);
                    SetState(eState.Idle);
                    break;
                
                case eState.Idle:
                    // Refreshed on every Idle frame so vibration always centres on the latest rest
                    // position.
                    originalPos = transform.position;
                    if (IsCharged())
                    {
                        SetState(eState.Charged);
                    }
                    break;

                case eState.Charged:
                    if (!IsCharged())
                    {
                        SetState(eState.Released);
                        break;
                    }
                    ConductCharge();
                    break;
                    
                case eState.Released:
                    StopCharging();
                    SetState(eState.Idle);
                    break;
            }
        }

        private void SetState(eState newState)
        {
            if (newState == currentState)
            {
                return;
            }

            currentState = newState;
        }
        
        protected virtual void ConductCharge()
        {
            if (myRigidbody)
            {
                // Strength scales with amplitude, so an amplitude of 0 produces no motion. With
                // baseVibrationIntensity 0.1 and amplitude 3, velocity is random within radius
                // 0.3, and a kinematic body is also displaced within radius 0.03 of originalPos.
                float strength = baseVibrationIntensity * currentAmplitude;
                myRigidbody.velocity = Random.insideUnitSphere * strength;
                if (myRigidbody.isKinematic)
                {
                    float epsilon = 0.1f;
                    strength = baseVibrationIntensity * epsilon * currentAmplitude;
                    transform.position = originalPos + Random.insideUnitSphere * strength;
                }
            }
        }
        
        protected virtual void StopCharging()
        {
            if (myRigidbody)
            {
                if (myRigidbody.isKinematic)
                {
                    // Undoes the kinematic jitter; non-kinematic bodies stay where physics left
                    // them.
                    transform.position = originalPos;
                }
            }

            // Dropping both links detaches this item from the tree, so the next charge can rebuild
            // it.
            myPowerSource = null;
            myChildren.Clear();
        }

        /// <summary>
        /// Does nothing on the base item; subclasses override it.
        /// </summary>
        public virtual void ApplyForce(float force)
        {
        }

        public void SetParentToNull()
        {
            myPowerSource = null;
        }
        
        /// <summary>
        /// Walks the tree depth-first in pre-order: each item adds itself before its children, so
        /// allChildren[i] sits at depth childrenDepths[i]. Children whose parent is another item
        /// are skipped, so an item shared by two branches is listed only under its own parent.
        /// </summary>
        public void GetChildrenRecursive(int parentDepth, ref List<RedChargeItem> allChildren, ref List<int> childrenDepths)
        {
            allChildren.Add(this);
            childrenDepths.Add(parentDepth);
            foreach (var child in myChildren)
            {
                if (child.GetParent() == this)
                {
                    child.GetChildrenRecursive(parentDepth + 1, ref allChildren, ref childrenDepths);
                }
            }
        }
        
        /// <summary>
        /// The children list is stored as given, not copied, after the parent is removed from it so
        /// an item never counts its source as a child.
        /// </summary>
        public void SetParentAndChildrenRecursive(RedChargeItem parent, List<RedChargeItem> children)
        {
            myPowerSource = parent;
            
            if (children.Contains(parent))
            {
                children.Remove(parent);
            }
            
            myChildren = children;
            
            foreach (var child in children)
            {
                // Each child's connected items are fetched from RedPowerTargetManager, but the
                // child is only adopted if it has no parent yet. Children already claimed
                // elsewhere stay in myChildren without being re-parented.
                var itemsConnectedToChild = RedPowerTargetManager.GetConnectedItems(child.GetBoundingZone()).OfType<RedChargeItem>().ToList();
                if (!child.GetParent())
                {
                    child.SetParentAndChildrenRecursive(this, itemsConnectedToChild);
                }
            }
        }
        
        public void GetParents(ref List<RedChargeItem> parents)
        {
            // The Contains check stops the walk when an ancestor repeats, so a loop in the chain
            // ends. Ancestors are listed nearest first.
            if (myPowerSource && !parents.Contains(myPowerSource))
            {
                parents.Add(myPowerSource);
                myPowerSource.GetParents(ref parents);
            }
        }

        /// <summary>
        /// Leaves source unchanged when there is no parent; otherwise source ends up holding the
        /// topmost ancestor.
        /// </summary>
        public void GetRootSource(ref RedChargeItem source)
        {
            if (myPowerSource)
            {
                source = myPowerSource;
                myPowerSource.GetRootSource(ref source);
            }
        }

        public void SetElapsedResistanceTime(float newElapsedResistanceTime)
        {
            elapsedResistanceTime = newElapsedResistanceTime;
        }

        #region Accessors

        public List<RedChargeItem> GetChildren()
        {
            return myChildren;
        }

        public RedChargeItem GetParent()
        {
            return myPowerSource;
        }

        public ZoneBase GetBoundingZone()
        {
            return boundingZone;
        }

        public GameObject Owner()
        {
            return gameObject;
        }

        public Rigidbody GetRigidbody()
        {
            return myRigidbody;
        }

        public int GetConductiveResistance()
        {
            return conductiveResistance;
        }
        
        public float GetReleaseForce()
        {
            return releaseForce;
        }

        public int GetCurrentAmplitude()
        {
            return currentAmplitude;
        }

        public float GetElapsedResistanceTime()
        {
            return elapsedResistanceTime;
        }
        
        public void SetCurrentAmplitude(int newAmplitude)
        {
            currentAmplitude = newAmplitude;
        }

        public bool CheatReleaseForce()
        {
            return cheatReleaseForce;
        }
        
        #endregion

        public void SpawnSphere(GameObject sphere)
        {
            // Places the sphere on the first child collider's bounds, at the point closest to the
            // power source, or to the player when this item has none. Each call replaces the
            // stored instance reference.
            Vector3 posAtSurface = GetComponentInChildren<Collider>().ClosestPointOnBounds(myPowerSource == null ? AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position : myPowerSource.Owner().transform.position);
            waveVisualizationSphere = Instantiate(sphere, posAtSurface, Quaternion.identity);
        }

        public bool GetShouldShowSphere()
        {
            return showSphere;
        }
        
        public GameObject GetSphereInstance()
        {
            return waveVisualizationSphere;
        }

        public Vector3 GetWavePos()
        {
            return wavePos;
        }

        public void SetWavePos(Vector3 newPos)
        {
            wavePos = newPos;
        }
    }
}
