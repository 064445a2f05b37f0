using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Serialization;

public class SetParticlePositionShader : MonoBehaviour
{

    public Transform position;
    public ParticleSystemRenderer ps;
    [FormerlySerializedAs("light")]public Light particleLight;

    public float lightDistance = 0.35f;
    // Start is called before the first frame update
    void Awake()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Each property is set only when its source exists, but lightDistance is pushed every
        // frame regardless.
        if (particleLight != null)
        {
            //change particle color to the light's color
            ps.material.SetColor("_FakeLight", particleLight.color);
        }
        if (position)
        {
            ps.material.SetVector("_Pos", position.position);
        }
        ps.material.SetFloat("Vector1_47C61963", lightDistance);
    }
}
