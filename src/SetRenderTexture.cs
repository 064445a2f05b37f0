using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class SetRenderTexture : MonoBehaviour
{
    [SerializeField]RenderTexture rt;
    public string renderTexName;
    [SerializeField] private Transform target;

    // Start is called before the first frame update
    void Awake()
    {
        // Set once in Awake, so later changes to rt, renderTexName or the camera's orthographic
        // size are not picked up.
        Shader.SetGlobalTexture(renderTexName, rt);
        Shader.SetGlobalFloat("_OrthographicCamSize", GetComponent<Camera>().orthographicSize);
    }

    // Update is called once per frame
    void Update()
    {
        // Follows target on X and Z but keeps this object's own height.
        this.transform.position = new Vector3(target.transform.position.x, this.transform.position.y, target.transform.position.z);
        // Published after the move, so shaders get this frame's position.
        Shader.SetGlobalVector("_CharPos", this.transform.position);

    }
}
