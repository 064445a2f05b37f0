/*
 * Plays or stops one particle system and completes in the same poll. The CSR overrides let the
 * base class read the component and assign a replacement, which is narrowed to a ParticleSystem on
 * the same GameObject.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ParticleSystemControl : LogicCommand_Action
    {
        public enum Action
        {
            Play,
            Stop
        }

        public ParticleSystem particleSystem;
        public Action action;

        protected override eCSRDataStyle CSRDataStyle
        {
            get
            {
                return eCSRDataStyle.SingleComponent;
            }
        }

        protected override Component GetCSRDataComponent()
        {
            return particleSystem;
        }

        /// <summary>
        /// A null component, or one whose GameObject has no ParticleSystem, leaves the field null.
        /// </summary>
        protected override void SetCSRDataComponent(Component component)
        {
            particleSystem = null;
            if (component)
            {
                particleSystem = component.gameObject.GetComponent<ParticleSystem>();
            }
        }

        public override bool DoneExecuting()
        {
            base.DoneExecuting();

            EnsureRuntimeDataIsValid();

            switch (action)
            {
                case Action.Play:
                    if (particleSystem)
                    {
                        particleSystem.Play();
                    }
                    // A missing system is skipped, but the command still counts as done.
                    return true;
                case Action.Stop:
                    if (particleSystem)
                    {
                        particleSystem.Stop();
                    }
                    return true;
                // Any action value outside Play and Stop keeps the command waiting.
                default: return false;
            }
        }

        public override string DebugTextInfo()
        {
            string description = "";

            if (particleSystem)
            {
                switch (action)
                {
                    case Action.Play: description += "Play "; break;
                    case Action.Stop: description += "Stop "; break;
                }
                
                description += "<color=yellow>" + particleSystem.name + "</color>";
            }
            else
            {
                // An empty field shows a red error line in place of the action.
                description += "<color=red>ERROR: Particle System cannot be empty</color>";
            }

            return description;
        }
    }
}
