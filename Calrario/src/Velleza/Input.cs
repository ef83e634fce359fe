/*
 * Keeps the latest pointer position, press state, wheel values and key state in static fields, and
 * forwards each pointer or key event to registered listeners. dispatchPointer and DispatchKeyEvent
 * update that state before calling listeners, so a listener reading pointerX or Pressing sees the
 * event it is handling.
 */
using System;
using System.Collections.Generic;

namespace Velleza
{
	public static class Input
	{
        public const int PointerDown = 0;
		public const int PointerMove = 1;
		public const int PointerUp = 2;

		public static float pointerX { get; internal set; }
		public static float pointerY { get; internal set; }

		/// <summary>
		/// Which button started the current press; it is cleared on release.
		/// </summary>
		private static bool IsRight;

		public static bool Pressing { get; internal set; }

		public static bool IsLeftPressing {
			get { return Pressing; }
		}

        private static List<Action<int, float, float>> pointerListeners = new List<Action<int, float, float>>();

		/// <summary>
		/// A listener that is already registered is not added a second time.
		/// </summary>
		public static void addPointerListener( Action<int, float, float> listener )
		{
			if( !pointerListeners.Contains( listener ) )
			{
				pointerListeners.Add( listener );
			}

		}


		public static bool IsRightPressing {
			get { return Pressing && IsRight; }
		}

		public static float PreviousWheel;
		public static float CurrentWheel;

        public static int LastAction { get; internal set; } = -1;

        /// <summary>
        /// Difference between the two public wheel fields, which this class never writes. Example:
        /// previous 3 and current 5 gives 2.
        /// </summary>
        public static float WheelDelta {
			get { return CurrentWheel - PreviousWheel; }
		}

		public static void dispatchPointer( int action, float x, float y, bool isRight = false )
		{
			pointerX = x;
			pointerY = y;

			LastAction = action;

			// A move changes only the position and leaves the press state as it was.
			switch( action )
			{
				case PointerDown:
					Pressing = true;
					IsRight = isRight;
					break;
				case PointerUp: // release event
					Pressing = IsRight = false;
					break;
			}

			for( int i = 0 ; i < pointerListeners.Count ; i++ )
			{
				pointerListeners[i]( action, x, y );
			}

		}


		private static List<Action<KeyEvent>> keyEventListeners = new List<Action<KeyEvent>>();

		public static void addKeyEventListener( Action<KeyEvent> listener )
		{
			if( !keyEventListeners.Contains( listener ) )
			{
				keyEventListeners.Add( listener );
			}
		}

		public static void removeKeyEventListener( Action<KeyEvent> listener )
		{
			if( keyEventListeners.Contains( listener ) )
			{
				keyEventListeners.Remove( listener );
			}
		}

		/// <summary>
		/// One shared instance is reused for every key event, so a listener must copy anything it
		/// keeps past the call.
		/// </summary>
		private static KeyEvent _KeyEvent = new KeyEvent();

		public static KeyEvent KeyState {
			get {
				return _KeyEvent;
			}
		}

		public static void DispatchKeyEvent( bool isDown, int charCode, KeyEvent.Modifier modifiers )
		{
			_KeyEvent.IsDown = isDown;
			_KeyEvent.Char = charCode;
			_KeyEvent.Modifiers = modifiers;
			_KeyEvent.Consumed = false;
			// Listeners run in registration order on the same object, so one that sets Consumed is
			// seen by the later ones.
			for( int i = 0 ; i < keyEventListeners.Count ; i++ )
			{
				keyEventListeners[i]( KeyState );
			}
		}

		public static string LastTypedCharacters;

    }
}
