using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class ProtoElasticRope : SpawnableItem
    {
        [Header("ElasticRope")]
        [SerializeField]
        private ZoneBase zone;
        
        [SerializeField]
        private DummyAnimator johnDummy;

        [SerializeField]
        private Transform handle;

        [SerializeField]
        private Transform pivot;

        [SerializeField]
        private LineRenderer elastic;

        [SerializeField]
        private float pullStrength = 1f;

        [SerializeField]
        private float springBackStrength = 5f;

        [SerializeField]
        private float armRadius = 1f;

        /// <summary>
        /// Stick-space offset of the handle from the pivot. x is kept in 0..1; y is not clamped.
        /// </summary>
        private Vector2 currentPos;

        private bool isAttached;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);

            elastic.SetPosition(0, pivot.position);
        }

        private void Update()
        {
            // Nothing runs until the game and the main player are ready, so the handle stays where
            // it was until then.
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                var playerTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
                var deltaTime = Time.deltaTime;

                if (zone.IsInside(playerTransform.position))
                {
                    var jPressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld);

                    if (jPressed)
                    {
                        // On the attach frame the player is only hidden. On later frames the
                        // player's tracked position is pinned to the figure, so the zone test
                        // follows the figure.
                        if (!isAttached)
                        {
                            johnDummy.gameObject.SetActive(true);
                            AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(true);
                            isAttached = true;
                        }

                        else playerTransform.position = johnDummy.transform.position;

                        var input = GetRightStick();

                        // sqrMagnitude 0.2 means a stick tilt below about 0.447 counts as
                        // released.
                        if (input.sqrMagnitude < 0.2f) //lil deadzone
                            SpringBack(deltaTime);
                        else  
                            SetCurrentPosition(Vector2.Lerp(currentPos, input, deltaTime * pullStrength));
                    }
                    else
                    {
                        // On the detach frame the handle does not spring back; springing starts on
                        // the following frame.
                        if (isAttached)
                        {
                            johnDummy.gameObject.SetActive(false);
                            AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
                            isAttached = false;
                        }
                        else SpringBack(deltaTime);
                    }
                }
                else
                {
                    if (isAttached)
                    {
                        johnDummy.gameObject.SetActive(false);
                        AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
                        isAttached = false;
                    }
                    else SpringBack(deltaTime);
                }
            }
        }

        private void SpringBack(float deltaTime)
        {
            // Vector2.Lerp clamps t, so once deltaTime*springBackStrength reaches 1 (e.g. 0.2 * 5)
            // the handle snaps to the pivot in one step.
            SetCurrentPosition(Vector2.Lerp(currentPos, Vector2.zero, deltaTime * springBackStrength));
        }

        private void SetCurrentPosition(Vector2 newPosition)
        {
            currentPos = newPosition;
            currentPos.x = Mathf.Clamp01(currentPos.x);

            //Setting position of handle
            handle.position = pivot.position + new Vector3(currentPos.x, currentPos.y, 0f) * armRadius;
            // Point 0 of the line was set to the pivot at spawn; point 1 tracks the handle.
            elastic.SetPosition(1, handle.position);

            //Setting dummy blend
            if(isAttached)
                johnDummy.BlendPoses(new int[] { 0, 1, 2, 3 }, new float[] { Mathf.Clamp01(1f - newPosition.x), Mathf.Clamp01(-newPosition.y),
                                                                         Mathf.Clamp01(newPosition.x), Mathf.Clamp01(newPosition.y)});
        }

        private Vector2 GetRightStick()
        {
            var stickTms = new Vector2();
            // Fills the vector's fields through out arguments from the secondary axes.
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out stickTms.x, InputControllerSomerville.eTrigger.OnHeld);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out stickTms.y, InputControllerSomerville.eTrigger.OnHeld);

            return stickTms;
        }
    }
}
