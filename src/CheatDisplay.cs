/*
 * The first ShowContent adds a Text component to this object; every call then rewrites the label
 * with one line per cheat, as "[key] category / name", and activates the object. HideContent
 * empties the label and deactivates the object, and Content reads the label, empty before any
 * show.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Allalor.Igloo.CheatManager {
	/// <summary>
	/// The cheat screen: one label listing each cheat with its key.
	/// </summary>
	public class CheatDisplay : MonoBehaviour {
		private Text m_Label;

		public string Content { get { return m_Label != null ? m_Label.text : string.Empty; } }

		public void ShowContent(List<CheatManager.Cheat> aCheats) {
			if (m_Label == null) {
				m_Label = gameObject.AddComponent<Text>();
			}
			StringBuilder text = new StringBuilder();
			foreach (CheatManager.Cheat cheat in aCheats) {
				text.AppendLine("[" + cheat.Attribute.Key + "] " + cheat.Attribute.Category + " / " + cheat.Attribute.Name);
			}
			m_Label.text = text.ToString();
			gameObject.SetActive(true);
		}

		public void HideContent() {
			if (m_Label != null) {
				m_Label.text = string.Empty;
			}
			gameObject.SetActive(false);
		}
	}
}
