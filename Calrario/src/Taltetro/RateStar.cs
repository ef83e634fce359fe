/*
 * A five-star rating widget: dragging across it sets how many filled stars show, and that count
 * decides which of the rate-first and rate-button callbacks fire. Init lays out a background and a
 * filled star for each slot. SetStarVisible shows the first count filled stars and calls
 * SetButtonVisible. While the pointer is held, UpdateBehaviours turns its x into a count each
 * frame. Later and MailTo log the count to analytics, and MailTo also opens a prefilled mail.
 */
using Velleza;
using Calrario;

namespace Taltetro
{
    public class RateStar : UISprite
    {
        private readonly Image[] _stars = new Image[5];
        public string SRCStar;
        public string SRCStarBackground;

        public System.Action<Sprite2D> ShowRateButton;
        public System.Action<Sprite2D> HideRateButton;
        public System.Action<Sprite2D> ShowRateFirst;
        public System.Action<Sprite2D> HideRateFirst;
        public System.Action<Sprite2D> OnMessageSent;

        private int _count;
        private bool _update;

        private const int GAP = 55;

        public override void Init()
        {
            OnPointerDown += PointerDownHandler;
            OnPointerUp += PointerUpHandler;
            // Slots are 110 apart starting at GAP, so star i sits at x = i * 110 + 55; the
            // background is added before the filled star so the filled one draws above it.
            for (int i = 0; i < 5; i++)
            {
                _stars[i] = new Image
                {
                    Scale = 0.8f,
                    Src = SRCStar,
                    X = i * 110 + GAP,
                    Y = 50,
                    Interactive = false
                };
                AddChild(new Image
                {
                    Scale = 0.8f,
                    Src = SRCStarBackground,
                    X = i * 110 + GAP,
                    Y = 50,
                    Interactive = false
                });
                AddChild(_stars[i]);
            }
            // Starts with every filled star hidden, which fires ShowRateFirst.
            SetStarVisible(0);
        }

        public void SetStarVisible(int count=0)
        {
            _count = count;
            for (var i = 0; i < 5; i++)
            {
                _stars[i].Visible = i < _count;
            }
            SetButtonVisible();
        }

        private void SetButtonVisible()
        {
            // Zero stars shows the rate-first prompt; 1 to 4 stars hide both the prompt and the
            // rate button; only 5 stars shows the rate button.
            if (_count < 1)
            {
                ShowRateFirst?.Invoke(this);
            }
            else
            {
                HideRateFirst?.Invoke(this);
                if (_count < 5) {
                    HideRateButton?.Invoke(this);
                } else {
                    ShowRateButton?.Invoke(this);
                }
            }
        }

        public void Later()
        {
            Analytics.Singleton.TrackRateStars("Later", _count.ToString());
        }

        /// <summary>
        /// Hands the player's answer to Rate: yes opens the store page, no asks again later (30
        /// days later once a feedback mail was sent).
        /// </summary>
        public void RateUs(bool decision, bool isSentEmail = false)
        {
            Rate.Singleton.RateUs(decision, "com.example.quarelin2", isSentEmail);
        }

        private void BeforeOpenMailTo()
        {
            Analytics.Singleton.TrackRateStars("Feedback", _count.ToString());
        }

        public void MailTo()
        {
            BeforeOpenMailTo();

            // The body carries the player id, the star count, the game name with spaces removed
            // and a fixed platform tag, URL-encoded with CRLF line breaks.
            Device.OpenUrl("mailto:support@game-studio.example" 
                    + "?body=%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0A%0D%0AMy%20Player%20Id:%20"
                    + Calrario.Model.GlobalModel.myId 
                    + "%0D%0AStars:%20" 
                    + _count 
                    + "%0D%0AGame:%20" 
                    + GameInfo.Name.Replace(" ", "") 
                    + "%0D%0APlatform:%20ANDROID"
                    , "android.intent.action.VIEW");
        }

        private void PointerUpHandler(Sprite2D sprite)
        {
            _update = false;
        }

        private void PointerDownHandler(Sprite2D sprite)
        {
            // Tracking starts only when the pressed sprite is this widget, and it stops on pointer
            // up.
            _update = (sprite is RateStar);
        }

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible);
            if (_update)
            {
                // Local x maps to count = (x + 110) / 110, clamped to 0..5, e.g. x 0 to 109 gives
                // 1, x 300 gives 410 / 110 = 3, and any negative x gives 0.
                var count = System.Math.Min(System.Math.Max(0, ((int)GlobalToLocal(Stage2D.I.pointerX, 0).x + 110) / 110), 5);
                // Only a changed count refreshes the stars and callbacks, so a pointer held still
                // fires nothing again.
                if (count != _count) {
                    _count = count;
                    SetStarVisible(_count);
                }
            }
        }
    }
}
