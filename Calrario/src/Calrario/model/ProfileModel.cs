/*
 * Parses a player profile from JSON keys that are mostly capitalized, including the nested
 * relation, channel, achievements and nick change status, and derives display values from the
 * counts. The ratios divide by wins plus losses, and each relation flag tests a single
 * RelationType value. NickChangeModel reads nick change eligibility together with an optional
 * product offer read as a ProductModel.
 */
using Velleza;
using System.Collections.Generic;

namespace Calrario.Model
{
	public class ProfileModel : JsonModel
	{
		public bool Success;
		public string ErrorMessage;
		public int ErrorCode;
		public long PlayerId;
		public long FacebookId;
		public string Nick;
		public long AvatarId;
		public long Money;
		public long XP;
		public int LevelId;
		public int Rank;
		public long MaxMoney;
		public long MaxWonBonus;
		public int MinXP;
		public int MaxXP;
		public long MaxWonBet;
		public int PlayedCount;
		public int WinCount;
		public int LostCount;
		public int QuitCount;
		public int LastLogin;
		public int Registered;
		public RelationType RelationTypeId;
		public ChannelType ChannelId;
		public List<AchievementModel> Achs;
		public bool IsBot;
		public NickChangeModel NickStatus;
		public string Country;
		public List<int> MaxHand;
		public bool IsMyProfile;

		/// <summary>
		/// Counts only wins and losses; PlayedCount and QuitCount are not part of it.
		/// </summary>
		public int TotalPlayCount
		{
			get
			{
				return WinCount + LostCount;
			}
		}

		public int WinRatio
		{
			get
			{
				// A profile with no wins or losses gets 0 instead of a division by zero.
				if (TotalPlayCount <= 0) { return 0; }
				// The percentage is truncated, so 2 wins out of 3 games gives 66, not 67.
				return (int)(WinCount * 100f / TotalPlayCount);
			}
		}

		public int LostRatio
		{
			get
			{
				if (TotalPlayCount <= 0) { return 0; }
				return (int)(LostCount * 100f / TotalPlayCount);
			}
		}

		public int QuitRatio
		{
			get
			{
				if (TotalPlayCount <= 0) { return 0; }
				// Quits are measured against wins plus losses, so 3 quits with 2 wins and 2 losses
				// gives 75, and the three ratios can add up to more than 100.
				return (int)(QuitCount * 100f / TotalPlayCount);
			}
		}

		public bool IsRemoveFriend
		{
			get
			{
				// Removal is offered only for a friend whose channel is not Facebook.
				if (RelationTypeId != RelationType.Friend) { return false; }
				if (ChannelId == ChannelType.Facebook) { return false; }

				return true;
			}
		}

		public bool IsAddFriend
		{
			get
			{
				if (RelationTypeId != RelationType.Nothing) { return false; }
				return true;
			}
		}

		public bool IsAcceptFriend
		{
			get
			{
				if (RelationTypeId != RelationType.Pending) { return false; }
				return true;
			}
		}

		public bool IsPending
		{
			get
			{
				if (RelationTypeId != RelationType.Requested) { return false; }
				return true;
			}
		}

		public bool IsBlocked
		{
			get
			{
				if (RelationTypeId != RelationType.Blocked) { return false; }
				return true;
			}
		}

		public bool IsFacebookFriend
		{
			get
			{
				return ChannelId == ChannelType.Facebook;
			}
		}

		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);

			Success = json.ToBool("Success");
			ErrorMessage = json.ToString("msg");
			ErrorCode = json.ToInt("code");
			PlayerId = json.ToLong("PlayerID");
			FacebookId = json.ToLong("FaceID");
			Nick = json.ToString("Nick");
			AvatarId = json.ToLong("Avatar");
			Money = json.ToLong("Money");
			XP = json.ToLong("XP");
			LevelId = json.ToInt("LevelNum");
			Rank = json.ToInt("Rank");
			MaxMoney = json.ToLong("MaxMoney");
			MaxWonBonus = json.ToLong("maxWonBonus");
			MinXP = json.ToInt("MinXP");
			MaxXP = json.ToInt("MaxXP");
			MaxWonBet = json.ToLong("maxWonBet");
			PlayedCount = json.ToInt("PlayedCount");
			WinCount = json.ToInt("WinCount");
			LostCount = json.ToInt("LostCount");
			QuitCount = json.ToInt("QuitCount");
			LastLogin = json.ToInt("LastLogin");
			Registered = json.ToInt("Registered");
			RelationTypeId = Deserialize<RelationType>(json.ToObject("Relation"));
			ChannelId = Deserialize<ChannelType>(json.ToObject("Channel"));
			Achs = Deserialize<List<AchievementModel>>(json.ToObject("Achs"));
			IsBot = json.ToBool("IsBt");
			NickStatus = Deserialize<NickChangeModel>(json.ToObject("NickChangeStatus"));
			Country = json.ToString("Country");
			// MaxHand is read as an int list through the Dynamic view of the same object.
			MaxHand = ((Dynamic)json).ToIntList("MaxHand");
		}

		/// <summary>
		/// Values read from the Relation key; no flag here tests Invitable.
		/// </summary>
		public enum RelationType
		{
			Requested = 0,	
			Friend = 1,
			Blocked = 2,
			Pending = 3,
			Nothing = 4,
			Invitable = 5,
		}
	}

	public class NickChangeModel : JsonModel
	{
		public long ReasonParams;
		public int Remaining;
		public bool Eligible;
		public string Reason;

		public ProductModel Product;

		public override void Deserialize(object json)
		{
			if (json == null) { return; }
			base.Deserialize(json);

			// The Limit key fills ReasonParams and the RemDays key fills Remaining.
			ReasonParams = json.ToLong("Limit");
			Remaining = json.ToInt("RemDays");
			Eligible = json.ToBool("Eligible");
			Reason = json.ToString("Reason");
			// Nested product offered for the nick change.
			Product = Deserialize<ProductModel>(json.ToObject("Product"));
		}
	}
}
