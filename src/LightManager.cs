using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

/// <summary>
/// Scales the HD light's dimmer and the emissive colours by lightFlicker sampled at Time.time.
/// </summary>
public class LightManager : MonoBehaviour
{
    public AnimationCurve lightFlicker;
    private HDAdditionalLightData hdData;
    private float val;
    public Renderer obj;
    public Renderer[] emissiveRend;

    [SerializeField] Color[] emisColor;

    [SerializeField] float[] alpha;

    // Start is called before the first frame update
    void Awake()
    {
        hdData = this.gameObject.GetComponent<HDAdditionalLightData>();
        // The authored dimmer is kept as a base, so the flicker multiplies it each frame instead
        // of compounding.
        val = hdData.lightDimmer;
        if(obj != null)
        {
            // alpha needs at least one element whenever obj is set.
            alpha[0] = obj.material.GetFloat("Vector1_2F597AFA");
        }
        if (emissiveRend != null)
        {
            for (int i = 0; i < emissiveRend.Length; i++)
            {
                // emisColor must have at least as many entries as emissiveRend, because it is not
                // resized here.
                emisColor[i] = emissiveRend[i].material.GetColor("_EmissiveColor");
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A curve value of 1 keeps the authored level; for example, a base of 0.8 with a curve
        // value of 0.5 gives 0.4.
        hdData.lightDimmer = val * lightFlicker.Evaluate( Time.time );
        if (emissiveRend != null)
        {
            for (int i = 0; i < emissiveRend.Length; i++)
            {
                emissiveRend[i].material.SetColor("_EmissiveColor", emisColor[i] * lightFlicker.Evaluate(Time.time));
            }
        }
    }
}
