/*
 * Moves a drone each frame toward a fixed random spot in the light zone, or in the base zone while
 * the light zone's local z scale is below 0.01, always at the drone's own height.
 */
using UnityEngine;

[ExtendedMonoBehaviourSearchAttribute.AScriptShouldLiveHere( "JohnW" )]
public class DroneFollowLight : MonoBehaviour, ISpeed
{
    [SerializeField]
    float speed = 1f;
    [SerializeField]
    ShapeCuboid lightZone;
    [SerializeField]
    ShapeCuboid baseZone;

    private float xPos;
    private float zPos;

    float ISpeed.Speed 
    { 
        get 
        { 
            return speed;
        } 
        set 
        {
            speed = value;
        } 
    }

    void Start()
    {
        // Offsets are picked once, in [-0.3, 0.3] of the zone's local space, so each drone keeps
        // its own spot and drones spread out.
        xPos = Random.Range(-1f, 1f) * 0.3f;
        zPos = Random.Range(-1f, 1f) * 0.3f;
    }

    private void Update()
    {
        Vector3 pos = transform.position;
        if(lightZone.transform.localScale.z < 0.01f)
        {
            pos = GetPositionInZone(baseZone);
        }
        else
        {
            pos = GetPositionInZone(lightZone);
        }

        transform.position = Vector3.MoveTowards(transform.position, pos, speed * Time.deltaTime);
    }

    private Vector3 GetPositionInZone(ShapeCuboid shape)
    {
        Vector3 pos = shape.transform.TransformPoint(new Vector3(xPos, 0, zPos));
        // Keeping the current height makes the move purely horizontal.
        pos.y = transform.position.y;
        return pos;
    }
}
