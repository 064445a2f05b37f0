/*
 * A fuse box on the openable base. Pulling it past 0.9 openness and releasing while still in the
 * zone latches it open, hides the player and shows a hand that the right stick moves between
 * fuses. At spawn, fuses are randomised and then one fuse per electric receiver is chosen and
 * forced off. Holding the stick toward a fuse's flip direction charges a flip, and each flip
 * pushes the state of every linked fuse to its receiver.
 */
using UnityEngine;

namespace brivatia
{
    public class Fusebox : OpenableBase
    {
        [SerializeField] private Transform doorHinge;
        private bool doneOpening;

        [Space]
        [SerializeField] private Transform maskWindow;
        [SerializeField] private Transform johnHandPivot;
        [SerializeField] private Transform[] fuses;
        private bool[] fuseStates;

        [Space, SerializeField]
        private NamedReference[] electricReceivers;
        /// <summary>
        /// Parallel to electricReceivers: entry i is the index of the fuse that powers receiver i.
        /// Several receivers may share one fuse.
        /// </summary>
        private int[] refFuseID;
        [Space]
        [SerializeField] private float openingSpeed = 2;
        [SerializeField] private float maxArmSpeed = 2;
        [SerializeField] private float minArmSpeed = 0.5f;

        [Space]
        [SerializeField] private float fuseOnRot = 120;
        [SerializeField] private float fuseOffRot = -30;
        [SerializeField] private Vector3 handOffsetOn = new Vector3(-0.15f, -0.1f, 0);
        [SerializeField] private Vector3 handOffsetOff = new Vector3(-0.5f, 0.3f, 0);

        private int selectedFuse;
        private bool armHasReachedSelectedFuse;
        private float fuseLoading;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            johnHandPivot.gameObject.SetActive(false);

            // fuses are ON by default (probability of being OFF = 10%)
            fuseStates = new bool[fuses.Length];
            for (int i = 0; i < fuses.Length; i++) {
                fuseStates[i] = Random.value < 0.9f;
                SetFuseState(fuses[i], fuseStates[i]);
            }

            refFuseID = new int[electricReceivers.Length];
            for (int i = 0; i < electricReceivers.Length; i++) {
                refFuseID[i] = Random.Range(0, fuses.Length);
                // This runs after the random pass, so every receiver's fuse starts off regardless
                // of its 90% roll.
                fuseStates[refFuseID[i]] = false;
                SetFuseState(fuses[refFuseID[i]], false);
            }
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            base.OnGrabUpdate(deltaTime, johnTransform);
            if (doneOpening) TriggerFuse();
        }

        protected override void AnimateOpenable()
        {
            if (!doneOpening) {
                // The door squashes vertically as openness rises, while the mask window grows by
                // the same curved amount. At openness 0 the window is hidden.
                doorHinge.localScale = new Vector3(1, 1 - animCurve.Evaluate(openness), 1);
                if (openness <= 0) maskWindow.gameObject.SetActive(false);
                else {
                    if (!maskWindow.gameObject.activeInHierarchy) maskWindow.gameObject.SetActive(true);
                    maskWindow.localScale = new Vector3(1, animCurve.Evaluate(openness), 1);
                }
            }
        }

        protected override void AnimateJohnDummy()
        {
            if (doneOpening) {
                johnDummy.gameObject.SetActive(true);
                johnDummy.SetPose(2);
                return;
            }
            johnDummy.LerpPose(0, 1, animCurve.Evaluate(openness));
        }

        protected override void OnEndContact(bool stillInZone)
        {
            fuseLoading = 0; // loading lost
            if (stillInZone) {
                // Releasing past 0.9 snaps the door fully open and latches doneOpening, after
                // which AnimateOpenable no longer changes the door. While latched, each
                // end-contact call inside the zone keeps the player hidden and runs one SelectFuse
                // step.
                if (!doneOpening && openness >= 0.9) {
                    openness = 1;
                    AnimateOpenable();
                    doneOpening = true;
                }
                if (doneOpening) {
                    SoftLockJohn();
                    SelectFuse();
                }
            }
            else {
                DetachPlayer();
                maskWindow.gameObject.SetActive(false);
            }
        }

        #region fuse handling
        private void TriggerFuse()
        {
            float horizontalInput, verticalInput;
            bool fuseState = fuseStates[selectedFuse];
            // An on fuse flips when the vertical stick is pushed positive, an off fuse when it is
            // pushed negative. The charge rises by 5 per second, so about 0.2 s of held input
            // flips the fuse and resets the charge.
            float targetDir = fuseState ? 1 : -1;
            if (GetRightStick(out horizontalInput, out verticalInput) && Mathf.Abs(verticalInput) > 0.7f && Mathf.Sign(verticalInput) == targetDir) {
                if (fuseLoading < 1) {
                    fuseLoading += Time.deltaTime * 5f;
                    if (fuseLoading >= 1) {
                        fuseState = fuseStates[selectedFuse] = !fuseStates[selectedFuse];
                        SetFuseState(fuses[selectedFuse], fuseStates[selectedFuse]);
                        CheckFuseStates();
                        fuseLoading = 0;
                    }
                }
            }

            // The hand rests at the fuse plus an offset chosen by the fuse's state. The offset is
            // converted from the hand parent's space to world space, so it follows the box's
            // orientation.
            Vector3 endPosition = fuses[selectedFuse].position + johnHandPivot.parent.TransformVector(fuseState ? handOffsetOn : handOffsetOff);
            if (johnHandPivot.position != endPosition) {
                johnHandPivot.position = Vector3.MoveTowards(johnHandPivot.position, endPosition, Time.deltaTime * maxArmSpeed);
            }
        }

        private void SelectFuse()
        {
            float horizontalInput, verticalInput;
            // The selection steps only after the hand has reached the previous fuse. Hand speed
            // grows with tilt: with the defaults it is 2*tilt + 0.5 units per second.
            if (GetRightStick(out horizontalInput, out verticalInput) && Mathf.Abs(horizontalInput) > 0.7f && armHasReachedSelectedFuse) {
                selectedFuse += (int)Mathf.Sign(horizontalInput);
                selectedFuse = Mathf.Clamp(selectedFuse, 0, fuses.Length - 1);
                armHasReachedSelectedFuse = false;
            }
            if (johnHandPivot.position != fuses[selectedFuse].position) {
                johnHandPivot.position = Vector3.MoveTowards(johnHandPivot.position, fuses[selectedFuse].position, Time.deltaTime * (maxArmSpeed * Mathf.Abs(horizontalInput) + minArmSpeed));
            }
            else armHasReachedSelectedFuse = true;
        }

        private void SetFuseState(Transform fuse, bool fuseState)
        {
            fuse.localEulerAngles = Vector3.right * (fuseState ? fuseOnRot : fuseOffRot);
        }
        #endregion

        private void CheckFuseStates()
        {
            for (int i = 0; i < electricReceivers.Length; i++) {
                // Each receiver is set to the current state of its assigned fuse.
                electricReceivers[i].GetComponentOnInstance<ElectricReceiver>(false).SetState(fuseStates[refFuseID[i]]);
            }
        }

        /// <summary>
        /// The isAttached guard shows the mask and hides the player only once. The hand and the
        /// pose are refreshed on every call.
        /// </summary>
        private void SoftLockJohn()
        {
            johnHandPivot.gameObject.SetActive(true);
            AnimateJohnDummy();
            if (!isAttached) {
                isAttached = true;
                maskWindow.gameObject.SetActive(true);
                AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(true);
            }
        }
    }
}
