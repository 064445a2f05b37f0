using UnityEngine;

/// <summary>
/// Tints every listed particle system's start color to match the light, once at start and again
/// every late update.
/// </summary>
public class SetParticleColors : MonoBehaviour
{
    public ParticleSystem[] systemsToSet;
    public Light light;

    void Start()
    {
        SetSystemsStartColor();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        SetSystemsStartColor();
    }

    void SetSystemsStartColor()
    {
        //If it has a light
        if(light == null)
        {
            return;
        }
        //Get main, change color's color, then reset color value
        for (int i = 0; i < systemsToSet.Length; i++)
        {
            var main = systemsToSet[i].main;

            ParticleSystem.MinMaxGradient start = main.startColor;
            // RGB comes from the light, but each system keeps its own start alpha.
            start.color = new Color(light.color.r, light.color.g, light.color.b, start.color.a);

            // start is a struct copy, so the tint only takes effect once it is assigned back.
            main.startColor = start;
        }
    }
}
