/*
 * Paints a brush texture into a gray render texture at the surface directly below this object, and
 * binds that texture as _PaintedTexture on the renderer that was hit. Each frame a downward
 * raycast reads the hit's second UV set. Scaling that UV by resolution gives pixel coordinates,
 * and DrawTexture stamps the brush there through an additive material, using pass 1 when erase is
 * set and pass 0 otherwise.
 */
using UnityEngine;

namespace Brivatia
{
    public class BrushPaint : MonoBehaviour
    {
        public int resolution = 512;
        public Texture2D brushTexture;
        public float brushSize;
        public bool erase;
    
        RenderTexture rt;
    
        Vector2 prevTexcoord;
        Material additiveMaterial;
    
        void OnEnable()
        {
            rt = GetGrayRT();
            additiveMaterial = new Material(Shader.Find("Hidden/AdditiveBrush"));
        }
    
        void Update()
        {
            RaycastHit hit;
            if (Physics.Raycast(transform.position, Vector3.down, out hit))
            {
                if(hit.collider != null)
                {
                    if(hit.transform.TryGetComponent(out Renderer renderer))
                    {
                        // Reading renderer.material gives that renderer its own material instance,
                        // which then receives the paint texture.
                        renderer.material.SetTexture("_PaintedTexture", rt);
                        prevTexcoord = hit.textureCoord2; // Store current texcoord value for next painting iteration
                        Vector2 pixelUv = hit.textureCoord2; 
                        pixelUv *= resolution;
                        DrawTexture(rt, pixelUv.x, pixelUv.y);
                    }
                }
            }
        }
    
        void DrawTexture(RenderTexture rt, float posX, float posY)
        {
            RenderTexture.active = rt;
            // Half of the drawn size, so the stamp is centred on the point. For example, a
            // 64-pixel brush with brushSize 4 is drawn 32 pixels wide with a 16-pixel offset.
            Vector2 origin = new Vector2(brushTexture.width, brushTexture.height) / brushSize;
            GL.PushMatrix();
            // The pixel matrix is set with top at 0, so y grows downward. Because of this the rect
            // uses rt.height - posY to turn the bottom-up UV into a row.
            GL.LoadPixelMatrix(0, resolution, resolution, 0);
            Graphics.DrawTexture(new Rect(
                    posX - origin.x,
                    (rt.height - posY) - origin.y,
                    brushTexture.width / (brushSize * 0.5f),
                    brushTexture.height / (brushSize * 0.5f)),
                brushTexture, additiveMaterial, erase ? 1 : 0);
            GL.PopMatrix();
        }
        
        /// <summary>
        /// Fills the whole render texture from a 1x1 gray texture, so painting and erasing both
        /// start from mid-gray.
        /// </summary>
        RenderTexture GetGrayRT()
        {
            RenderTexture t = new RenderTexture(resolution, resolution, 0);
            Texture2D grayTexture = new Texture2D(1, 1);
            grayTexture.SetPixel(0, 0, Color.gray);
            grayTexture.Apply();
            Graphics.Blit(grayTexture, t);
            return t;
        }
    }
}
