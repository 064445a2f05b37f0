/*
 * Runs a character's revival and power-effect sequences as a per-frame state machine keyed on a
 * shared static state and a private step. Setting the static state to START begins a revival
 * sequence: it builds a five-clip animation mixer on the static Animator, then moves from a dead
 * loop through three held-input charges and jolts to a rising animation. The listeners registered
 * in Start begin the other sequences (power transfer, beam death, power loss), which set the state
 * to TRANSFERING and only ramp global shader values and the character's charge light, without the
 * animation graph. Update dispatches on the static state each frame. Each sequence that finishes
 * returns both the static state and the step to NONE and clears the light's defib mode.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace brivatia
{
    public class DefibSystem : MonoBehaviour
    {
        /// <summary>
        /// Static, so any code can start a revival by setting START and every instance of this
        /// component sees the same value; Update consumes START on its next frame and turns it into
        /// PLAYING.
        /// </summary>
        public static DEFIB_SYSTEM_STATE s_State = DEFIB_SYSTEM_STATE.NONE;
        /// <summary>
        /// Step within the running sequence. Only UpdateDefibSequence and the trigger methods
        /// change it, and it matters only while s_State is not NONE.
        /// </summary>
        private DEFIB_STATE m_DefibState = DEFIB_STATE.NONE;
        /// <summary>
        /// Activated when a revival starts in Update and deactivated again in OnDisable.
        /// </summary>
        public GameObject enableOnDefibStart;
        public Object character;

        /// <summary>
        /// Static Animator that Init binds the graph output to. Update skips all START, PLAYING and
        /// NONE handling while it is null, so a revival cannot begin until it is assigned.
        /// </summary>
        public static Animator Animator = null;
        /// <summary>
        /// These five clips become mixer inputs 0 to 4 in Init: dead loop, gasp, heartbeat, jolt,
        /// levitate. The steps select them by those index numbers.
        /// </summary>
        public AnimationClip deadLoop_AnimClip;
        public AnimationClip gasp_AnimClip;
        public AnimationClip heartbeat_AnimClip;
        public AnimationClip jolt_AnimClip;
        public AnimationClip levitate_AnimClip;

        /// <summary>
        /// Time.time when the current hold of the blue charge input began, with 0 meaning no hold
        /// is being timed.
        /// </summary>
        private float m_BluePowerStartTime = 0f;
        /// <summary>
        /// Jolts delivered in this revival. START resets it to 0, and its value picks which jolt
        /// step comes next and which ramp limits the charge uses.
        /// </summary>
        private int m_JoltCount;
        /// <summary>
        /// Seconds accumulated in the current step. Every step feeds it to Mathf.Lerp, which clamps
        /// t to 0..1, as the input for its shader and light ramps. Most transitions reset it to 0.
        /// </summary>
        private float m_JoltTimerFX;
        /// <summary>
        /// The charging ramps in the unconscious step also divide by this value, so they reach full
        /// just as the jolt fires.
        /// </summary>
        public float m_JoltChargeTime = 1f;                         // How long to charge before jolting

        public ParticleSystem jolt_01_VFX;                          // Jolt VFX effect 01
        public ParticleSystem jolt_02_VFX;                          // Jolt VFX effect 02
        public ParticleSystem jolt_Final_VFX;                       // Jolt VFX effect Final

        //share power from A to B 
        public EventData john_PowerTransferBlue;
        public EventData john_PowerTransferRed;
        public EventData john_PowerTransferPurple;
        /// <summary>
        /// Time the transfer ramp-up step lasts before its fade starts. The ramp itself divides by
        /// a fixed 3, so this value only changes when the step ends.
        /// </summary>
        public float m_powerTransferTime = 3f;
        /// <summary>
        /// Length of the fade after a transfer. The fade also divides by this value, so it always
        /// ends at zero.
        /// </summary>
        public float m_powerTransferTimeComplete = 1f;

        /// <summary>
        /// Set by the beam-death listener. The pre-beam step polls it to move on, so that step has
        /// no time limit of its own.
        /// </summary>
        private bool startBeamDeath = false;


        //Death By Beam
        public EventData johnPre_BeamDeath;
        public EventData john_BeamDeath;
        public ParticleSystem preBeamDeathVFX;                      // Pre-Beam Death
        public ParticleSystem BeamDeathVFX;                         // Beam Death (BEAM)
        public ParticleSystem BeamDeathVFX_Final;                   // Beam Death After BOOM

        /// <summary>
        /// Divisor for the pre-beam build-up: after 2 seconds the shader and light values hold at
        /// half strength until the beam starts.
        /// </summary>
        private float m_preBeamTimeBuildUp = 2f;
        /// <summary>
        /// The beam step ends after 1.75 seconds, but its ramp divides by 1.5, so values sit at
        /// full for the last 0.25 seconds.
        /// </summary>
        private float m_beamDeathTime = 1.75f;
        /// <summary>
        /// Fade after the beam: from full to zero in 0.2 seconds.
        /// </summary>
        private float m_beamDeathTimeComplete = 0.2f;

        //Lose Power DeathBy none
        public EventData john_LooseBluePower;
        public EventData john_LooseRedPower;
        public EventData john_LoosePurplePower;
        /// <summary>
        /// Power-loss steps hold full values for 4 seconds, then fade over the 2 seconds below.
        /// </summary>
        private float m_loosePowerTime = 4f;
        private float m_loosePowerTimeComplete = 2f;

       

        /// <summary>
        /// Nullable so HasValue shows whether Init has built the graph. OnDisable destroys and
        /// clears it, which makes the next START call Init again.
        /// </summary>
        private PlayableGraph? playableGraph;
        /// <summary>
        /// Five-input mixer whose weights each revival step sets.
        /// </summary>
        private AnimationMixerPlayable? mixerPlayable;   
       
        private InputControllerSomerville controller;       
        /// <summary>
        /// Jolt, heartbeat, gasp and levitate playables are kept so the steps can rewind them and
        /// read their time. The dead loop is only ever weighted.
        /// </summary>
        private AnimationClipPlayable? m_JoltPlayableClip;
        private AnimationClipPlayable? m_HeartbeatPlayableClip;
        private AnimationClipPlayable? m_GaspPlayableClip;    
        private AnimationClipPlayable? m_LevitatePlayableClip;

        /// <summary>
        /// Cached on first use by Update or any trigger. Its chargePower light, inDefibMode flag
        /// and playableGraphActive flag are what the steps and Update write.
        /// </summary>
        private StateDrivenCharacterBase stateDrivenCharacter;
        private EventData johnJoltEvent;

        /// <summary>
        /// START is a request consumed by the next Update, PLAYING runs the revival steps,
        /// TRANSFERING runs the transfer, beam and loss steps, and NONE is idle.
        /// </summary>
        public enum DEFIB_SYSTEM_STATE
        {
            START, 
            PLAYING,
            NONE,
            TRANSFERING
        }

        /// <summary>
        /// True for START, PLAYING and TRANSFERING alike, so it also reports transfer, beam and
        /// loss sequences as active.
        /// </summary>
        public static bool IsActive
        {
            get => s_State != DEFIB_SYSTEM_STATE.NONE;
        }

        /// <summary>
        /// The first five values form the revival chain. The rest come as a ramp step followed by
        /// its COMPLETE fade, except that beam death chains three steps.
        /// </summary>
        private enum DEFIB_STATE
        {
            UNCONCIOUS,
            JOLTED_ONCE,
            JOLTED_TWICE,
            CONCIOUS,
            RISING,
            NONE,
            POWERTRANSFERBLUE,
            POWERTRANSFERBLUECOMPLETE,
            POWERTRANSFERRED,
            POWERTRANSFERREDCOMPLETE,
            POWERTRANSFERPURPLE,
            POWERTRANSFERPURPLECOMPLETE,
            PREBEAMDEATH,
            BEAMDEATH,
            BEAMDEATHCOMPLETE,
            LOOSEBLUE,
            LOOSEBLUECOMPLETE,
            LOOSERED,
            LOOSEREDCOMPLETE,
            LOOSEPURPLE,
            LOOSEPURPLECOMPLETE,
        }

      

        /// <summary>
        /// Resetting the shared state makes IsActive false at once. Destroying and clearing the
        /// graph means a later START rebuilds it through Init.
        /// </summary>
        private void OnDisable()
        {
            DefibSystem.s_State = DEFIB_SYSTEM_STATE.NONE;
            
            if (playableGraph.HasValue)
            {
                playableGraph.Value.Destroy();
                playableGraph = null;
            }

            Utils.EnsureActive(enableOnDefibStart, false);
        }

        /// <summary>
        /// Called from Update the first time a START is seen with no graph. It must run before any
        /// revival step touches mixerPlayable or the clip playables.
        /// </summary>
        private void Init()
        {
            playableGraph = PlayableGraph.Create();
            // GameTime mode advances the clips with scaled game time, the same clock as the
            // Time.time and Time.deltaTime checks in the steps.
            playableGraph.Value.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
            AnimationPlayableOutput playableOutput = AnimationPlayableOutput.Create(playableGraph.Value, "Defib_System_Playable", Animator);
            // Five inputs with weight normalization on. The third argument is true, so split
            // weights such as the 0.5 and 0.5 used for gasp and heartbeat are blended as a share
            // of the total.
            mixerPlayable = AnimationMixerPlayable.Create(playableGraph.Value, 5, true);
            playableOutput.SetSourcePlayable(mixerPlayable.Value);

            AnimationClipPlayable deadLoopPlayable = AnimationClipPlayable.Create(playableGraph.Value, deadLoop_AnimClip);
            m_GaspPlayableClip = AnimationClipPlayable.Create(playableGraph.Value, gasp_AnimClip);
            m_HeartbeatPlayableClip = AnimationClipPlayable.Create(playableGraph.Value, heartbeat_AnimClip);
            m_JoltPlayableClip = AnimationClipPlayable.Create(playableGraph.Value, jolt_AnimClip);
            m_LevitatePlayableClip = AnimationClipPlayable.Create(playableGraph.Value, levitate_AnimClip);
            // Slot order must match the weight indices used in UpdateDefibSequence: 0 dead loop, 1
            // gasp, 2 heartbeat, 3 jolt, 4 levitate.
            playableGraph.Value.Connect(deadLoopPlayable, 0, mixerPlayable.Value, 0);
            playableGraph.Value.Connect(m_GaspPlayableClip.Value, 0, mixerPlayable.Value, 1);
            playableGraph.Value.Connect(m_HeartbeatPlayableClip.Value, 0, mixerPlayable.Value, 2);
            playableGraph.Value.Connect(m_JoltPlayableClip.Value, 0, mixerPlayable.Value, 3);
            playableGraph.Value.Connect(m_LevitatePlayableClip.Value, 0, mixerPlayable.Value, 4);

            // Creates event data for the two names that the revival steps later fire through
            // EventManager.FireEvent.
            johnJoltEvent = EventManager.CreateEventData("John_Jolt");
            johnJoltEvent = EventManager.CreateEventData("John_Jolt_Rise");
        }

        /// <summary>
        /// Advances the current step by one frame. Update calls it for both PLAYING and
        /// TRANSFERING, and each case writes its own ramps and checks its own exit, so only one
        /// step's rules apply per call.
        /// </summary>
        private void UpdateDefibSequence()
        {
            switch (this.m_DefibState)
            {
                case DEFIB_STATE.UNCONCIOUS:
                    // Every step that ends a sequence clears this flag again.
                    this.stateDrivenCharacter.chargePower.inDefibMode = true;   // turn on defib on charge power light

                    // Starts each frame from a dark, small light, and the charge ramp at the end
                    // of this case overwrites it.
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = 0f;
                    this.stateDrivenCharacter.chargePower.chargeLight.range = 0.35f;

                    // While unconscious only the dead loop is heard, whatever the earlier step
                    // left weighted.
                    mixerPlayable.Value.SetInputWeight(0, 1);
                    mixerPlayable.Value.SetInputWeight(1, 0);
                    mixerPlayable.Value.SetInputWeight(2, 0);
                    mixerPlayable.Value.SetInputWeight(3, 0);
                    mixerPlayable.Value.SetInputWeight(4, 0);

                    if (AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.BluePrimaryChargeActive))
                    {
                        // The first frame of a hold records the start time and clears the charge
                        // timer, so each hold is timed afresh.
                        if (m_BluePowerStartTime == 0)           // First Intance of Blue being true
                        {
                            m_BluePowerStartTime = Time.time;
                            this.m_JoltTimerFX = 0;
                        }
                        // With m_JoltChargeTime at 1, a hold starting at Time.time 10.0 fires the
                        // jolt on the first frame after 11.0.
                        if (Time.time > m_BluePowerStartTime + m_JoltChargeTime)           // Charge for X amount of time and start heartbeat
                        {
                            // Rewinds the jolt clip so the jolted steps can wait for it to play
                            // through once.
                            m_JoltPlayableClip.Value.SetTime(0.0);
                            // Count 0 gives the first jolt, count 1 the second, and any higher
                            // count goes to the conscious step after a third charge.
                            if (m_JoltCount == 0)
                            {
                                this.m_DefibState = DEFIB_STATE.JOLTED_ONCE;
                                this.m_JoltTimerFX = 0;
                                EventManager.FireEvent(gameObject, "John_Jolt");
                                m_JoltCount++;                                      // FX
                                this.jolt_01_VFX.Play();                            // FX TEST
                            }
                            else if (m_JoltCount == 1)
                            {
                                this.m_DefibState = DEFIB_STATE.JOLTED_TWICE;
                                this.m_JoltTimerFX = 0;
                                EventManager.FireEvent(gameObject, "John_Jolt");
                                m_JoltCount++;                                      // FX
                                this.jolt_02_VFX.Play();                            // FX TEST
                            }
                            else 
                            {
                                // Third charge: the conscious step runs on the next call and moves
                                // straight on to rising.
                                this.m_DefibState = DEFIB_STATE.CONCIOUS;
                                this.m_JoltTimerFX = 0;
                                EventManager.FireEvent(gameObject, "John_Jolt");
                                m_JoltCount++;
                                this.jolt_Final_VFX.Play();                         // FX TEST
                            }
                            // Clearing the start time makes a later charge wait the full charge
                            // time again after the jolted step returns here.
                            m_BluePowerStartTime = 0;
                        }
                        // Clamp01 limits each frame's addition to at most one second, so a long
                        // frame cannot push the ramp far past its end.
                        this.m_JoltTimerFX += Mathf.Clamp01(Time.deltaTime);
                    }
                    else        // if blue is no longer held
                    {
                        // Letting go before the charge time ends discards the progress and drops
                        // the ramps back to their start.
                        m_BluePowerStartTime = 0;
                        m_JoltTimerFX = 0f;
                    }
                    // this is for Player light with the energy wave
                    if (m_JoltCount == 0)
                    {
                        // First charge example: with a 1 second charge time and a 0.5 second hold,
                        // _GrowVein is 0.25, intensity 0.75 and range 0.25.
                        Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0, 0.5f, m_JoltTimerFX / m_JoltChargeTime));
                        this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0, 1.5f, m_JoltTimerFX / m_JoltChargeTime);
                        this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f, 0.35f, m_JoltTimerFX / m_JoltChargeTime);
                    }
                    else if (m_JoltCount == 1)
                    {
                        // The second charge grows the vein value to 1 instead of 0.5, with the
                        // same light limits.
                        Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0, 1f, m_JoltTimerFX / m_JoltChargeTime));
                        this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0, 1.5f, m_JoltTimerFX / m_JoltChargeTime);
                        this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f, 0.35f, m_JoltTimerFX / m_JoltChargeTime);
                    }
                    else
                    {
                        // The third charge also doubles the peak light intensity to 3 and widens
                        // the range to 0.5.
                        Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0, 1f, m_JoltTimerFX / m_JoltChargeTime));
                        this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0, 3f, m_JoltTimerFX / m_JoltChargeTime);
                        this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f, 0.5f, m_JoltTimerFX / m_JoltChargeTime);
                    }
                    break;
                case DEFIB_STATE.JOLTED_ONCE:
                    // Fades the first jolt's glow out over 0.5 seconds: at 0.25 seconds _GrowVein
                    // is 0.25, intensity 0.75 and range 0.25.
                    this.m_JoltTimerFX += Mathf.Clamp01(Time.deltaTime);
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0.5f, 0, m_JoltTimerFX / 0.5f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(1.5f, 0, m_JoltTimerFX / 0.5f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.35f, 0.15f, m_JoltTimerFX / 0.5f);

                    mixerPlayable.Value.SetInputWeight(0, 0);
                    mixerPlayable.Value.SetInputWeight(1, 0);
                    mixerPlayable.Value.SetInputWeight(2, 0);
                    // Only the jolt clip plays during this step.
                    mixerPlayable.Value.SetInputWeight(3, 1f);
                    mixerPlayable.Value.SetInputWeight(4, 0);

                    // The step returns to unconscious only once the jolt clip has played past its
                    // length and the input has been released. Holding the input through the jolt
                    // keeps this step and prevents an instant recharge.
                    if (m_JoltPlayableClip.Value.GetTime() > m_JoltPlayableClip.Value.GetAnimationClip().length && !AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.BluePrimaryChargeActive))
                    {
                        this.m_DefibState = DEFIB_STATE.UNCONCIOUS;
                        this.m_JoltTimerFX = 0;
                    }
                    break;
                case DEFIB_STATE.JOLTED_TWICE:
                    // Same 0.5 second fade as the first jolt, but starting from the larger
                    // second-charge values.
                    this.m_JoltTimerFX += Mathf.Clamp01(Time.deltaTime);
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, m_JoltTimerFX / 0.5f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, m_JoltTimerFX / 0.5f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, m_JoltTimerFX / 0.5f);

                    mixerPlayable.Value.SetInputWeight(0, 0f);
                    mixerPlayable.Value.SetInputWeight(1, 0f);
                    mixerPlayable.Value.SetInputWeight(2, 0f);
                    mixerPlayable.Value.SetInputWeight(3, 1f);
                    mixerPlayable.Value.SetInputWeight(4, 0f);

                    if (m_JoltPlayableClip.Value.GetTime() > m_JoltPlayableClip.Value.GetAnimationClip().length && !AppManagerSomerville.Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput.BluePrimaryChargeActive))
                    {
                        this.m_DefibState = DEFIB_STATE.UNCONCIOUS;

                        // Rewinds heartbeat and gasp so they start from the beginning when the
                        // conscious step blends them.
                        m_HeartbeatPlayableClip.Value.SetTime(0.0);
                        m_GaspPlayableClip.Value.SetTime(0.0);
                        this.m_JoltTimerFX = 0;
                    }
                    break;
                case DEFIB_STATE.CONCIOUS:
                    // This step lasts a single call: it applies the fade once, resets the timer
                    // and moves on to rising.
                    this.m_JoltTimerFX += Mathf.Clamp01(Time.deltaTime);
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, m_JoltTimerFX / 0.5f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, m_JoltTimerFX / 0.5f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, m_JoltTimerFX / 0.5f);

                    mixerPlayable.Value.SetInputWeight(0, 0f);
                    // Gasp and heartbeat are blended half each for this one frame before rising
                    // switches to levitate.
                    mixerPlayable.Value.SetInputWeight(1, 0.5f);
                    mixerPlayable.Value.SetInputWeight(2, 0.5f);
                    mixerPlayable.Value.SetInputWeight(3, 0f);
                    mixerPlayable.Value.SetInputWeight(4, 0f);

                    this.m_JoltTimerFX = 0;

                    // Rewinds levitate so the rising step's end check measures a full play of that
                    // clip.
                    m_LevitatePlayableClip.Value.SetTime(0.0);

                    m_DefibState = DEFIB_STATE.RISING;
                    EventManager.FireEvent(this.gameObject, "John_Jolt_Rise");
                    // The final jolt effect is played here a second time; it was already started
                    // when the third charge fired.
                    this.jolt_Final_VFX.Play();                            // FX TEST
                    break;
                case DEFIB_STATE.RISING:
                    // The timer stops once the levitate clip reaches 9 seconds, and the ramps
                    // below divide by 9. At a timer of 4.5, _GrowVein and _EmisPart are 0.5,
                    // intensity 1.5 and range 0.325.
                    if (m_LevitatePlayableClip.Value.GetTime() < 9)
                    {
                        this.m_JoltTimerFX += Time.deltaTime;
                    }
                    
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / 9)));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / 9)));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, (m_JoltTimerFX / 9));
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, (m_JoltTimerFX / 9));

                    mixerPlayable.Value.SetInputWeight(0, 0f);
                    mixerPlayable.Value.SetInputWeight(1, 0f);
                    mixerPlayable.Value.SetInputWeight(2, 0f);
                    mixerPlayable.Value.SetInputWeight(3, 0f);
                    mixerPlayable.Value.SetInputWeight(4, 1f);

                    // The revival ends when the levitate clip passes its length: defib mode is
                    // cleared, both states return to NONE and the character's active power is set
                    // to None.
                    if (m_LevitatePlayableClip.Value.GetTime() > m_LevitatePlayableClip.Value.GetAnimationClip().length)
                    {
                        this.stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                        this.stateDrivenCharacter.chargePower.SetActivePower(EntityComponentChargePower.Power.None);
                        m_JoltTimerFX = 0;
                    }
                    break;
                case DEFIB_STATE.POWERTRANSFERBLUE:
                    // Transfer ramp-up over a fixed 3 seconds. Halfway, at 1.5 seconds, the vein
                    // and emission values are 0.5, intensity 1.5 and range 0.325.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0f, 1f, m_JoltTimerFX / 3f));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(0f, 1f, m_JoltTimerFX / 3f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0f, 3f, m_JoltTimerFX / 3f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f, 0.5f, m_JoltTimerFX / 3f);
                    // The timer is reset on leaving so the fade step starts at full values.
                    if (m_JoltTimerFX >= m_powerTransferTime)
                    {
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.POWERTRANSFERBLUECOMPLETE;
                    }
                    break;
                case DEFIB_STATE.POWERTRANSFERBLUECOMPLETE:
                    // With the default fade of 1 second, 0.5 seconds in gives values of 0.5,
                    // intensity 1.5 and range 0.325. The sequence ends once the timer reaches the
                    // fade length.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / m_powerTransferTimeComplete)));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / m_powerTransferTimeComplete)));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, (m_JoltTimerFX / m_powerTransferTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, (m_JoltTimerFX / m_powerTransferTimeComplete));

                    if (m_JoltTimerFX >= m_powerTransferTimeComplete)
                    {
                        this.stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
                case DEFIB_STATE.POWERTRANSFERRED:
                    // Same ramp-up as the blue transfer; only the colors set by the red trigger
                    // differ.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0f, 1f, m_JoltTimerFX / 3f));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(0f, 1f, m_JoltTimerFX / 3f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0f, 3f, m_JoltTimerFX / 3f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f, 0.5f, m_JoltTimerFX / 3f);
                    if (m_JoltTimerFX >= m_powerTransferTime)
                    {
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.POWERTRANSFERREDCOMPLETE;
                    }
                    break;
                case DEFIB_STATE.POWERTRANSFERREDCOMPLETE:
                    // Same fade and ending as the blue transfer.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / m_powerTransferTimeComplete)));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / m_powerTransferTimeComplete)));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, (m_JoltTimerFX / m_powerTransferTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, (m_JoltTimerFX / m_powerTransferTimeComplete));

                    if (m_JoltTimerFX >= m_powerTransferTimeComplete)
                    {
                        this.stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
                case DEFIB_STATE.POWERTRANSFERPURPLE:
                    // Same ramp-up as the other transfers, with the purple colors from its
                    // trigger.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0f, 1f, m_JoltTimerFX / 3f));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(0f, 1f, m_JoltTimerFX / 3f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0f, 3f, m_JoltTimerFX / 3f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f, 0.5f, m_JoltTimerFX / 3f);
                    if (m_JoltTimerFX >= m_powerTransferTime)
                    {
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.POWERTRANSFERPURPLECOMPLETE;
                    }
                    break;
                case DEFIB_STATE.POWERTRANSFERPURPLECOMPLETE:
                    // Same fade and ending as the other transfers.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / m_powerTransferTimeComplete)));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, (m_JoltTimerFX / m_powerTransferTimeComplete)));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, (m_JoltTimerFX / m_powerTransferTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, (m_JoltTimerFX / m_powerTransferTimeComplete));

                    if (m_JoltTimerFX >= m_powerTransferTimeComplete)
                    {
                        this.stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
                case DEFIB_STATE.PREBEAMDEATH:
                    // Builds to half strength over 2 seconds and then holds there, because Lerp
                    // clamps, until the beam event arrives.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0f,0.5f, m_JoltTimerFX / m_preBeamTimeBuildUp));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(0f,0.5f, m_JoltTimerFX / m_preBeamTimeBuildUp));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(0f,1.5f, m_JoltTimerFX / m_preBeamTimeBuildUp);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.15f,0.35f, m_JoltTimerFX / m_preBeamTimeBuildUp);
                    // If the beam event has already fired, this moves on the first frame this step
                    // runs.
                    if(startBeamDeath){
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.BEAMDEATH;
                    }
                    break;
                case DEFIB_STATE.BEAMDEATH:
                    // Continues from half to full strength over 1.5 seconds: at 0.75 seconds the
                    // vein and emission values are 0.75, intensity 2.25 and range 0.425.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(0.5f, 1f, m_JoltTimerFX / 1.5f));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(0.5f, 1f, m_JoltTimerFX / 1.5f));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(1.5f, 3f, m_JoltTimerFX / 1.5f);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.35f, 0.5f, m_JoltTimerFX / 1.5f);
                    if(m_JoltTimerFX >= m_beamDeathTime){
                        m_JoltTimerFX = 0;
                        // Starts the final beam effect at the moment of the switch to the fade
                        // step.
                        BeamDeathVFX_Final.Play();
                        m_DefibState = DEFIB_STATE.BEAMDEATHCOMPLETE;
                    }
                    break;
                case DEFIB_STATE.BEAMDEATHCOMPLETE:
                    // Short 0.2 second fade to zero, after which the sequence ends and logs its
                    // completion.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_beamDeathTimeComplete));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_beamDeathTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, m_JoltTimerFX/m_beamDeathTimeComplete);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, m_JoltTimerFX/m_beamDeathTimeComplete);
                    if(m_JoltTimerFX >= m_beamDeathTimeComplete){
                        Debug.Log("BEAM DEATH COMPLETE");
                        this.stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
                case DEFIB_STATE.LOOSEBLUE:
                    // Power-loss hold: all values are pinned at full for 4 seconds with no ramp.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", 1f);
                    Shader.SetGlobalFloat("_EmisPart", 1f);
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = 3f;
                    this.stateDrivenCharacter.chargePower.chargeLight.range = 0.5f;
                    if(m_JoltTimerFX >= m_loosePowerTime){
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.LOOSEBLUECOMPLETE;
                    }
                    break;
                case DEFIB_STATE.LOOSEBLUECOMPLETE:
                    // Fades from full over 2 seconds: at 1 second the values are 0.5, intensity
                    // 1.5 and range 0.325. Then the sequence ends.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_loosePowerTimeComplete));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_loosePowerTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, m_JoltTimerFX/m_loosePowerTimeComplete);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, m_JoltTimerFX/m_loosePowerTimeComplete);
                    if(m_JoltTimerFX >= m_loosePowerTimeComplete){
                        m_JoltTimerFX = 0;
                        stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
                case DEFIB_STATE.LOOSERED:
                    // Red power-loss hold, identical in timing to the blue one.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", 1f);
                    Shader.SetGlobalFloat("_EmisPart", 1f);
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = 3f;
                    this.stateDrivenCharacter.chargePower.chargeLight.range = 0.5f;
                    if(m_JoltTimerFX >= m_loosePowerTime){
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.LOOSEREDCOMPLETE;
                    }
                    break;
                case DEFIB_STATE.LOOSEREDCOMPLETE:
                    // Red power-loss fade and ending, identical to the blue one.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_loosePowerTimeComplete));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_loosePowerTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, m_JoltTimerFX/m_loosePowerTimeComplete);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, m_JoltTimerFX/m_loosePowerTimeComplete);
                    if(m_JoltTimerFX >= m_loosePowerTimeComplete){
                        m_JoltTimerFX = 0;
                        stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
                case DEFIB_STATE.LOOSEPURPLE:
                    // Purple power-loss hold, identical in timing to the blue one.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", 1f);
                    Shader.SetGlobalFloat("_EmisPart", 1f);
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = 3f;
                    this.stateDrivenCharacter.chargePower.chargeLight.range = 0.5f;
                    if(m_JoltTimerFX >= m_loosePowerTime){
                        m_JoltTimerFX = 0;
                        m_DefibState = DEFIB_STATE.LOOSEPURPLECOMPLETE;
                    }
                    break;
                case DEFIB_STATE.LOOSEPURPLECOMPLETE:
                    // Purple power-loss fade and ending, identical to the blue one.
                    this.m_JoltTimerFX += Time.deltaTime;
                    Shader.SetGlobalFloat("_GrowVein", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_loosePowerTimeComplete));
                    Shader.SetGlobalFloat("_EmisPart", Mathf.Lerp(1f, 0f, m_JoltTimerFX/m_loosePowerTimeComplete));
                    this.stateDrivenCharacter.chargePower.chargeLight.intensity = Mathf.Lerp(3f, 0, m_JoltTimerFX/m_loosePowerTimeComplete);
                    this.stateDrivenCharacter.chargePower.chargeLight.range = Mathf.Lerp(0.5f, 0.15f, m_JoltTimerFX/m_loosePowerTimeComplete);
                    if(m_JoltTimerFX >= m_loosePowerTimeComplete){
                        m_JoltTimerFX = 0;
                        stateDrivenCharacter.chargePower.inDefibMode = false;
                        m_DefibState = DEFIB_STATE.NONE;
                        s_State = DEFIB_SYSTEM_STATE.NONE;
                    }
                    break;
            }
        }

        /// <summary>
        /// Per-frame dispatcher. TRANSFERING sequences step first; revival handling then needs the
        /// Animator, the controller and the cached character.
        /// </summary>
        void Update()
        {
            // Nothing runs, not even a transfer sequence, until the game and main player are
            // ready.
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) return;

            // This runs before the Animator check, so transfer, beam and loss sequences advance
            // even when no Animator or graph exists.
            if (s_State == DEFIB_SYSTEM_STATE.TRANSFERING)
            {
                UpdateDefibSequence();
            }

            if (Animator == null) return;

            // The controller is fetched lazily from the input controller manager the first time it
            // is needed.
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }


            // Uses the Unity object truth test, so a destroyed character is fetched again as well
            // as a missing one.
            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }

            // A START request builds the graph if needed, begins playback, enters the unconscious
            // step and becomes PLAYING within this one frame.
            if (s_State == DEFIB_SYSTEM_STATE.START)
            {
                if (!playableGraph.HasValue)
                {
                    Init();
                }

                // Resets the jolt count so each revival needs three fresh charges.
                m_JoltCount = 0;                // Fx Test
                playableGraph.Value.Play();
                m_DefibState = DEFIB_STATE.UNCONCIOUS;
                s_State = DEFIB_SYSTEM_STATE.PLAYING;
                Utils.EnsureActive(enableOnDefibStart, true);
            } else if (s_State == DEFIB_SYSTEM_STATE.PLAYING)
            {
                // Marks the character's playable graph as active every frame while the revival
                // plays.
                if (stateDrivenCharacter)
                {
                    stateDrivenCharacter.playableGraphActive = true;
                }
                UpdateDefibSequence();
            } else if (s_State == DEFIB_SYSTEM_STATE.NONE)
            {
                // While idle the graph is stopped and the flag cleared every frame. A trigger that
                // switches a running revival to TRANSFERING skips this branch, so the graph keeps
                // playing until the state returns to NONE.
                if (playableGraph.HasValue)
                {
                    playableGraph.Value.Stop();
                }

                if (stateDrivenCharacter)
                {
                    stateDrivenCharacter.playableGraphActive = false;
                }
            }
        }

        /// <summary>
        /// Registers the eight sequence-start listeners against the event data fields assigned on
        /// this component.
        /// </summary>
        void Start(){
            EventManager.AddEventListener(john_PowerTransferBlue, TriggerJohnPowerTransferBlue);
            EventManager.AddEventListener(john_PowerTransferRed , TriggerJohnPowerTransferRed );
            EventManager.AddEventListener(john_PowerTransferPurple, TriggerJohnPowerTransferPurple);  

            EventManager.AddEventListener(johnPre_BeamDeath, TriggerJohnPreBeamDeath);
            EventManager.AddEventListener(john_BeamDeath, TriggerJohnBeamDeath);  
                   
            EventManager.AddEventListener(john_LooseBluePower, TriggerJohnLooseBluePower);
            EventManager.AddEventListener(john_LooseRedPower, TriggerJohnLooseRedPower);
            EventManager.AddEventListener(john_LoosePurplePower, TriggerJohnLoosePurplePower);  

        }

        /// <summary>
        /// Starts the blue transfer. The same lazy lookup as in Update is repeated here because the
        /// listener can fire before Update has cached anything, for example while the Animator is
        /// still null.
        /// </summary>
        void TriggerJohnPowerTransferBlue(){
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            // Tints the charge light and sets the global emission color before any ramp step runs.
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(0.51f, 0.73f, 1, 1f);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderBlueColor);
            stateDrivenCharacter.chargePower.inDefibMode = true;   // turn on defib on charge power light

            // TRANSFERING makes Update run the transfer steps regardless of the Animator or graph.
            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.POWERTRANSFERBLUE;

        }

        /// <summary>
        /// Red transfer: same setup as blue with red light and shader colors.
        /// </summary>
        void TriggerJohnPowerTransferRed(){
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(1, 0.32f, 0.37f, 1);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderRedColor);
            stateDrivenCharacter.chargePower.inDefibMode = true;   // turn on defib on charge power light

            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.POWERTRANSFERRED;
        }

        /// <summary>
        /// Purple transfer: same setup as blue with purple light and shader colors.
        /// </summary>
        void TriggerJohnPowerTransferPurple(){
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(0.53f, 0.44f, 1, 1f);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderPurpleColor);
            stateDrivenCharacter.chargePower.inDefibMode = true;   // turn on defib on charge power light

            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.POWERTRANSFERPURPLE;
        }


        /// <summary>
        /// Begins the beam-death chain with purple colors and the pre-beam effect. The pre-beam
        /// step then waits for the beam event below.
        /// </summary>
        void TriggerJohnPreBeamDeath(){
            
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(0.53f, 0.44f, 1, 1f);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderPurpleColor);

            preBeamDeathVFX.Play();

            stateDrivenCharacter.chargePower.inDefibMode = true;
            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.PREBEAMDEATH;
        }

        /// <summary>
        /// Sets the flag the pre-beam step polls and swaps the pre-beam effect for the beam effect.
        /// It does not change either state itself.
        /// </summary>
        void TriggerJohnBeamDeath(){
                startBeamDeath = true;
                this.preBeamDeathVFX.Stop();
                this.BeamDeathVFX.Play();
                Debug.Log("FireDeathEvent");
        }

        /// <summary>
        /// Blue power loss: blue colors, then the hold and fade steps.
        /// </summary>
        void TriggerJohnLooseBluePower(){
            
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(0.51f, 0.73f, 1, 1f);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderBlueColor);

            stateDrivenCharacter.chargePower.inDefibMode = true;
            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.LOOSEBLUE;
        }

        /// <summary>
        /// Red power loss: red colors, then the hold and fade steps.
        /// </summary>
        void TriggerJohnLooseRedPower(){
            
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(1, 0.32f, 0.37f, 1);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderRedColor);

            stateDrivenCharacter.chargePower.inDefibMode = true;
            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.LOOSERED;
        }

        /// <summary>
        /// Purple power loss: purple colors, then the hold and fade steps.
        /// </summary>
        void TriggerJohnLoosePurplePower(){
            
            if (controller == null)
            {
                InputControllerManager inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;

                controller = inputControllerManager.currentInputController;
            }

            if (!stateDrivenCharacter)
            {
                stateDrivenCharacter = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
            }
            stateDrivenCharacter.chargePower.chargeLight.color = new Color(0.53f, 0.44f, 1, 1f);
            Shader.SetGlobalColor("_EmisColor", stateDrivenCharacter.chargePower.shaderPurpleColor);
            
            stateDrivenCharacter.chargePower.inDefibMode = true;
            s_State = DEFIB_SYSTEM_STATE.TRANSFERING;
            m_DefibState = DEFIB_STATE.LOOSEPURPLE;
        }

        /// <summary>
        /// Calls RemoveEventListener for the same eight event data fields that Start registered.
        /// </summary>
        void OnDestroy(){
            EventManager.RemoveEventListener(john_PowerTransferBlue, null);
            EventManager.RemoveEventListener(john_PowerTransferRed, null);
            EventManager.RemoveEventListener(john_PowerTransferPurple, null);
            EventManager.RemoveEventListener(johnPre_BeamDeath, null);
            EventManager.RemoveEventListener(john_BeamDeath, null);
            EventManager.RemoveEventListener(john_LooseBluePower, null);
            EventManager.RemoveEventListener(john_LooseRedPower, null);
            EventManager.RemoveEventListener(john_LoosePurplePower, null); 
        }
    }
}
