// Player input and control mapping (keys -> Input Manager names -> game controls with triggers -> the character's camera-relative movement intent).
using brivatia;
using UnityEngine;
using Xunit;
using Control = brivatia.InputControllerSomerville.eControlType;
using Trigger = brivatia.InputControllerSomerville.eTrigger;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class PlayerInputTests
    {
        /// <summary>
        /// The controller is read through the manager every time rather than kept.
        /// </summary>
        static InputControllerSomerville Controller
        {
            get { return AppManagerSomerville.singleton.inputControllerManager.currentInputController; }
        }

        static PlayerCharacterInputState CharacterInput
        {
            get { return AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0); }
        }

        [Fact]
        public void UpKeyBecomesMovementIntentAlongTheCamerasFacing()
        {
            using (BootedGame game = new BootedGame())
            {
                // A camera-settings zone round the player turns the side-on camera to face +x (yaw 90).
                GameObject zone = new GameObject("CameraSettingsZone");
                // The zone stays inactive until its shape, tag and camera settings are all in
                // place, so it wakes complete.
                zone.SetActive(false);
                zone.transform.position = game.Player.transform.position;
                // A 6 m cube around the player keeps the player inside the zone.
                zone.transform.localScale = new Vector3(6f, 6f, 6f);
                zone.AddComponent<ShapeCuboid>().tags.Add("is_camera_zone");
                CameraSettings settings = zone.AddComponent<CameraSettings>();
                settings.cameraStyle = CameraSettings.eCameraStyle.StaticSideOnUsingBespokeYaw;
                settings.bespokeCameraYaw = 180f;
                zone.SetActive(true);
                // The camera takes the zone's settings before the key is pressed.
                game.Frames(2);
                Input.SetKey(KeyCode.W, true);
                game.Frames(2);

                float value;
                Assert.True(Controller.GetInput(Control.MoveVertical, out value));
                Assert.Equal(1f, value);
                PlayerCharacterInputState input = CharacterInput;
                Assert.Equal(1f, input.primaryY);
                // Up on the keyboard moves along world x, not z: the movement follows the camera's
                // yaw, not the key's axis.
                Assert.Equal(1f, input.cameraFloorAligned3dMovementX, 3);
                Assert.Equal(0f, input.cameraFloorAligned3dMovementZ, 3);
            }
        }

        /// <summary>Reads the jump control's edge triggers during the frame, as the game's scripts do (the controller
        /// keeps last frame's reading from its LateUpdate on).</summary>
        sealed class EdgeProbe : MonoBehaviour
        {
            public bool pressed;
            public bool released;

            void Update()
            {
                pressed = Controller.GetInput(Control.ContextActionB, Trigger.OnFrameWeWerePressedOnly);
                released = Controller.GetInput(Control.ContextActionB, Trigger.OnFrameWeWereReleasedOnly);
            }
        }

        [Fact]
        public void PressedFiresOnTheFirstFrameOnlyAndReleasedOnTheFrameAfter()
        {
            using (BootedGame game = new BootedGame())
            {
                int fired = 0;
                GameObject go = new GameObject("JumpEvent");
                EventOnInput onInput = go.AddComponent<EventOnInput>();
                onInput.input = Control.ContextActionB;
                onInput.eventToFire = new UnityEngine.Events.UnityEvent();
                onInput.eventToFire.AddListener(() => fired++);
                EdgeProbe probe = go.AddComponent<EdgeProbe>();
                // One frame lets the listener and the probe start before any key is down.
                game.Frames(1);

                Input.SetKey(KeyCode.Space, true);
                game.Frames(1);
                Assert.True(probe.pressed);
                Assert.Equal(1, fired);
                // While the key is held, neither edge fires again and the event does not repeat.
                game.Frames(3);
                Assert.False(probe.pressed);
                Assert.False(probe.released);
                Assert.True(Controller.GetInput(Control.ContextActionB, Trigger.OnHeld));
                Assert.Equal(1, fired);

                Input.SetKey(KeyCode.Space, false);
                game.Frames(1);
                Assert.True(probe.released);
                Assert.True(Controller.GetInput(Control.ContextActionB, Trigger.OnNotActive));
                // The release edge lasts a single frame.
                game.Frames(1);
                Assert.False(probe.released);

                // A fresh press fires the event a second time.
                Input.SetKey(KeyCode.Space, true);
                game.Frames(1);
                Assert.Equal(2, fired);
            }
        }

        [Theory]
        [InlineData(0.15f, false, 0f)]
        [InlineData(-0.59f, true, -0.5f)]
        public void AStickInsideTheDeadZoneIsNotHeldAndOutsideItIsRemapped(float stick, bool held, float remapped)
        {
            using (BootedGame game = new BootedGame())
            {
                // 0.15 falls inside the dead zone and reads as 0. -0.59 lies outside it and reads
                // as -0.5.
                Input.SetAxis("Horizontal", stick);
                game.Frames(1);

                float value;
                Assert.Equal(held, Controller.GetInput(Control.MoveHorizontal, out value));
                Assert.Equal(remapped, value, 2);
                Assert.Equal(held, Controller.GetInput(Control.MoveLeft));
                // A negative stick counts as left only, never as right.
                Assert.False(Controller.GetInput(Control.MoveRight));
            }
        }

        [Fact]
        public void WithPlayerControlOffTheControllerStillReadsKeysButTheCharacterGetsNoInput()
        {
            using (BootedGame game = new BootedGame())
            {
                AppManagerSomerville.singleton.inputControllerManager.SetPlayerControl(false);
                Input.SetKey(KeyCode.D, true);
                // LeftControl drives actionAHeld.
                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(2);

                Assert.True(Controller.GetInput(Control.MoveHorizontal));
                Assert.Equal(0f, CharacterInput.primaryX);
                Assert.False(CharacterInput.actionAHeld);

                AppManagerSomerville.singleton.inputControllerManager.SetPlayerControl(true);
                // Keys still held reach the character one frame after control returns, with no new
                // press needed.
                game.Frames(1);
                Assert.Equal(1f, CharacterInput.primaryX);
                Assert.True(CharacterInput.actionAHeld);
            }
        }

        /// <summary>A stick-hold activator that blocks charging while it is held gives the player's input back when
        /// it is switched off part way through the hold.</summary>
        [Fact]
        public void AnActivatorSwitchedOffDuringItsHoldGivesThePlayerInputBack()
        {
            using (BootedGame game = new BootedGame())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                GameObject lever = new GameObject("PushLever");
                lever.SetActive(false);
                // The lever sits on the player, inside its 2 m activation distance.
                lever.transform.position = game.Player.transform.position;
                PlayerInputObjectActivator activator = lever.AddComponent<PlayerInputObjectActivator>();
                // The required direction (1, 0) matches the D key.
                activator.inputDirectionRequired = new Vector2(1f, 0f);
                // A 5 s hold keeps the activator mid-hold when it is switched off.
                activator.inputTimeRequired = 5f;
                activator.activationDistance = 2f;
                activator.AllowChargingDuringActivation = false;
                lever.SetActive(true);
                game.Frames(2);

                Input.SetKey(KeyCode.D, true);
                game.Frames(8);
                Assert.False(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));

                // The lever is switched off before D is released. Input must therefore come back
                // from the disable, not from the hold ending.
                lever.SetActive(false);
                Input.SetKey(KeyCode.D, false);
                game.Frames(2);
                Assert.True(status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
            }
        }
    }
}
