using UnityEngine;
namespace TMPro
{
    public class TMP_Text : MonoBehaviour { }
    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}
