// Stands in for the Unity UI package (UnityEngine.UI.Image, RawImage): the sprite or texture shown is kept and
// read back; nothing is drawn.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}
