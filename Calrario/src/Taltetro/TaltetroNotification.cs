/*
 * Game-specific notification handling built on Calrario.Notification. Each Show method fills the
 * shared NotificationParams and passes it to OpenNotification, which plays the scene's close
 * animation and, after a delay of 50, adds a fresh notification layout to the current scene. Some
 * notifications are filtered first: errors by type code, friend and invite notifications by the
 * lobby scene being current, and invites also by the GameInvite preference. ShowInformation
 * instead puts its own layout on the stage.
 */
using Velleza;
using Velleza.Scene;
using System.Linq;
using Calrario;
using Calrario.Model;
using Calrario.Module;

namespace Taltetro
{
    public class TaltetroNotification : Calrario.Notification
    {
        public static void OpenCustom(int logCode)
        {
            Notification.Singleton.ShowCustom(logCode);
        }

        public override void ShowCustom(Dynamic props, int logCode)
        {
            NotificationParams = new Dynamic {
                ["Type"] = logCode
            };

            if (props != null) {
                // Nick is taken from the props' Gift field, and the whole props object travels
                // along as Params.
                NotificationParams.Add("Nick", props.ToString("Gift"));
                NotificationParams.Add("Params", props);
            }
            OpenNotification(NotificationParams);
        }

        public override void ShowCustom(int logCode)
        {
            NotificationParams = new Dynamic {
                ["Type"] = logCode
            };
            OpenNotification(NotificationParams);
        }

        public override void ShowError(Dynamic props)
        {
            // Only these Type codes reach the screen; any other error is dropped without showing
            // anything.
            var restrictedList = new[] { 1, 3, 9, 100, 101, 102 };
            if (!restrictedList.Contains(props.ToInt("Type")))
                return;

            base.ShowError(props);
            OpenNotification(NotificationParams);
        }

        public override void ShowFriend(Dynamic props, object friend) {
            if (!(Scene2D.currentScene is LobbyScene))
                return;

            base.ShowFriend(props, friend);
            var param = NotificationParams;

            if (NotificationParams != null) {
                // FacebookId is set only when NotificationParams is not null; if it is null,
                // OpenNotification returns without showing anything.
                NotificationParams["FacebookId"] = (friend as FriendModel).FacebookId;
            }

            OpenNotification(param);
        }

        public override void ShowInvite(object invite) {

            if (!(Scene2D.currentScene is LobbyScene) || !UserPreferences.GameInvite)
                return;

            base.ShowInvite(invite);

            // The lobby lookup uses the part of loc before the first '/', e.g. "7/2" looks up "7".
            var lobbyinfo = GlobalModel.getLobbyInfo(invite.ToString("loc").Split('/')[0]);
            // A non-"tr" locale reads name_<locale> from the lobby's params; "tr" reads the
            // lobby's plain name.
            NotificationParams["LobbyName"] = Locale.Current != "tr" ? lobbyinfo.ToDynamic("params").ToString("name_" + Locale.Current) : (lobbyinfo != null ? lobbyinfo.ToString("name") : null);
            NotificationParams["Flags"] = invite.ToInt("fl");
            NotificationParams["Bonus"] = invite.ToInt("bonus");
            NotificationParams["FacebookId"] = invite.ToLong("faceId");

            OpenNotification(NotificationParams);
        }
        
        public override void ShowInformation(Dynamic props) {
            base.ShowInformation(props);
            // The parameters are held in a local before the delay, so the delayed callback shows
            // these values even if NotificationParams is replaced meanwhile.
            var param = NotificationParams;

            Stage2D.I.Animation = "Information:Close";
            Timer.delay(()=> {
                var sprite = XmlLoader.loadFromAsset<NotificationModule>("layout/information.xml");  
                sprite.SetInfo(param);
                Stage2D.I.AddChild(sprite);
            }, 50);
        }

        private void OpenNotification(Dynamic param)
        {
            if (param == null)
                return;
            
            Scene2D.currentScene.Animation = "Notification:Close";
            Timer.delay(()=> {
                NotificationModule sprite = XmlLoader.loadFromAsset<NotificationModule>("layout/notification.xml");
                sprite.SetInfo(param);
                Scene2D.currentScene.AddChild(sprite);
            }, 50);
        }
    }
}
