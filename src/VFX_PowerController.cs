/*
 * While the power particle system is playing, casts one ray per frame in a random direction, up to
 * radius, against layerMask. On a hit, it moves the spawn effect to the hit point and plays it.
 */
using UnityEngine;

public class VFX_PowerController : MonoBehaviour
{

    public ParticleSystem ps_power;
    public float radius;
    public LayerMask layerMask;
    public ParticleSystem spawnVFX;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(ps_power.isPlaying)
        {
            
            RaycastHit hit;
            Vector3 direction = new Vector3(Random.Range(-1.0f,1.0f),Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));

            if (Physics.Raycast(transform.position, direction,out hit ,radius,layerMask))
            {
                spawnVFX.transform.position = hit.point;
                spawnVFX.Play();
            }
        }
    }
}
