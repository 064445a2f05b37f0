// Stands in for the DynamicBone asset (global-namespace DynamicBone component): its root bone kept, no bone simulation.
using UnityEngine;

public class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
}
