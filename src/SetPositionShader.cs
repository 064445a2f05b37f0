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
        // Runs in edit mode too, keeping _Pos current on this renderer's own material instance.
        ps.material.SetVector("_Pos", position.position);
    }
}
