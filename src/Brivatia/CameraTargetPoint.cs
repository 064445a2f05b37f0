/*
 * Has no members and adds only its type to the object it sits on.
 */
using Cinemachine;
using UnityEngine;

namespace brivatia
{
    public class CameraTargetPoint : MonoBehaviour
    {
    }
}
