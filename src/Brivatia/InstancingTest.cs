/*
 * Draws a height×width×depth block of copies of one mesh every frame with instanced draws, spaced
 * by positionScale around this object's position. All copies share one rotation and one uniform
 * scale. Every other row and column is shifted by half a spacing, which staggers the grid. total
 * is only written, after drawing.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
public class InstancingTest : MonoBehaviour
{
    public Mesh mesh;
    public Material material;
    [Range(1, 1000)]
    public int height = 1;
    [Range(1, 1000)]
    public int width = 1;
    [Range(1, 1000)]
    public int depth = 1;
    public int total;
    public float angle = 45f;
    public Vector3 axis = Vector3.up;
    public float renderScale = 1f;
    public float positionScale = 1f;

    private void Start()
    {

    }
    public void Update()
    {
        float deltaTime = Time.deltaTime;
        DoUpdate(deltaTime);
        DoRender();
        total = height * width * depth;
    }

    private void DoUpdate(float elapsed)
    {

    }
    private void DoRender()
    {
        var center = transform.position;
        var position = new Vector4(0f, 0f, 0f, 1f);

        var currentIndex = 0;
        // A new buffer each frame, sized to the per-call maximum.
        var matrixStack = new Matrix4x4[1023];

        var scaleValue = renderScale;
        var scale = new Vector3(scaleValue, scaleValue, scaleValue);

        var rotation = Quaternion.AngleAxis(angle, axis);

        // Each slot gets the shared rotation and scale up front; the loops below overwrite only
        // the translation column.
        for (int i = 0; i < matrixStack.Length; i++)
        {
            matrixStack[i] = Matrix4x4.TRS(position, rotation, scale);
        }

        for (int y = 0; y < height; y++)
        {
            // -height / 2 is integer division: height 5 puts rows at offsets -2..2, and height 4
            // puts them at -2..1, each times positionScale.
            position.y = (-height / 2 + y) * positionScale + center.y;
            for (int x = 0; x < width; x++)
            {
                position.x = (-width / 2 + x) * positionScale + center.x;
                // Even rows shift x by half a spacing; even columns shift z in the same way below.
                if (y % 2 == 0)
                    position.x += positionScale / 2;

                for (int z = 0; z < depth; z++)
                {
                    position.z = (-depth / 2 + z) * positionScale + center.z;
                    if (x % 2 == 0)
                        position.z += positionScale / 2;
                    matrixStack[currentIndex++].SetColumn(3, position);
                    // A full buffer is drawn and refilled from slot 0; its rotation and scale
                    // columns are still in place.
                    if (currentIndex >= matrixStack.Length)
                    {
                        Graphics.DrawMeshInstanced(mesh, 0, material, matrixStack, currentIndex);
                        currentIndex = 0;
                    }
                }
            }
        }
        // Draws whatever is left in the last partial batch.
        if (currentIndex > 0)
            Graphics.DrawMeshInstanced(mesh, 0, material, matrixStack, currentIndex);
    }
}
}
