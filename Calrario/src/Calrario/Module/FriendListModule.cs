using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario.Module
{
	/// <summary>
	/// The friends list, sorted as SocialModel.SortedFriends; the controller dispatches every
	/// change to FriendListTag.
	/// </summary>
	public class FriendListModule : ListModule
	{
		public const string FriendListTag = "FriendListModule:FriendList";

		public override void Init()
		{
			SetupListBinding(FriendListTag);
			if (ListBinding != null)
				ListBinding.Value = GlobalModel.socialModel.SortedFriends;
		}

		/// <summary>
		/// Blocks a player of a list row: the blocked list takes the player's data from a profile,
		/// made here from the row.
		/// </summary>
		public static void Block(FriendModel friend)
		{
			SocialNetwork.ConnectingPlayers((int)RELATION_OPCODES.BLOCKFRIEND, (int)friend.PlayerId, new ProfileModel
			{
				PlayerId = friend.PlayerId,
				AvatarId = friend.AvatarId,
				FacebookId = friend.FacebookId,
				Nick = friend.Nick
			});
		}
	}
}
