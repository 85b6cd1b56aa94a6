// Stand-in for TextMesh Pro (TMPro) and RTL TextMesh Pro (RTLTMPro): UI text components that keep their
// text, colour and alignment, and an input field that keeps its text and raises its change event; nothing is drawn.
using System;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Top, Bottom }

    public class TMP_Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public TextAlignmentOptions alignment { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        /// <summary>Setting a different text raises onValueChanged, as typing does.</summary>
        public string text
        {
            get => value;
            set { value ??= ""; if (this.value == value) return; this.value = value; onValueChanged.Invoke(value); }
        }
    }
}

namespace RTLTMPro
{
    /// <summary>Right-to-left text; here the text is kept as given.</summary>
    public class RTLTextMeshPro : TMPro.TextMeshProUGUI { }
}
