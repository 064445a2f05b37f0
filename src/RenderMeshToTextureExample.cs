using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Unity.Mathematics;

/// <summary>
/// Example for rendering a mesh with a material to a texture.
/// With this example you can select a mesh and a material and see the result as a texture.
/// </summary>
public class RenderMeshToTextureExample : MonoBehaviour
{
    public Mesh mesh;
    public Material material;

    public RenderTexture texture;

    private bool firstUpdate = true;

    private CommandBuffer textureCommands;
    private RenderTargetIdentifier textureTarget;

    private GameObject canvasObj;

    private Texture2D resultTexture;
    private Texture2D resultTexture2;

    void Start()
    {
        if (mesh == null || material == null)
        {
            return;
        }

        // Centres the mesh on its bounds and scales the largest extent to 1 so it fills clip space
        // -1..1. Z is flattened so depth does not clip the mesh.
        var textureMatrix = Matrix4x4.Scale(new float3(1, 1, 0) / math.cmax(mesh.bounds.extents)) * Matrix4x4.Translate(-mesh.bounds.center);

        var textureSize = 256;

        // Creating the texture ////////////////////////////////////////
        texture = new RenderTexture(textureSize, textureSize, 0, RenderTextureFormat.ARGB32);
        texture.name = "RenderMeshToTextureTest";

        textureTarget = new RenderTargetIdentifier(texture);

        textureCommands = new CommandBuffer();
        textureCommands.name = "RenderMeshToTextureTest";
        // The buffer is built once here and replayed every Update.
        textureCommands.Clear();
        textureCommands.SetRenderTarget(textureTarget);
        textureCommands.ClearRenderTarget(true, true, Color.clear);

        // Rendering the mesh to the texture
        textureCommands.DrawMesh(mesh, textureMatrix, material);

        // To display the results /////////////////////////
        resultTexture = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false, true);
        resultTexture2 = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false, true);

        // Simple canvas setup for displaying the results /////////////////////////
        canvasObj = new GameObject("Canvas");
        // Not saved with the scene, so the edit-time canvas does not persist.
        canvasObj.hideFlags = HideFlags.DontSave;
        canvasObj.AddComponent<Canvas>();
        canvasObj.transform.SetParent(transform);
        canvasObj.transform.localPosition = Vector3.zero;
        canvasObj.transform.localRotation = Quaternion.identity;
        canvasObj.transform.localScale = Vector3.one;
        canvasObj.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        canvasObj.GetComponent<RectTransform>().sizeDelta = new Vector2(4, 2);

        var layoutGroup = canvasObj.AddComponent<HorizontalLayoutGroup>();
        layoutGroup.childControlHeight = true;
        layoutGroup.childControlWidth = true;

        var imageObj = new GameObject("First Update Result");
        imageObj.transform.SetParent(canvasObj.transform);
        var rawImage = imageObj.AddComponent<RawImage>();
        rawImage.texture = resultTexture;

        var imageObj2 = new GameObject("Continuous Update Result");
        imageObj2.transform.SetParent(canvasObj.transform);
        var rawImage2 = imageObj2.AddComponent<RawImage>();
        rawImage2.texture = resultTexture2;
    }

    private void Update()
    {
        // Issue the render of the mesh /////////////////////////
        if (mesh == null || material == null)
        {
            return;
        }

        // Execute the commands to render to the texture
        Graphics.ExecuteCommandBuffer(textureCommands);

        // Set the render texture active, so that we can read it /////////////////////////
        RenderTexture.active = texture;

        // The first frame's readback goes to one image and all later frames to the other, so the
        // two can be compared.
        var currentResult = firstUpdate ? resultTexture : resultTexture2;

        // ReadPixels reads from RenderTexture.active, which is why the texture is set as active
        // just before it.
        currentResult.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
        currentResult.Apply();

        firstUpdate = false;
    }
}
