using UnityEngine;

/// <summary>
/// A meeple on the board: its owner, type, the region part it stands on and its scene objects.
/// </summary>
public class MeepleData
{
	public CarcPlayer Owner;
	public EMeepleType Type = EMeepleType.Follower;
	public GameObject MeepleObject { get; set; }
	public Transform MeepleSlot;
	public Region Region;
	public int TileX;
	public int TileY;
	public int Feature;
	public bool IsOnBoard;
}
