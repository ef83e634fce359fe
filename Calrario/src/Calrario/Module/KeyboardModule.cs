/*
 * Wraps the shared static Keyboard. Start defers, through InvokeLater, copying this module's
 * settings onto Keyboard, showing it with a completion callback and a per-change callback, and
 * firing OnStart. On completion, a cancel fires OnCancel. Otherwise the typed text is stored and
 * checked against MinLength. Then the shared length limits are reset and OnEnd fires. EditingText
 * follows the in-progress text.
 */
using System;
using Velleza;

namespace Calrario.Module
{
	public class KeyboardModule : Group2D
	{
		public KeyboardType Type;
		public ReturnKeyType ReturnKeyType;
		public string Text;
		public string PlaceHolder;
		public string ButtonText = "OK";
		public bool Fixed = false;
		public int MaxLength = 0;
		public int MinLength = 0;
		public string EditingText { get; internal set; }
		private string _localeButtonText;
		public string LocaleButtonText
        {
            get { return _localeButtonText;}
            // Stores the key and replaces ButtonText with its localized text. LocalePlaceHolder
            // works the same way for PlaceHolder.
            set { ButtonText = Locale.getLocalizedText(_localeButtonText = value); }
        }
		private string _localePlaceHolder;
		public string LocalePlaceHolder
        {
            get { return _localePlaceHolder;}
            set { PlaceHolder = Locale.getLocalizedText(_localePlaceHolder = value); }
        }

		public Action<Sprite2D> OnStart;
		public Action<Sprite2D> OnCancel;
		public Action<Sprite2D> OnSuccess;
		public Action<Sprite2D> OnEnd;
		public Action<Sprite2D> OnInvalidLength;
		public Action<Sprite2D> OnChange;

		public void Start(string text)
		{
			Stage2D.I.InvokeLater(() =>
			{
    			Keyboard.Type = Type;
    			// Text holds the starting text until a completed, uncancelled edit replaces it.
    			Keyboard.Text = Text = text;
    			Keyboard.ButtonText = ButtonText;
    			Keyboard.PlaceHolder = PlaceHolder;
    			Keyboard.ReturnKeyType = ReturnKeyType;
    			Keyboard.Fixed = Fixed;
    			Keyboard.MaxLength = MaxLength;
                Keyboard.MinLength = MinLength;
                Keyboard.Show(() =>
                {
                    if (Keyboard.Canceled)
                    {
                        OnCancel?.Invoke(this);
                    }
                    else
                    {
                        Text = Keyboard.Text;
                        // With MinLength 0 any text succeeds, including empty. With MinLength 4,
                        // "abc" fires OnInvalidLength.
                        if (Text.Length < MinLength)
                        {
                            OnInvalidLength?.Invoke(this);
                        }
                        else
                        {
							OnSuccess?.Invoke(this);
                        }
                    }
					// The limits on the shared Keyboard are cleared after every use, whatever the
					// outcome, before OnEnd.
					Keyboard.MaxLength = Keyboard.MinLength = 0;
					OnEnd?.Invoke(this);
                }, (txt) => {
					EditingText = txt;
					OnChange?.Invoke(this);
				});

				// EditingText starts as the initial text, and OnStart fires once Show has been
				// called.
				EditingText = Text;
				OnStart?.Invoke(this);
			});

		}

	}
}
