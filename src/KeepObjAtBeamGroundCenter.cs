using UnityEngine;

[ExecuteInEditMode]
public class KeepObjAtBeamGroundCenter : MonoBehaviour
{
    public GameObject objToPosition;
    public LayerMask layerToHit;
    RaycastHit hit;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    { 
        // Casts along this object's forward axis and only hits layerToHit; on a miss,
        // objToPosition stays where it was.
        if (Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), out hit, Mathf.Infinity, layerToHit))
        {
            objToPosition.transform.position = hit.point;
            // Keeps objToPosition's own X and Y angles and replaces only the Z angle.
            objToPosition.transform.rotation = Quaternion.Euler(objToPosition.transform.rotation.eulerAngles.x,
                objToPosition.transform.rotation.eulerAngles.y, transform.up.z);
        }
    }

    void OnDrawGizmos()
    {
        // The gizmo ray uses the stored hit distance, so it ends at the last ground point.
        Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.forward) * hit.distance, Color.yellow);
    }
}
