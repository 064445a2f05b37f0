/*
 * Places this object at the player spawner's spawn location plus a fixed offset when it wakes,
 * which with ExecuteAlways also happens in the editor.
 */
using brivatia;
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class PlayerSpawnerOffset : MonoBehaviour
    {
        [SerializeField]
        private PlayerMasterSpawner playerSpawner;

        [SerializeField]
        private Vector3 offset;

        private Vector3 pos;
        private Quaternion rot;

        void Awake()
        {
            if (playerSpawner)
                SetPosition();
        }

        void SetPosition()
        {
            playerSpawner.GetSpawnLocation(out pos, out rot);
            transform.position = pos + offset;
        }
    }
}
