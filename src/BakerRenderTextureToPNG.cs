using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Application = UnityEngine.Application;

[ExecuteAlways()]
public class BakerRenderTextureToPNG : MonoBehaviour
{
    public RenderTexture rt;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Pressing Space starts the depth capture.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            StartCoroutine(CaptureDepth());
        }
    }

    public void DumpRenderTexture()
    {
        // ReadPixels reads from the active RenderTexture, so rt is made active and the previous
        // target is restored afterwards.
        RenderTexture prev = RenderTexture.active;

        // Sized to rt so the whole texture is copied.
        Texture2D image = new Texture2D(rt.width, rt.height);
        RenderTexture.active = rt;
        image.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        image.Apply();
        // Writes to a fixed absolute path and overwrites any earlier capture.
        System.IO.File.WriteAllBytes("C:/Brivatia/dev_user_PC/BrivatiaDepot/UnityProjects/Somerville/Assets/Art/VFX/Textures/pictureTest.png", image.EncodeToPNG());

        RenderTexture.active = prev;
    }

    void RenderToTexture()
    {
        RenderTexture tempRT = new RenderTexture(rt.width, rt.height, 0);
        RenderTexture.active = rt;

        Texture2D virtualPhoto = new Texture2D(rt.width, rt.height, TextureFormat.ARGB32, false);
        virtualPhoto.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        virtualPhoto.Apply();
        byte[] bytes = virtualPhoto.EncodeToPNG();
        System.IO.File.WriteAllBytes("C:/Brivatia/dev_user_PC/BrivatiaDepot/UnityProjects/Somerville/Assets/Art/VFX/Textures/pictureTest.png", bytes);

        // Active is reset to null, not to the target that was active before.
        RenderTexture.active = null;
        Destroy(tempRT);
    }

    IEnumerator CaptureDepth()
    {
        // Replaces rt with the global depth texture, so later dumps read that texture too.
        rt = Shader.GetGlobalTexture("_CameraDepthTexture") as RenderTexture;
        // ARGB32 colour with a 16-bit depth buffer, so the blitted depth can be read back as
        // ordinary 8-bit channels.
        RenderTexture tmp = RenderTexture.GetTemporary(
            rt.width, rt.height,
            16,
            RenderTextureFormat.ARGB32);

        // create a temporary RW target and blit the result texture there
        Graphics.Blit(rt, tmp);

        // wait for GPU to complete work
        yield return null;

        // ReadPixels reads from the active target, so tmp is made active and the previous target
        // is restored.
        RenderTexture prev = RenderTexture.active;
        RenderTexture.active = tmp;

        Texture2D tex = new Texture2D(rt.width, rt.height,TextureFormat.ARGB32, false);
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();

        RenderTexture.active = prev;
        // Released only after ReadPixels has copied it into tex.
        RenderTexture.ReleaseTemporary(tmp);
        
        // Encoding and writing happen on later frames, which spreads the work out.
        yield return null;

        byte[] data = tex.EncodeToPNG();
        
        yield return null;
        System.IO.File.WriteAllBytes("C:/Brivatia/dev_user_PC/BrivatiaDepot/UnityProjects/Somerville/Assets/Art/VFX/Textures/pictureTest.png", data);
    }
}
