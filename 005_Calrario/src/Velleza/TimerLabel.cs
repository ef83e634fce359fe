namespace Velleza {
	/// <summary>
	/// A Label kept for layouts that name it; nothing beyond Label is used.
	/// </summary>
	public class TimerLabel : Label {
	}
}
