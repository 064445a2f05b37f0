using UnityEngine;

namespace brivatia
{
    public class ToggleJohnVisibility_DW : ToggleVisibility_DW
    {
        public NamedReference playerRef;
        bool foundPlayer;
        
        /// <summary>
        /// The player's renderers are looked up by matching a child name to the spawn prefab name;
        /// once found, later calls reapply the visibility flag to those renderers.
        /// </summary>
        public override void ToggleVisibility()
        {
            if (!foundPlayer)
            {
                // get the player's spawn prefab name
                var playerName = playerRef.GetComponentOnInstance<EntityPlayer>().spawnFromFbxPrefab.name;
                var playerBody = playerRef.GetComponentOnInstance<Transform>();

                GameObject player = null;
                // Only direct children are iterated; if several share the name, the last match
                // wins.
                foreach (Transform it in playerBody.GetComponentInChildren<Transform>())
                {
                    if (it.name == playerName)
                    {
                        player = it.gameObject;
                    }
                }

                if (player != null)
                {
                    renderersInObject = player.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in renderersInObject)
                    {
                        r.enabled = isVisible;
                    }
                    foundPlayer = true;
                }
            }
            else
            {
                foreach (Renderer r in renderersInObject)
                {
                    r.enabled = isVisible;
                }
            }
        }
    }
}
