/*
 * While selected, draws the MeshFilter's shared mesh as a gizmo at the object's position and
 * rotation, always at unit scale.
 */
using UnityEngine;

public class WindGizmo : MonoBehaviour
{
    Mesh mesh;
    MeshFilter    meshFilter;

    void OnDrawGizmosSelected()
    {
        mesh = GetComponent<MeshFilter>().sharedMesh;

        Vector3 relpos = GetComponent<Transform>().position;
        Vector3 relscale = new Vector3(1f, 1f, 1f); ;
        Quaternion relrot = GetComponent<Transform>().rotation;
        Gizmos.DrawMesh(mesh, relpos, relrot, relscale);
    }
}
