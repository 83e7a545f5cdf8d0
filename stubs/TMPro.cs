// Stand-in for TextMeshPro (TMPro): a UI text that holds its string and draws nothing.
namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Component
    {
        public string text;
    }
}
