/*
 * Deserializes build metadata; opt-in serialization maps only the JsonProperty fields, by their
 * snake_case keys.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

[JsonObject("BuildInfoData", MemberSerialization = MemberSerialization.OptIn)]
public class BuildInfoData
{
	[JsonProperty("build_number")]
	[DefaultValue(0)]
	public int m_BuildNumber;

	/// <summary>
	/// DefaultValue does not assign the field, so an instance made with new holds null here.
	/// </summary>
	[JsonProperty("next_milestone")]
	[DefaultValue("INTERNAL")]
	public string m_NextMilestone;

	[JsonProperty("revision")]
	[DefaultValue(0)]
	public int m_Revision;

	[JsonProperty("timestamp")]
	public DateTime m_Timestamp;

	[JsonProperty("version")]
	[DefaultValue("INTERNAL")]
	public string m_Version;
}
