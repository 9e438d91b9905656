using UnityEngine;
using frima.localization.driver;

/// <summary>
/// Base of the components that show a localized text: the label is set when the component is
/// enabled and again each time the language changes while it is enabled.
/// </summary>
public abstract class LocalizationComponentBase : MonoBehaviour
{
	protected abstract string Text { get; }
	protected abstract string SectionName { get; }
	protected abstract void SetText(string text);

	protected LocalizationDriver Driver
	{
		get { return LocalizationDriver.Current; }
	}

	protected virtual void OnEnable()
	{
		Driver.LanguageChanged += OnLanguageChanged;
		SetText(Text);
	}

	protected virtual void OnDisable()
	{
		Driver.LanguageChanged -= OnLanguageChanged;
	}

	void OnLanguageChanged()
	{
		SetText(Text);
	}
}
