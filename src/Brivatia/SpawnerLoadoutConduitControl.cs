/*
 * Links the spawned interaction's conduit to another conduit once both exist. OnSpawned caches the
 * interaction. Update then resolves sendChargeToThisConduit every frame until both conduits are
 * there, connects them once, and disables itself so the polling stops.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutConduitControl : SpawnerLoadout
    {
        public enum eAction
        {
            ConnectDuplex,
            ConnectSimplex
        }

        [Header("Who are we connecting to?")]
        public Object sendChargeToThisConduit;

        [Header("What type  of connection do you want made?")]
        public eAction action = eAction.ConnectSimplex;

        CharacterItemInteractionBase ourself;

        public override void OnSpawned(SpawnableItem owner)
        {
            ourself = owner.GetComponentInChildren<CharacterItemInteractionBase>();
        }

        void Update()
        {
            if (ourself && ourself.ourConduit)
            {
                CharacterItemInteractionBase transmission = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(sendChargeToThisConduit, false);
                if (transmission && transmission.ourConduit)
                {
                    // Simplex only adds the target to our simplex list; duplex goes through
                    // SetConnection with both flags true.
                    if (action == eAction.ConnectSimplex)
                    {
                        ourself.ourConduit.simplexConnections.Add(transmission.ourConduit);
                    }
                    else
                    {
                        ourself.ourConduit.SetConnection(true, transmission.ourConduit, true);
                    }

                    enabled = false;
                }
            }
        }
    }
}
