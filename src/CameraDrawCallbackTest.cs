/*
 * Draws one mesh with one material at this object's transform through a CameraDrawCallback that is
 * created on enable and stopped on disable, in edit mode too.
 */
using UnityEngine;
using Brivatia;

[ExecuteAlways][RequireComponent(typeof(Brivatia.CameraDrawCallback))]
public class CameraDrawCallbackTest : MonoBehaviour
{
    public Mesh mesh;
    public Material material;
    
    CameraDrawCallback drawCallback;
    
    void OnEnable()
    {
        drawCallback = new CameraDrawCallback(gameObject, Draw);
    }

    void OnDisable()
    {
        drawCallback?.Stop();
    }

    void Draw(UnityEngine.Rendering.ScriptableRenderContext renderContext, Camera camera)
    {
        if (!mesh || !material)
        {
            return;
        }
        // Passing the camera limits the draw to the camera the callback is rendering, on this
        // object's layer.
        Graphics.DrawMesh(mesh, transform.localToWorldMatrix, material,  gameObject.layer, camera);
    }
}
