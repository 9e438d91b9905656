// Stand-in for the Unity engine's UI, UnityEvents and pointer-event interfaces: components keep their state; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal UnityEventBase Clone()
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.CopyCalls();
			return copy;
		}

		internal abstract void CopyCalls();
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> m_Calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => m_Calls.Add(call);
		public void RemoveListener(UnityAction call) => m_Calls.Remove(call);
		public void RemoveAllListeners() => m_Calls.Clear();
		public void Invoke() { foreach (var c in m_Calls.ToArray()) c(); }
		internal override void CopyCalls() => m_Calls = new List<UnityAction>(m_Calls);
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => m_Calls.Add(call);
		public void RemoveListener(UnityAction<T0> call) => m_Calls.Remove(call);
		public void RemoveAllListeners() => m_Calls.Clear();
		public void Invoke(T0 arg0) { foreach (var c in m_Calls.ToArray()) c(arg0); }
		internal override void CopyCalls() => m_Calls = new List<UnityAction<T0>>(m_Calls);
	}
}

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

	public class PointerEventData
	{
		public Vector2 position { get; set; }
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		Color m_Color = Color.white;
		public virtual Color color { get => m_Color; set => m_Color = value; }
		public RectTransform rectTransform => transform as RectTransform;
		public Canvas canvas => GetComponentInParent<Canvas>();
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public interface ILayoutElement
	{
		float minWidth { get; }
		float preferredWidth { get; }
		float flexibleWidth { get; }
		float minHeight { get; }
		float preferredHeight { get; }
		float flexibleHeight { get; }
		int layoutPriority { get; }
		void CalculateLayoutInputHorizontal();
		void CalculateLayoutInputVertical();
	}

	/// <summary>Its preferred size is estimated from the text: half the font size per character, one font size per line.</summary>
	public class Text : MaskableGraphic, ILayoutElement
	{
		string m_Text = "";
		public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
		public int fontSize { get; set; } = 14;
		public virtual float minWidth => 0f;
		public virtual float preferredWidth => m_Text.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
		public virtual float flexibleWidth => -1f;
		public virtual float minHeight => 0f;
		public virtual float preferredHeight => m_Text.Length == 0 ? 0f : m_Text.Split('\n').Length * fontSize;
		public virtual float flexibleHeight => -1f;
		public virtual int layoutPriority => 0;
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : MonoBehaviour
	{
		bool m_Interactable = true;
		public bool interactable { get => m_Interactable; set => m_Interactable = value; }
		public Graphic targetGraphic { get; set; }
		public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
		/// <summary>
		/// Only the interactable flag is read here; Unity's Selectable also returns false when a
		/// parent CanvasGroup turns interaction off.
		/// </summary>
		public virtual bool IsInteractable() => m_Interactable;
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

		/// <summary>A click through the pointer: ignored while the button is inactive or not interactable.</summary>
		public virtual void OnPointerClick(PointerEventData eventData) { if (isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke(); }
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		float m_Value;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public virtual float value
		{
			get => m_Value;
			set
			{
				// Clamps to 0..1 only; Unity's Slider clamps to its minValue and maxValue, which
				// default to 0 and 1, and can round to whole numbers.
				float v = Mathf.Clamp01(value);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	/// <summary>A normalized position moves the content over the part of it that the viewport hides.</summary>
	public class ScrollRect : MonoBehaviour
	{
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		Vector2 m_Normalized = new Vector2(0f, 1f);
		public RectTransform content { get; set; }
		public RectTransform viewport { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public float verticalNormalizedPosition { get => Get(1); set { Set(1, value); } }

		public Vector2 normalizedPosition
		{
			get => new Vector2(Get(0), Get(1));
			set { Set(0, value.x); Set(1, value.y); }
		}

		RectTransform ViewRect => viewport != null ? viewport : transform as RectTransform;
		float Hidden(int axis) => content != null && ViewRect != null ? content.rect.size[axis] - ViewRect.rect.size[axis] : 0f;

		float Get(int axis)
		{
			float h = Hidden(axis);
			if (h <= 0f) return m_Normalized[axis];
			float p = content.anchoredPosition[axis];
			return axis == 0 ? -p / h : 1f - p / h;
		}

		void Set(int axis, float v)
		{
			m_Normalized[axis] = v = Mathf.Clamp01(v);
			float h = Hidden(axis);
			if (h > 0f)
			{
				var p = content.anchoredPosition;
				p[axis] = axis == 0 ? -v * h : (1f - v) * h;
				content.anchoredPosition = p;
			}
			// Raised at once on every set, even when nothing moved; Unity's ScrollRect raises
			// onValueChanged later, in LateUpdate, and only when the position changed.
			onValueChanged.Invoke(normalizedPosition);
		}
	}
}
