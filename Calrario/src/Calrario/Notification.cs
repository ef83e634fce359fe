/*
 * Builds display parameters for in-game notifications and stores the latest set in the shared
 * static NotificationParams field, which overriding classes can read. One instance is registered
 * through Setup and reached through Singleton. Each Show method overwrites NotificationParams, and
 * a negative Type code marks the kind: -100 for an invite, -6 for an achievement, and -1 to -5 for
 * the friend cases. The base ShowCustom overloads do nothing.
 */
using Calrario;
using Calrario.Model;
using Velleza;
using System;
using System.Collections.Generic;
using Calrario.Module;

namespace Calrario
{
    public class Notification
    {
        public static Notification Singleton { get; private set; }
        /// <summary>
        /// Static, so every instance shares it; each Show call replaces whatever the previous call
        /// stored.
        /// </summary>
        protected static Dynamic NotificationParams;

        public static void Setup(Notification singleton)
        {
            Singleton = singleton;
        }

        public virtual void ShowInformation(Dynamic props)
        {
            // Only the exact language "en" selects the _en keys; every other language falls back
            // to the _tr keys.
            NotificationParams = new Dynamic
            {
                ["Description"] = props.ToString(UserPreferences.Language == "en" ? "desc_en" : "desc_tr"),
                ["Title"] = props.ToString(UserPreferences.Language == "en" ? "title_en" : "title_tr"),
                ["Closeable"] = props.ToInt("cls")
            };
        }

        public virtual void ShowCustom(int logCode)
        {

        }

        public virtual void ShowCustom(Dynamic props, int logCode)
        {

        }

        public virtual void ShowError(Dynamic props)
        {
            NotificationParams = props;
        }

        public virtual void ShowAchivements(Dynamic props)
        {
            // The loop does not stop at a match, so the last achievement with that id wins; if no
            // id matches, NotificationParams keeps its previous value.
            for (var i = 0; i < ProfileModule.Achs.Count; i++)
            {
                if (props["id"].ToInt() == ProfileModule.Achs[i].id)
                {
                    NotificationParams = new Dynamic
                    {
                        ["Nick"] = ProfileModule.Achs[i].name,
                        ["Type"] = -6,
                        ["Money"] = props["gift"],
                    };
                }
            }
        }

        public virtual void ShowInvite(object invite)
        {
            // The invite is an untyped object, so each field is read by key through
            // TypeExtensions.
            NotificationParams = new Dynamic
            {
                ["Nick"] = TypeExtensions.ToString(invite, "name"),
                ["AvatarId"] = TypeExtensions.ToLong(invite, "avatar"),
                ["Bet"] = TypeExtensions.ToLong(invite, "bet"),
                ["Type"] = -100,
                ["Loc"] = TypeExtensions.ToString(invite, "loc"),
            };
        }

        public virtual void ShowFriend(Dynamic props, object friend)
        {
            FriendModel model = friend as FriendModel;
            // A null friend, or one that is not a FriendModel, clears the parameters.
            if (model == null)
            {
                NotificationParams = null;
                return;
            }

            try
            {
                var result = new Dynamic
                {
                    ["Nick"] = model.Nick,
                    ["AvatarId"] = model.AvatarId,
                    ["PlayerId"] = model.PlayerId
                };
                var loc = props["loc"];
                // An online friend whose location contains "/" is in a room, and gets type -4 with
                // that location.
                if (loc != null && loc.ToString().Contains("/") && (bool)props["online"])
                {
                    result["Type"] = "-4";
                    result["Loc"] = props.ToString("loc"); // Oda konumu
                }
                else if (props["rel"] != null && (int)props["rel"] <= 1)
                {
                    // Only rel 0 maps to -1 and rel 1 to -2; a negative rel enters this branch but
                    // sets no Type.
                    if ((int)props["rel"] == 0)
                    {
                        result["Type"] = -1;
                    }
                    else if ((int)props["rel"] == 1)
                    {
                        result["Type"] = -2;
                    }
                }
                else if (props["rel"] == null && props["online"] != null && props["loc"] == null)
                {
                    if (props["unreadcount"] != null)
                    {
                        result["Type"] = -5;
                    }
                    else
                    {
                        result["Type"] = (bool)props["online"] ? -2 : -3;
                    }
                }
                else
                {
                    // Any other combination, such as rel 2, produces no notification.
                    result = null;
                }
                
                NotificationParams = result;
            }
            catch (Exception ex)
            {
                NotificationParams = null;
                // The casts above throw if a value has another type; the failure is logged with
                // both objects serialized, and the parameters stay cleared.
                Analytics.Singleton.LogError(ex, new Dictionary<string, string>
                {
                    ["Props"] = Json.stringify(props) ?? "",
                    ["Player"] = Json.stringify(model) ?? ""
                });
            }
        }
    }
}
