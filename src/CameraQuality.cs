using UnityEngine;
using System.Collections.Generic;

public class CameraQuality : MonoBehaviour
{
	public List<MonoBehaviour>		m_DeactivateOnLow;
	public List<MonoBehaviour>		m_DeactivateOnMedium;

	/// <summary>
	/// Starting at -1 makes the first DetectQuality call always apply a list.
	/// </summary>
	private int						m_CurrentQuality = -1;

	/// <summary>
	/// Usefull when we want some effects to be unavailable on mobile (keep same aspect on Windows/OSX)
	///		Best use will be in the editor monobehaviour,
	///		so it will be recorded in assetBundle and not on runtime calling 
	///						GetComponent<XXX>().enable = false
	/// </summary>
	private void	Start()
	{
		DetectQuality();
	}

	/// <summary>
	/// This polls every frame but only touches components when the quality level changes.
	/// </summary>
	private void	Update()
	{
		DetectQuality();
	}

	private void	DetectQuality()
	{
		int quality = QualitySettings.GetQualityLevel();
		if (m_CurrentQuality != quality)
		{
			m_CurrentQuality = quality;
			List<MonoBehaviour>	componentsToDeactivate = null;
			// Mobile always uses the low list, whatever the quality level. Desktop at level 2 or
			// above disables nothing.
			if (quality == 0 /* QUALITY LOW */ || Application.isMobilePlatform)
			{
				componentsToDeactivate = m_DeactivateOnLow;
			}
			else if (quality == 1 /* QUALITY MEDIUM */)
			{
				componentsToDeactivate = m_DeactivateOnMedium;
			}

			// The low list is enabled before the chosen list is disabled. An entry in both lists
			// therefore ends up disabled.
			EnableComponents(m_DeactivateOnLow);//always L to M, M to H
			DisableComponents(componentsToDeactivate);
		}
	}

	private void	EnableComponents(List<MonoBehaviour> aList)
	{
		if (aList == null)
		{
			return;
		}

		for (int i = 0; i < aList.Count; ++i)
		{
			aList[i].enabled = true;
		}
	}

	private void	DisableComponents(List<MonoBehaviour> aList)
	{
		if (aList == null)
		{
			return;
		}

		for (int i = 0; i < aList.Count; ++i)
		{
			aList[i].enabled = false;
		}
	}
}
