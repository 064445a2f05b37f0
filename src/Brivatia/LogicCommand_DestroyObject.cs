/*
 * Removes every object in targets in one poll, using one of three ways chosen by action, and then
 * finishes. DestroyGameObject resolves each target to a Transform and destroys its GameObject.
 * DespawnEntity resolves each target to an entity and asks the entity manager to destroy it.
 * DestroyComponent passes each target to the destroy helper as given, without resolving it. In the
 * first two modes, targets that do not resolve are skipped.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_DestroyObject : LogicCommand_Action
    {
        public enum Action
        {
            DestroyGameObject,
            DespawnEntity,
            DestroyComponent
        }

        public Object[] targets;

        public Action action;

        public override bool DoneExecuting()
        {
            int objectsToDestroy = targets.Length;

            switch (action)
            {
                case Action.DestroyGameObject:
                {
                    for (int i = 0; i < objectsToDestroy; ++i)
                    {
                        // .gameObject is taken only when the Transform resolves; other targets are
                        // skipped.
                        Transform t =
                            ReferencingUtils
                                .ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targets[i]);
                        GameObject go = t ? t.gameObject : null;
                        if (go)
                        {
                            SomervilleUtils.EnsureLegalDestroy(go);
                        }
                    }
                    break;
                }
                case Action.DespawnEntity:
                {
                    for (int i = 0; i < objectsToDestroy; ++i)
                    {
                        EntityBase go = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(targets[i]);
                        if (go)
                        {
                            // Despawning goes through the entity manager rather than destroying
                            // the object directly.
                            AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(go);
                        }
                    }
                    break;
                }
                case Action.DestroyComponent:
                {
                    for (int i = 0; i < objectsToDestroy; ++i)
                    {
                        // Nothing is resolved here. Whatever object is listed, component or not,
                        // is the object that gets destroyed.
                        SomervilleUtils.EnsureLegalDestroy(targets[i]);
                    }
                    break;
                }

            }
            return true;
        }

        public override string DebugTextInfo()
        {
            string text = "";
            // DestroyGameObject and DestroyComponent use the same wording, so the debug text does
            // not tell them apart.
            switch (action)
            {
                case Action.DestroyGameObject:
                    text += "Destroy ";
                    break;
                case Action.DespawnEntity:
                    text += "Despawn ";
                    break;
                case Action.DestroyComponent:
                    text += "Destroy ";
                    break;
            }

            text += ListObjectNames(targets, " and ");
            return text;
        }
    }
}
