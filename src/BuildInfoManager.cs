/*
 * Serves build metadata from the assigned config through read-only properties, loading it in Init
 * and again on ForceReloadInfoData; without a config an empty BuildInfoData is used.
 */
using UnityEngine;
using System;

public class BuildInfoManager : MonoSingleton<BuildInfoManager>
{
	[SerializeField] private BuildInfoConfig	m_BuildInfoConfig;

	private BuildInfoData	m_BuildInfoData;

	/// <summary>
	/// These read the cached data directly, so ForceReloadInfoData must have run first.
	/// </summary>
	public int				BuildNumber			{ get { return m_BuildInfoData.m_BuildNumber; } }
	public string			NextMilestone		{ get { return m_BuildInfoData.m_NextMilestone; } }
	public int				Revision			{ get { return m_BuildInfoData.m_Revision; } }
	public DateTime			Timestamp			{ get { return m_BuildInfoData.m_Timestamp; } }
	public string			Version				{ get { return m_BuildInfoData.m_Version; } }

	protected override void	Init()
	{
		ForceReloadInfoData();
	}

	public void				ForceReloadInfoData()
	{
		if (m_BuildInfoConfig == null)
		{
			m_BuildInfoData = new BuildInfoData();
		}
		else
		{
			m_BuildInfoData = m_BuildInfoConfig.GetBuildInfoData();
		}
	}

	public override string	ToString()
	{
		if (m_BuildInfoData == null)
		{
			Debug.LogError("BuildInfoManager::ToString::Null m_BuildInfoData");
			return ("BuildInfoManager::ToString::Null m_BuildInfoData");
		}

		// Example: build 42, milestone M, version 1.2 and revision 7 give "Build #42-M, 1.2-rev7
		// at " followed by the timestamp.
		return ("Build #" + BuildNumber + "-" + NextMilestone + ", " + Version + "-rev" + Revision + " at " + Timestamp);
	}
}
