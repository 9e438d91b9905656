// Stand-in for the node editor's AI canvas asset: the type only.
namespace NodeEditorFramework
{
	public class AICanvas : UnityEngine.ScriptableObject
	{
	}
}
