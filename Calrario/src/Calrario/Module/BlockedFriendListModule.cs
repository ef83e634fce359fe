/*
 * Shows the blocked-friend list from the shared social model and keeps the BlockedCount binding in
 * step with it.
 */
using System;
using Calrario.Model;
using Calrario.Net;
using Velleza;

namespace Calrario.Module
{
    public class BlockedFriendListModule : ListModule
	{
        public const string BlockedFriendListTag = "BlockedFriendListModule:BlockedFriendList";
        public Action<Sprite2D> OnLoaded;
        /// <summary>
        /// The initial count is read when the instance is created, so the social model must already
        /// exist by then.
        /// </summary>
        public Binding BlockedCount = new Binding(GlobalModel.socialModel.BlockedFriends.Count);
        public override void Init()
        {
            SetupListBinding(BlockedFriendListTag);
            if (ListBinding != null)
            {
				// OnLoaded fires only when the list binding was set up. Each later change recounts
				// from the model and ignores the passed value.
				ListBinding.Value = GlobalModel.socialModel.BlockedFriends;
				BlockedCount.Value = GlobalModel.socialModel.BlockedFriends.Count;
				OnLoaded?.Invoke(this);

                ListBinding.OnChange = (sender, value, old) =>
				{
					BlockedCount.Value = GlobalModel.socialModel.BlockedFriends.Count;
					return true;
				};
            }
        }
        public void ConnectingPlayers(int OpCode, int targetId)
        {
            SocialNetwork.ConnectingPlayers(OpCode, targetId);
        }
    }
}
