namespace Velleza {
	/// <summary>
	/// A Label kept because LeagueInfoModule imports it (using static Velleza.TimerLabel); it
	/// declares nothing, so the import brings nothing in.
	/// </summary>
	public class TimerLabel : Label {
	}
}
