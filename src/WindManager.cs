/*
 * Publishes wind settings as three global shader vectors, so every shader reading them shares one
 * wind state. Defaults are set once before the first scene loads, so those vectors hold values
 * even with no WindManager present. Each Update then overwrites them from this component's fields
 * and forward direction.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class WindManager : MonoBehaviour
{
    public float windSpeedValue = 0.2f;

    int WindDirectionID;
    int WindFrequencyPropertiesID;
    int WindPropertiesID;

    public float HighFrequencyWeight = 1f;
    public float MediumFrequencyWeight = 1f;
    public float LowFrequencyWeight = 1f;

    public float WindFrequency = 0.02f;
    public float GlobalWindScale = 1f;

    Vector3 windVector;

    /// <summary>
    /// Uses the same values as the field defaults, with the wind pointing along world +z.
    /// </summary>
    static void SetDefaults()
    {
        int _WindFrequencyPropertiesID = Shader.PropertyToID("WindFrequencyProperties");
        int _WindPropertiesID = Shader.PropertyToID("WindProperties");
        int _WindDirectionID = Shader.PropertyToID("WindDirection");

        Shader.SetGlobalVector(_WindFrequencyPropertiesID, new Vector4(1f, 1f, 1f, 0.02f));
        Shader.SetGlobalVector(_WindPropertiesID, new Vector4(0.2f, 1.0f, 0f, 0f));
        Shader.SetGlobalVector(_WindDirectionID, new Vector4(0f, 0f, 1f, 0f));
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void RuntimeStaticInit()
    {
        SetDefaults();
    }

    void Update()
    {
        // Properties are sent before windVector is refreshed, so the direction lags one frame and
        // is zero on the first one.
        SetMaterialProperties();
        windVector = transform.forward;
    }

    void SetMaterialProperties()
    {
        WindFrequencyPropertiesID = Shader.PropertyToID ("WindFrequencyProperties");
        WindPropertiesID = Shader.PropertyToID ("WindProperties");
        WindDirectionID = Shader.PropertyToID ("WindDirection");

        // x, y and z weight the high, medium and low frequencies; w holds the base frequency.
        Shader.SetGlobalVector(WindFrequencyPropertiesID, new Vector4 (HighFrequencyWeight,
                                                     MediumFrequencyWeight,
                                                     LowFrequencyWeight,
                                                     WindFrequency));

        Shader.SetGlobalVector(WindPropertiesID, new Vector4 (windSpeedValue, GlobalWindScale, 0, 0));
        Shader.SetGlobalVector(WindDirectionID, new Vector4 (windVector.x, windVector.y, windVector.z, 0));
    }
}
