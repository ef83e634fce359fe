/*
 * Describes one key press or release with a character code, where negative values stand for the
 * arrow keys, and a bit set of modifier keys that the boolean properties test.
 */
using System;

namespace Velleza
{
	public class KeyEvent
	{

		public bool IsDown;

		public int Char;

		/// <summary>
		/// Powers of two, so several modifiers combine in Modifiers.
		/// </summary>
		public enum Modifier
		{
			Shift = 1,
			Control = 2,
			Alt = 4,
			Option = 8,
			Command = 16
		}

		public Modifier Modifiers;

		public bool Consumed = false;

		public bool Shift {
			get { return (Modifiers & Modifier.Shift) != 0; }
		}

		public bool Control {
			get { return (Modifiers & Modifier.Control) != 0; }
		}

		public bool Alt {
			get { return (Modifiers & Modifier.Alt) != 0; }
		}

		public bool Option {
			get { return (Modifiers & Modifier.Option) != 0; }
		}

		public bool Command {
			get { return (Modifiers & Modifier.Command) != 0; }
		}

		public bool IsPaste {
			// Needs Command with character code 118; Control alone does not count.
			get { return (Modifiers & Modifier.Command) != 0 && Char == 118; }
		}

		public const int Left = -1;
		public const int Right = -2;
		public const int Up = -3;
		public const int Down = -4;

		public bool UpKey {
			get { return Char == Up; }
		}

		public bool DownKey {
			get { return Char == Down; }
		}

		public bool LeftKey {
			get { return Char == Left; }
		}

		public bool RightKey {
			get { return Char == Right; }
		}


		public override string ToString()
		{
			return string.Format( "Down:{0} Char:{1} Shift:{2} Control:{3}", IsDown, Char, Shift, Control );
		}

	}
}
