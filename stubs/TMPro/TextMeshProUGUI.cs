// Stand-in for TextMeshPro: the UI text component keeps its text and settings; nothing is drawn.
using UnityEngine.UI;

namespace TMPro
{
	public class TextMeshProUGUI : MaskableGraphic
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public float fontSize { get; set; } = 36f;
		public void SetText(string text) => this.text = text;
	}
}
