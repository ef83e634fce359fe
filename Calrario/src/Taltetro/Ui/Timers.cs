/*
 * Countdown display for a bonus. BonusTimer holds the remaining time in milliseconds and, while
 * counting, splits it into minute and second digits at most every 1000 of update time. Each digit
 * is a TimerClockDigit, which slides the new number in and the old one out on two alternating
 * labels. BonusStatus reports -1 for unknown, 0 while counting and 1 at zero.
 */
using Velleza;

namespace Taltetro.Ui
{
    class TimerClockDigit
    {
        /// <summary>
        /// Starts at -1 so the first SetValue always displays.
        /// </summary>
        private int value = -1;
        public Label label0;
        public Label label1;

        public void SetValue(int value)
        {
            if (value != this.value)
            {
                this.value = value;

                // Writes into label1 while label0 is visible and into label0 otherwise, so the two
                // labels take turns.
                Label label = (label0.Visible ? label1 : label0);
                label.Text = value.ToString();
                label.Visible = true;

                // The new label drops in from 50 above over 600 with a back-out ease; the old
                // label is reset to 0 and slides 50 down over 250 before hiding.
                new Animation()
                    .AnimPosition()
                        .Key2(0, 0, -50)
                        .Key2(600, 0, 0, Ease.backOut)
                    .End()
                    .Play(label);

                Label oldLabel = (label == label1 ? label0 : label1);

                oldLabel.AnimY = 0;
                oldLabel.Visible = false;

                new Animation()
                    .AnimPosition()
                        .Key2(0, 0, 0)
                        .Key2(250, 0, 50)
                    .End()
                    .Hide()
                    .Play(oldLabel);
            }
        }
    }

    public class BonusTimer : UISprite
    {
        public float Rem { get; set; }

        public int MySeat { get; set; }

        public Binding BonusStatus = new Binding();

        private TimerClockDigit _minDigit0;
        private TimerClockDigit _minDigit1;
        private TimerClockDigit _secDigit0;
        private TimerClockDigit _secDigit1;

        private float _nextCheckTime;
        private int _lastBonusStatus;

        private const int STATUS_UNKNOWN = -1;
        private const int STATUS_COUNT = 0;

        public override void Init()
        {
            base.Init();
            // Each digit pairs a named label with its "fake" twin, found anywhere under this
            // sprite.
            _minDigit0 = new TimerClockDigit { label0 = GetChildByNameRecursive<Label>("min0"), label1 = GetChildByNameRecursive<Label>("min0fake") };
            _minDigit1 = new TimerClockDigit { label0 = GetChildByNameRecursive<Label>("min1"), label1 = GetChildByNameRecursive<Label>("min1fake") };
            _secDigit0 = new TimerClockDigit { label0 = GetChildByNameRecursive<Label>("sec0"), label1 = GetChildByNameRecursive<Label>("sec0fake") };
            _secDigit1 = new TimerClockDigit { label0 = GetChildByNameRecursive<Label>("sec1"), label1 = GetChildByNameRecursive<Label>("sec1fake") };

            BonusStatus.Value = _lastBonusStatus = STATUS_UNKNOWN;
        }
        
       public void UpdateRemaining(float seconds) {
            // Rem is kept in milliseconds and is not counted down here; only a new call or the
            // setter changes it.
            Rem = seconds * 1000f;
       }

        public override void UpdateBehaviours(float time, bool isParentVisible)
        {
            base.UpdateBehaviours(time, isParentVisible);
            // The clock is throttled by _nextCheckTime, and a seat of -1 stops it.
            if (time < _nextCheckTime || MySeat == -1) {
                return;
            }
            
            var rem = Rem;
            // Negative remaining time gives the unknown status, positive time gives counting, and
            // exactly zero gives 1.
            var status = rem < 0 ? STATUS_UNKNOWN : (rem > 0 ? STATUS_COUNT : 1);
            if (status != _lastBonusStatus) {
                BonusStatus.Value = _lastBonusStatus = status;
            }

            if (status == STATUS_COUNT) {
                // For example, 754000 ms gives 12 minutes, shown as 1 and 2, leaving 34000 ms
                // shown as 3 and 4.
                int min = (int)(rem / 60000);
                _minDigit0.SetValue(min / 10);
                _minDigit1.SetValue(min % 10);

                rem -= min * 60000;
                int sec = (int)(rem / 1000);
                _secDigit0.SetValue(sec / 10);
                _secDigit1.SetValue(sec % 10);
                _nextCheckTime = time + 1000;
            }
            else {
                // Outside counting, the status is rechecked every 100 instead of every 1000.
                _nextCheckTime = time + 100;
            }
        }
    }
}
