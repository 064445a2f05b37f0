/*
 * Runs a live test of SdfFromTexture in the editor and in play mode. Each frame a Burst job draws
 * a moving, rotating white square into a CPU texture. That texture is blitted into a render
 * texture, which SdfFromTexture processes for steps iterations, and the result is copied into a
 * display texture. OnEnable builds the textures and a world-space canvas with two raw images
 * showing source and result side by side. OnDisable destroys them, including the result texture
 * owned by SdfFromTexture.
 */
using Brivatia;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace Brivatia
{
    [ExecuteAlways]
    public class SdfFromTextureTest : MonoBehaviour
    {
        /// <summary>
        /// Passed to SdfFromTexture.Update on every frame.
        /// </summary>
        public int steps = 8;
        
        public Texture2D sourceTexture;
        public Texture2D resultTexture;
        
        public RenderTexture source;
        public RenderTexture result;

        SdfFromTexture sdfFromTexture;
        GameObject canvasObj;

        DrawBoxJob drawBoxJob;
        
        void OnEnable()
        {
            // All textures are 256x256 at 16 bits per channel, which matches the four-ushort v64
            // pixels the job writes.
            var size = 256;
            sourceTexture = new Texture2D(size, size, TextureFormat.RGBA64, false, linear: true);
            resultTexture = new Texture2D(size, size, TextureFormat.RGBA64, false, linear: true);

            source = new RenderTexture(size, size, 0, RenderTextureFormat.ARGB64);
            sdfFromTexture = new SdfFromTexture(source);
            result = sdfFromTexture.result;

            canvasObj = new GameObject("Canvas");
            // DontSave keeps the generated canvas out of the saved scene; this matters because the
            // component also runs in edit mode.
            canvasObj.hideFlags = HideFlags.DontSave;
            
            canvasObj.AddComponent<Canvas>();
            canvasObj.transform.parent = transform;
            canvasObj.transform.localPosition = Vector3.zero;
            canvasObj.transform.localRotation = Quaternion.identity;
            canvasObj.transform.localScale = Vector3.one;
            canvasObj.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
            // The canvas is 10 by 5 world units, and the horizontal layout controls the two
            // images' sizes within it.
            canvasObj.GetComponent<RectTransform>().sizeDelta = new float2(10, 5);

            var hLayout = canvasObj.AddComponent<HorizontalLayoutGroup>();
            hLayout.childControlHeight = true;
            hLayout.childControlWidth = true;
            
            var sourceTextureObj = new GameObject("Source Texture");
            sourceTextureObj.transform.parent = canvasObj.transform;

            var sourceRawImage = sourceTextureObj.AddComponent<RawImage>();
            sourceRawImage.texture = sourceTexture;

            var resultTextureObj = new GameObject("Result Texture");
            resultTextureObj.transform.parent = canvasObj.transform;

            var resultTextureRawImage = resultTextureObj.AddComponent<RawImage>();
            resultTextureRawImage.texture = resultTexture;
            
        }

        void OnDisable()
        {
            DestroyImmediate(canvasObj);
            DestroyImmediate(sourceTexture);
            DestroyImmediate(resultTexture);
            DestroyImmediate(source);
            DestroyImmediate(result);
        }

        void Update()
        {            
            DrawBox(sourceTexture);
            
            RenderTexture.active = source;
            Graphics.Blit(sourceTexture, source);
            
            // Order matters: the square is drawn, uploaded and blitted before the SDF update reads
            // source.
            sdfFromTexture.Update(steps);

            resultTexture.Apply(updateMipmaps: false);
            // GPU-side copy into resultTexture, which the result raw image displays.
            Graphics.CopyTexture(result, resultTexture);
        }

        void DrawBox(Texture2D texture)
        {
            // TempJob memory is scheduled, completed and disposed within this call.
            var textureData =
                new NativeArray<v64>(texture.width * texture.height, Allocator.TempJob, NativeArrayOptions.ClearMemory);

            drawBoxJob.texture = textureData;
            drawBoxJob.size = new float2(texture.width, texture.height);
            drawBoxJob.time = Time.time;

            // Completed at once so the pixel data is ready before SetPixelData reads it.
            var drawJobHandle = drawBoxJob.Schedule(textureData.Length, 16);
            drawJobHandle.Complete();

            texture.SetPixelData(textureData, 0);
            texture.Apply();
            
            textureData.Dispose();
        }
        
        [BurstCompile]
        struct DrawBoxJob : IJobParallelFor
        {
            [ReadOnly]
            public float2 size;
            [ReadOnly]
            public float time;
            [WriteOnly]
            public NativeArray<v64> texture;

            public void Execute(int index)
            {
                var uv = new float2(index % size.x, index / size.y) / size;
                // Maps the pixel to the -1..1 range, centred on the texture.
                uv = uv * 2 - 1;

                // Shifts the square sideways between -1 and 1, with a period of π seconds.
                uv.x += math.sin(time * 2);
                
                // Rotates uv by time radians around the texture centre.
                uv = math.cos(time) * uv + math.sin(time) * new float2(uv.y, -uv.x);
                // A half-size of 0.5 in -1..1 space gives a square half the texture's width,
                // filled with opaque white; every other pixel is transparent black.
                var color = (math.cmax(math.abs(uv)) < 0.5f)
                    ? new v64(ushort.MaxValue, ushort.MaxValue, ushort.MaxValue, ushort.MaxValue)
                    : new v64(0x0000, 0x0000, 0x0000, 0x0000);
                
                texture[index] = color;
            }
        }
    }
}
