/*
 * Enables, disables or toggles a set of targets in a single poll, and always reports completion
 * once the base command is ready. With m_IgnoreReference set, only GameObject entries are
 * switched, directly through Utils.EnsureActive; otherwise each entry goes through
 * ReferencingUtils.TrySetActive. Failures are counted per entry and posted through
 * LinearGameplayLogic.PostErrorInEditorOnly. The CSR overrides expose targets to the base class as
 * an object array.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ObjectActivation : LogicCommand_Action
    {
        public enum ActivationMode
        {
            Enable,
            Disable,
            Toggle
        }

        [AddButton(AddTo.NewChild)]
        public Object[] targets = new Object[0];
        public ActivationMode activationMode;
        /// <summary>
        /// When true, any entry that is not a GameObject, null included, is counted as an error
        /// instead of being resolved.
        /// </summary>
        public bool m_IgnoreReference;

        /// <summary>
        /// Passed as the owner to TrySetActive and to the comment update, or as null when unset.
        /// </summary>
        LinearGameplayLogic debugOnlyOwner;

        protected override eCSRDataStyle CSRDataStyle
        {
            get
            {
                return eCSRDataStyle.ObjectArray;
            }
        }

        protected override Object[] CSRDataArray
        {
            get
            {
                return targets;
            }
        }

        public override bool DoneExecuting()
        {
            base.DoneExecuting();

            // Returning false keeps the command polled until the base class marks it ready.
            if (!_LogicCommandReady) return false;
            EnsureRuntimeDataIsValid();

            // Every mode walks the full array, and countErrors collects failures across all
            // entries.
            int checkedActions = targets.Length;
            int countErrors = 0;
            switch (activationMode)
            {
                case ActivationMode.Enable:
                    for (int i = 0; i < checkedActions; ++i)
                    {
                        if (m_IgnoreReference)
                        {
                            // The is test fails for null entries, so they land in the error count.
                            if (targets[i] is GameObject)
                            {
                                GameObject go = targets[i] as GameObject;
                                DoAction(go, true);
                            }
                            else
                            {
                                ++countErrors;
                            }
                        }
                        else
                        {
                            // Each failed TrySetActive adds one to the error count.
                            countErrors += DoRefAction(targets[i], ReferencingUtils.eGameObjectAction.SetActive) ? 0 : 1;
                        }
                    }
                    break;
                case ActivationMode.Disable:
                    for (int i = 0; i < checkedActions; ++i)
                    {
                        if (m_IgnoreReference)
                        {
                            if (targets[i] is GameObject)
                            {
                                GameObject go = targets[i] as GameObject;
                                DoAction(go, false);
                            }
                            else
                            {
                                ++countErrors;
                            }
                        }
                        else
                        {
                            countErrors += DoRefAction(targets[i], ReferencingUtils.eGameObjectAction.SetNotActive) ? 0 : 1;
                        }
                    }
                    break;
                case ActivationMode.Toggle:
                    for (int i = 0; i < checkedActions; ++i)
                    {
                        if (m_IgnoreReference)
                        {
                            if (targets[i] is GameObject)
                            {
                                GameObject go = targets[i] as GameObject;
                                // Toggles from activeSelf, so an object under an inactive parent
                                // still flips its own flag.
                                DoAction(go, !go.activeSelf);
                            }
                            else
                            {
                                ++countErrors;
                            }
                        }
                        else
                        {
                            countErrors += DoRefAction(targets[i], ReferencingUtils.eGameObjectAction.ToggleActive) ? 0 : 1;
                        }
                    }
                    break;
            }

            if (countErrors > 0)
            {
                // A single failing non-null entry is named in the message; any other case reports
                // a count, for example three targets with two failures give x2.
                if (targets.Length == 1 && !m_IgnoreReference && targets[0])
                {
                    LinearGameplayLogic.PostErrorInEditorOnly(string.Format("LogicCommand_ObjectActivation [{0}] could not de-reference {1} to {2}", name, targets[0].name, activationMode.ToString()));
                }
                else
                {
                    LinearGameplayLogic.PostErrorInEditorOnly(string.Format("LogicCommand_ObjectActivation [{0}] {1} has x{2} null entries", name, activationMode.ToString(), countErrors));
                }
            }

            // Errors do not delay completion; the command finishes in this poll.
            return true;
        }

        bool DoRefAction(Object item, ReferencingUtils.eGameObjectAction action)
        {
            return ReferencingUtils.TrySetActive(item, action, debugOnlyOwner != null ? debugOnlyOwner.gameObject : null);
        }

        void DoAction(GameObject item, bool wantActive)
        {
            bool wasActive = Utils.EnsureActive(item, wantActive);
            // Object comments are updated only when EnsureActive returns true.
            if (wasActive)
            {
                HelperEditorSettings.UpdateObjectComments_ObjectEnabled(debugOnlyOwner ? debugOnlyOwner.gameObject : null, item, wantActive);
            }
        }

        public override string DebugTextInfo()
        {
            string description = "";
            switch (activationMode)
            {
                case ActivationMode.Enable: description += "Enable "; break;
                case ActivationMode.Disable: description += "Disable "; break;
                case ActivationMode.Toggle: description += "Toggle "; break;
            }

            description += ListObjectNames(targets, " and ");

            return description;
        }

        /// <summary>
        /// True only for a non-empty array whose entries all pass Unity's bool conversion, so null
        /// or destroyed entries make it false.
        /// </summary>
        bool ObjectsValid()
        {
            if (targets.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < targets.Length; ++i)
            {
                if (targets[i] == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
