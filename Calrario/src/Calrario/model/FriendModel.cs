/*
 * Holds a friend or player row and its relation flags. Deserialize copies only the keys present in
 * the incoming dictionary, so partial updates keep earlier values, and Serialize writes the same
 * keys back. The online location string Loc, split on '/', drives LobbyId, TableId and TableBet in
 * turn. LobbyName and Location build display text from the lobby info looked up by that LobbyId.
 */
using System;
using System.Collections;
using Velleza;
using Calrario.Net;

using System.Collections.Generic;

namespace Calrario.Model
{
	public class FriendModel : JsonModel
	{
		public long PlayerId;
		public long FacebookId;
		public string? Nick;
		public long AvatarId;
		public long Money;
		public int LevelId;
		public ProfileModel.RelationType RelationTypeId;
		public string? Country;
		public int ChannelId;
		public int UnreadCount;
		public long LastLogin;
		public string? LastLoginDate { get; set; }
		public string? LastPlayed { get; set; }
		public int WinCount { get; set; }
		public int LostCount { get; set; }
		public bool IsGinner;

		public override void Deserialize(Object json)
		{
			if (json == null)
				return;

			base.Deserialize(json);
			// Input that is not a dictionary is ignored after base deserialization.
			IDictionary? dict = json as IDictionary;
			if (dict != null)
			{
				if (dict.Contains("loc")) Loc = dict.ToString("loc");
				if (dict.Contains("online")) Online = dict.ToBool("online");
				if (dict.Contains("lobbyName")) LobbyName = dict.ToString("lobbyName");
				if (dict.Contains("LastPlayed")) LastPlayed = dict.ToString("LastPlayed");
				if (dict.Contains("WinCount")) WinCount = dict.ToInt("WinCount");
				if (dict.Contains("LostCount")) LostCount = dict.ToInt("LostCount");
				if (dict.Contains("id")) PlayerId = dict.ToLong("id");
				if (dict.Contains("fbid")) FacebookId = dict.ToLong("fbid");
				if (dict.Contains("name")) Nick = dict.ToString("name");
				if (dict.Contains("avatar")) AvatarId = dict.ToLong("avatar");
				if (dict.Contains("money")) Money = dict.ToLong("money");
				if (dict.Contains("level")) LevelId = dict.ToInt("level");
                if (dict.Contains("country")) Country = dict.ToString("country");
                if (dict.Contains("rel")) RelationTypeId = (ProfileModel.RelationType)dict.ToInt("rel");
				if (dict.Contains("channel")) ChannelId = dict.ToInt("channel");
				// Adds to the current count rather than replacing it, so deserializing again into
				// the same instance accumulates unread counts.
				if (dict.Contains("unreadcount")) UnreadCount += dict.ToInt("unreadcount");
				if (dict.Contains("login")) LastLogin = (long)dict.ToInt("login");
				if (dict.Contains("isGinner")) IsGinner = dict.ToBool("isGinner");
			}
		}

		public override Object Serialize()
		{
		   // Keys match those read by Deserialize; LobbyName and the other computed getters are
		   // evaluated at the moment of serialization.
		   return new Dynamic
			{
				{ "loc", Loc },
				{ "online",Online  },
				{ "lobbyName", LobbyName },
                { "LastPlayed", LastPlayed },
                { "WinCount", WinCount },
                { "LostCount", LostCount },
                { "id", PlayerId },
				{ "fbid", FacebookId },
				{ "name", Nick },
				{ "avatar", AvatarId },
				{ "money", Money },
				{ "level", LevelId },
				{ "rel", (int)RelationTypeId },
				{ "channel", ChannelId },
				{ "unreadcount", UnreadCount },
                { "login", LastLogin },
				{ "country", Country },
                { "isGinner", IsGinner }
            };
		}

        #region flags

        public bool IsFriend
		{
			get
			{
				return RelationTypeId == ProfileModel.RelationType.Friend;
			}
		}

		public bool IsBlocked
		{
			get
			{
				return RelationTypeId == ProfileModel.RelationType.Blocked;
			}
		}

		public bool IsFacebookFriend
		{
			get
			{
				return ChannelId == (int)ChannelType.Facebook;
			}
		}

		/// <summary>
		/// True only for a friend relation that did not come from the Facebook channel.
		/// </summary>
		public bool IsRemoveFriend
		{
			get
			{
				if (RelationTypeId != ProfileModel.RelationType.Friend)
				{
					return false;
				}
				if (ChannelId != (int)ChannelType.Facebook)
				{
					return true;
				}
				return false;
			}
		}

		public bool IsAddFriend
		{
			get
			{
				return RelationTypeId == ProfileModel.RelationType.Nothing;
			}
		}

		public bool IsAcceptFriend
		{
			get
			{
				return RelationTypeId == ProfileModel.RelationType.Pending;
			}
		}

		public bool IsPending
		{
			get
			{
				return RelationTypeId == ProfileModel.RelationType.Requested;
			}
		}

		public bool IsInvitable
		{
			get
			{
				return RelationTypeId == ProfileModel.RelationType.Invitable;
			}
		}
        #endregion

        public bool? Online { get; set; }
		public string? Loc { get; set; }
		/// <summary>
		/// Passes LobbyId, which is null whenever the friend is offline or has no Loc.
		/// </summary>
		public bool HasEnoughPoorness
		{
			get
			{
				return GlobalModel.HasEnoughPoorness(LobbyId);
			}
		}
		private string? _lobbyName;
		/// <summary>
		/// While the friend is in a lobby, the name is rebuilt from lobby info on each read: the
		/// Turkish locale uses "name", and any other locale uses the "params" key "name_" plus the
		/// locale code. Otherwise the getter returns the last stored value, from the setter or
		/// Deserialize.
		/// </summary>
		public string LobbyName
		{
			get
			{
				if (LobbyId != null)
				{
					string s = "";
					var lobby = GlobalModel.getLobbyInfo(LobbyId);
					if (Locale.Current == "tr")
					{
						s += lobby.ToString("name");
					}
					else
					{
						s += lobby.ToDynamic("params").ToString("name_" + Locale.Current);
					}
					_lobbyName = s;
				}
				return _lobbyName!;
			}
			set
			{
				_lobbyName = value;
			}
		}

		private string? _lobbyId;
		/// <summary>
		/// Recomputed on each read: when Loc is set and Online is true, it returns the part before
		/// the first '/', otherwise null, so the next read overwrites whatever the setter stored.
		/// Example: Loc "a/b/c" gives LobbyId "a", TableId "b" and TableBet "c".
		/// </summary>
		public string? LobbyId
		{
			get
			{
				if (Loc != null && Online == true)
				{
					string[] splitted = Loc.Split('/');
					_lobbyId = splitted[0];
					return _lobbyId;
				}
				_lobbyId = null;
                return _lobbyId;
            }
			set
			{
				_lobbyId = value;
			}
		}
		private string? _tableId;
		/// <summary>
		/// Second segment of Loc, or null when there is no lobby or Loc has only one segment.
		/// </summary>
		public string? TableId
		{
			get
			{
				if (LobbyId != null)
				{
					string[] splitted = Loc!.Split('/');
					if (splitted.Length > 1)
					{
						_tableId = splitted[1];
					}
					else
					{
						_tableId = null;
					}
				}
				else
				{
					_tableId = null;
				}
				return _tableId;
			}
			set
			{
				_tableId = value;
			}
		}
		private string? _tableBet;
		/// <summary>
		/// Third segment of Loc, taken only when a table id exists.
		/// </summary>
		public string? TableBet
		{
			get
			{
				if (TableId != null)
				{
					string[] splitted = Loc!.Split('/');
					if (splitted.Length > 2)
					{
						_tableBet = splitted[2];
					}
					else
					{
						_tableBet = null;
					}
				}
				else
				{
					_tableBet = null;
				}
				return _tableBet;
			}
			set
			{
				_tableBet = value;
			}
		}

		private string? _location;

		/// <summary>
		/// The lobby name as in LobbyName, followed by the localized "friendRowAtTable" text when a
		/// table id exists, or empty when the friend is not in a lobby. The next read replaces
		/// whatever the setter stored.
		/// </summary>
		public string Location
		{
			get
			{
                if (LobbyId != null)
                {
					string s = "";
					var lobby = GlobalModel.getLobbyInfo(LobbyId);
					if (Locale.Current == "tr")
					{
						s += lobby.ToString("name");
					}
					else
					{
						s += lobby.ToDynamic("params").ToString("name_" + Locale.Current);
					}
					if (TableId != null)
					{
						s += Locale.get("friendRowAtTable");
					}
					_location = s;
				}
				else
				{
					_location = "";
				}

				return _location;
			}
			set
			{
				_location = value;
			}
		}
	}
}
