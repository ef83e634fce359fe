namespace Velleza {
	/// <summary>
	/// Per-frame logic attached to a sprite. Update gets the milliseconds since startTime and
	/// returning false ends the behaviour, which is then disposed.
	/// </summary>
	public class Behaviour {
		public Sprite2D Parent { get; internal set; }
		public Behaviour Next { get; internal set; }
		public int startTime;

		public virtual void Init() {
		}

		public virtual bool Update(float time) {
			return true;
		}

		public virtual void Dispose() {
		}

		public bool IsRunning() {
			return Parent != null;
		}
	}
}
