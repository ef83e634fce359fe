/*
 * Social screen group: Init copies the first script argument, as an integer, into the TabId
 * binding; SocialTabs names four tabs.
 */
using Velleza;

namespace Taltetro
{
    public class Social : Group2D
    {
        public Binding TabId = new Binding();

        public enum SocialTabs
        {
            FRIENDS,
            REFERRAL,
            REDEEM,
            GIFT
        }

        public override void Init()
        {
            TabId.Value = Script.Arg(0).ToInt();
        }
    }
}
