/// <summary>
/// The tutorial's opponent: it plays like the easy AI.
/// </summary>
public class TutorialAgent : AIAgent
{
	public TutorialAgent() : base(EAILevel.Easy)
	{
	}

	public override EPlayerType PlayerType => EPlayerType.Tutorial;
}
