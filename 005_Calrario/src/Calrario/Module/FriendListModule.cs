using Calrario.Model;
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
	}
}
