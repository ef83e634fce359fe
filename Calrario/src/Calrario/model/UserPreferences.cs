using System.Collections.Generic;
using Velleza;

namespace Calrario.Model
{
    /// <summary>
    /// The player's choices kept in Storage between runs. Static properties, so layouts can bind
    /// them through typeof(UserPreferences); each read loads the stored value.
    /// </summary>
    public static class UserPreferences
    {
        /// <summary>
        /// Null until a language is chosen.
        /// </summary>
        public static string Language
        {
            get { return Storage.Load<string>("Language"); }
            set { Storage.Save("Language", value); }
        }

        /// <summary>
        /// None until a login succeeds.
        /// </summary>
        public static LoginType LastLoginType
        {
            get { return Storage.Load("LastLoginType", LoginType.None); }
            set { Storage.Save("LastLoginType", value); }
        }

        public static string LastDeviceKey
        {
            get { return Storage.Load<string>("LastDeviceKey"); }
            set { Storage.Save("LastDeviceKey", value); }
        }

        /// <summary>
        /// Recent opponents, newest first; an empty list when none is stored. Each read gives a new
        /// list, so changes count only once it is set back.
        /// </summary>
        public static List<FriendModel> LastPlayed
        {
            get { return Storage.Load<List<FriendModel>>("LastPlayed") ?? new List<FriendModel>(); }
            set { Storage.Save("LastPlayed", value); }
        }

        /// <summary>
        /// Whether table chat messages are shown; on until turned off.
        /// </summary>
        public static bool TableChat
        {
            get { return Storage.Load("TableChat", true); }
            set { Storage.Save("TableChat", value); }
        }

        /// <summary>
        /// Whether table invitations pop up in the lobby; on until turned off.
        /// </summary>
        public static bool GameInvite
        {
            get { return Storage.Load("GameInvite", true); }
            set { Storage.Save("GameInvite", value); }
        }

        /// <summary>
        /// TableFlags bits of the last table the player created.
        /// </summary>
        public static int LastTableFlags
        {
            get { return Storage.Load("LastTableFlags", 0); }
            set { Storage.Save("LastTableFlags", value); }
        }

        /// <summary>
        /// Bet slider position of the last table the player created, 0 to 1.
        /// </summary>
        public static float LastTablePercent
        {
            get { return Storage.Load("LastTablePercent", 0f); }
            set { Storage.Save("LastTablePercent", value); }
        }

        /// <summary>
        /// The address last given in the contact form.
        /// </summary>
        public static string UserMail
        {
            get { return Storage.Load<string>("UserMail"); }
            set { Storage.Save("UserMail", value); }
        }
    }
}
