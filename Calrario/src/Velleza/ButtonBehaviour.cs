using System;
using System.Collections.Generic;

namespace Velleza {
	/// <summary>
	/// Makes its sprite a button: a press that starts on the sprite and is released over it plays
	/// the click sound and calls OnClick. A button marked Back is also clicked by the device's back
	/// key while it is shown.
	/// </summary>
	public class ButtonBehaviour : Behaviour {
		public static string DefaultSoundClick;

		static readonly List<ButtonBehaviour> _backButtons = new List<ButtonBehaviour>();

		public Action<Sprite2D> OnClick;
		public bool Back;

		public override void Init() {
			Parent.OnPointerUp += PointerUp;
			if (Back) _backButtons.Add(this);
		}

		public override void Dispose() {
			Parent.OnPointerUp -= PointerUp;
			_backButtons.Remove(this);
		}

		/// <summary>
		/// The release reaches the sprite only when the press started on it; it counts when the
		/// sprite, or one of its children, is also the one under the pointer now.
		/// </summary>
		void PointerUp(Sprite2D pressed) {
			for (var s = Stage2D.I.HitTest(Input.pointerX, Input.pointerY); s != null; s = s.Parent) {
				if (s == Parent) {
					Click();
					return;
				}
			}
		}

		public void Click() {
			if (DefaultSoundClick != null) _ = AudioManager.PlayEffect(DefaultSoundClick);
			OnClick?.Invoke(Parent);
		}

		/// <summary>
		/// Clicks the last added Back button that is shown on the stage; false when there is none,
		/// so the device does its own back action.
		/// </summary>
		public static bool HandleBackPressed() {
			for (int i = _backButtons.Count - 1; i >= 0; i--) {
				var button = _backButtons[i];
				var s = button.Parent;
				while (s != null && s != Stage2D.I && s.Visible) s = s.Parent;
				if (s == Stage2D.I) {
					button.Click();
					return true;
				}
			}
			return false;
		}
	}
}
