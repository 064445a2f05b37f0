using UnityEngine;
using UnityEngine.VFX;

[ExecuteInEditMode]
public class SetPositionShader : MonoBehaviour
{
    public Transform position;
    public Renderer ps;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Runs in edit mode too, keeping _Pos current; in play mode on this renderer's own material instance, in edit mode on the shared material.
        (Application.isPlaying ? ps.material : ps.sharedMaterial).SetVector("_Pos", position.position);
    }
}
