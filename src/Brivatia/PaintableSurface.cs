/*
 * Paints into a per-object single-channel render texture that the renderer's material reads as
 * _PaintedTexture. DrawAtPoint maps a world position onto the surface's UV square, accounting for
 * the Y rotation and aspect ratio. It stamps the brush there, either at once or growing over
 * EXPANSION_ITERATIONS steps in a coroutine. An optional clear fades the texture through the brush
 * material's second pass.
 */
using System.Collections;
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class PaintableSurface : MonoBehaviour
    {
        public enum RenderTextureResolution
        {
            _256,
            _512,
            _1024,
            _2048,
        }

        [Min(0)] public float textureExpansionDuration = 1f;
        public AnimationCurve textureExpansionCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public AnimationCurve valueOverTime = AnimationCurve.Linear(0, 1, 1, 1);

        public RenderTextureResolution renderTextureResolution;
        public Texture2D brushTexture;
        /// <summary>
        /// Minimum and maximum seconds between stamps; a new random interval is drawn on every
        /// DrawAtPoint call.
        /// </summary>
        public Vector2 paintingIntervalRange;
        public Vector2 brushSizeRange;
        public Vector2 velocity = Vector2.zero;

        public bool clearOverTime;
        [Min(0)] public float clearSpeed;

        public float texturePositionJitter;

        MeshRenderer meshRenderer;
        RenderTexture renderTexture;
        Mesh mesh;
        Material brushMaterial;
        int resolution;
        float lastDrawingTime = 0;
        Texture2D clearTex;
        Coroutine clearRenderTextureCoroutine;

        const int ADDITIVE_PASS = 0;
        const int BLENDING_PASS = 1;
        /// <summary>
        /// Number of growth steps per stamp; the expansion and value curves are sampled at step /
        /// 15.
        /// </summary>
        const int EXPANSION_ITERATIONS = 15;

        private void Awake()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            mesh = GetComponent<MeshFilter>().sharedMesh;
        }

        private void OnEnable()
        {
            renderTexture = CreateRT();
            brushMaterial = new Material(Shader.Find("Hidden/AdditiveBrush"));
            // Accessing .material gives this renderer its own material instance, so other objects
            // sharing the material do not receive this texture.
            meshRenderer.material.SetTexture("_PaintedTexture", renderTexture);
        }

        /// <summary>
        /// Stretches x by the aspect ratio around 0.5 so the rotation happens in a square space,
        /// rotates about (0.5, 0.5), then undoes the stretch.
        /// </summary>
        Vector2 RotateUV(Vector2 uv, float rotation, float aspectRatio)
        {
            float mid = 0.5f;
            uv.x -= 0.5f;
            uv.x *= aspectRatio;
            uv.x += 0.5f;
            Vector2 result = new Vector2(
                     Mathf.Cos(rotation) * (uv.x - mid) + Mathf.Sin(rotation) * (uv.y - mid) + mid,
                     Mathf.Cos(rotation) * (uv.y - mid) - Mathf.Sin(rotation) * (uv.x - mid) + mid);
            result.x -= 0.5f;
            result.x /= aspectRatio;
            result.x += 0.5f;
            return result;
        }

        public void DrawAtPoint(Vector3 position)
        {
            // A new paint call interrupts any fade started by ClearRenderTexture.
            if (clearRenderTextureCoroutine != null)
            {
                StopCoroutine(clearRenderTextureCoroutine);
            }

            if (Time.time > lastDrawingTime + Random.Range(paintingIntervalRange.x, paintingIntervalRange.y))
            {
                Vector3 size = mesh.bounds.extents;
                size.Scale(transform.lossyScale);
                float aspectRatio = size.x / size.z;
                // The bounds are passed in reverse, so the +x and +z edges map to 0 and the -x and
                // -z edges map to 1; the center maps to (0.5, 0.5).
                Vector2 pos = new Vector2(Mathf.InverseLerp(transform.position.x + size.x, transform.position.x - size.x, position.x), Mathf.InverseLerp(transform.position.z + size.z, transform.position.z - size.z, position.z));
                pos = RotateUV(pos, -transform.eulerAngles.y * Mathf.Deg2Rad, aspectRatio);
                // Converts to pixels: at _512, (0.25, 0.5) becomes (128, 256).
                pos *= resolution;

                if (textureExpansionDuration > 0)
                {
                    StartCoroutine(PaintCoroutine(renderTexture, pos.x, pos.y));
                }
                else
                {
                    // Step 15 evaluates the expansion curve at 1, so the stamp appears at its
                    // final size with value 1.
                    DrawTexture(renderTexture, pos.x, pos.y, EXPANSION_ITERATIONS, Random.Range(brushSizeRange.x, brushSizeRange.y), 1);
                }

                lastDrawingTime = Time.time;
            }

            // Runs on every call, not only when a stamp is drawn.
            if (clearOverTime) { DrawClearTexture(clearSpeed * Time.deltaTime); }
        }

        IEnumerator PaintCoroutine(RenderTexture rt, float posX, float posY)
        {
            float brushSize = Random.Range(brushSizeRange.x, brushSizeRange.y);
            // The stamp center drifts from the hit point by jitter plus velocity, scaled by i /
            // 15, so the last step lands 14/15 of the way along.
            Vector2 jitter = new Vector2(Random.Range(-texturePositionJitter, texturePositionJitter), Random.Range(-texturePositionJitter, texturePositionJitter));
            jitter += velocity;
            for (int i = 0; i < EXPANSION_ITERATIONS; i++)
            {
                float nId = i / (float)EXPANSION_ITERATIONS;
                DrawTexture(rt, posX + jitter.x * nId, posY + jitter.y * nId, i, brushSize, valueOverTime.Evaluate(nId));
                // Waits one frame's duration multiplied by textureExpansionDuration between steps.
                yield return new WaitForSeconds(Time.deltaTime * textureExpansionDuration);
            }
            yield return null;
        }

        void DrawTexture(RenderTexture rt, float posX, float posY, int paintingCounter, float size, float value) // Draw expanded Brush at specific position
        {
            RenderTexture.active = rt;
            Vector3 bounds = mesh.bounds.size;
            bounds.Scale(transform.lossyScale);
            float pSize = size * Mathf.Lerp(0, 1, textureExpansionCurve.Evaluate(paintingCounter / (float)EXPANSION_ITERATIONS));
            // The world size becomes brush texture pixels and is then shifted by the resolution
            // index, so at _1024 the result is multiplied by 4.
            Vector2Int sizeInPixels = new Vector2Int(Mathf.RoundToInt(pSize / bounds.x * brushTexture.width), Mathf.RoundToInt(pSize / bounds.z * brushTexture.height));
            sizeInPixels.x = sizeInPixels.x << (int)renderTextureResolution;
            sizeInPixels.y = sizeInPixels.y << (int)renderTextureResolution;

            brushMaterial.SetFloat("_Value", value);
            GL.PushMatrix();
            GL.LoadPixelMatrix(0, resolution, resolution, 0);
            // The y position is measured from the opposite edge as rt.height - posY, and the rect
            // is centered on the stamp point.
            Graphics.DrawTexture(new Rect(posX - sizeInPixels.x * 0.5f, rt.height - posY - sizeInPixels.y * 0.5f, sizeInPixels.x, sizeInPixels.y), brushTexture, brushMaterial, 0);
            GL.PopMatrix();
        }

        RenderTexture CreateRT()
        {
            resolution = 256 << (int)renderTextureResolution;
            var rt = new RenderTexture(resolution, resolution, 0, RenderTextureFormat.R16);
            // clearTex is kept so DrawClearTexture can reuse it as a 1x1 tinted source.
            clearTex = new Texture2D(1, 1);
            clearTex.SetPixel(0, 0, new Color(0, 0, 0));
            clearTex.Apply();
            Graphics.Blit(clearTex, rt);
            return rt;
        }

        public void ClearRenderTexture()
        {
            // Also stops any paint coroutines that are still growing a stamp.
            StopAllCoroutines();
            clearRenderTextureCoroutine = StartCoroutine(ClearRenderTextureCoroutine());
        }

        IEnumerator ClearRenderTextureCoroutine()
        {
            var elapsed = 0f;
            if (!clearOverTime) { yield break; }
            // elapsed grows by deltaTime * clearSpeed rather than by real time, so with clearSpeed
            // 2 the fade lasts about 2.5 seconds; nothing happens unless clearOverTime is set.
            while (elapsed < 5)
            {
                var strength = Time.deltaTime * clearSpeed;
                elapsed += strength;
                DrawClearTexture(strength);
                yield return null;
            }
        }

        void DrawClearTexture(float alpha)
        {
            // The alpha sets the strength of this fade pass over the whole texture.
            clearTex.SetPixel(0, 0, new Color(0, 0, 0, alpha));
            clearTex.Apply();
            RenderTexture.active = renderTexture;

            GL.PushMatrix();
            GL.LoadPixelMatrix(0, resolution, resolution, 0);
            Graphics.DrawTexture(new Rect(0, 0, resolution, resolution), clearTex, brushMaterial, 1);
            GL.PopMatrix();
        }
    }
}
