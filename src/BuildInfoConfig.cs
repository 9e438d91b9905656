/*
 * Deserializes the assigned JSON text asset into BuildInfoData, returning a fresh empty instance
 * when no asset is assigned.
 */
using UnityEngine;

public class BuildInfoConfig : ScriptableObject
{
	[SerializeField] private TextAsset		m_BuildJsonFile;

	public BuildInfoData		GetBuildInfoData()
	{
		if (m_BuildJsonFile == null)
		{
			return new BuildInfoData();
		}
		BuildInfoData data = Newtonsoft.Json.JsonConvert.DeserializeObject<BuildInfoData>(m_BuildJsonFile.text);
		return data;
	}
}
