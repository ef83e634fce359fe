/*
 * Edits the player's avatar and nick, keeping the selection in static bindings shared with
 * AvatarShowModule. EditProfile resets the pending Changes, the price and the selection to the
 * current global values. It must run first, as Init does, because ChangeAvatar writes into
 * Changes, which EditProfile creates. SaveProfile and ChangeNick send UPDATE messages to the
 * player target only when the new value differs from the current one.
 */
using Velleza;
using Calrario.Model;
using Calrario.Net;


namespace Calrario.Module
{
	public class EditProfileModule : ListModule
	{
		public static Binding SelectedAvatarId = new Binding(GlobalModel.myAvatarId);
		public static Binding SelectdAvatarLevel = new Binding(GlobalModel.myLevelId);
		/// <summary>
		/// Price of the pending avatar choice; it is 0 when the current avatar is picked again.
		/// </summary>
		public static Binding TotalPrice = new Binding(0);
		public static Binding SelectedNick = new Binding(GlobalModel.myNick);
		public static Dynamic Changes;

		public override void Init()
		{
			SetupListBinding();
			EditProfile();
		}

		/// <summary>
		/// Picking the current avatar again selects it back at no price.
		/// </summary>
		public static void ChangeAvatar(int avatarId, long price)
		{
			if (GlobalModel.myAvatarId != avatarId)
			{
				SelectedAvatarId.Value = avatarId;
				var test = (int)SelectedAvatarId.Value;
				Changes["avatarId"] = SelectedAvatarId.Value = avatarId;
				TotalPrice.Value = price;
			}
			else
			{
				Changes["avatarId"] = SelectedAvatarId.Value = avatarId;
				TotalPrice.Value = 0;
			}
		}

		public void SaveProfile(long avatarId, int chip)
		{
			if (GlobalModel.myAvatarId != avatarId)
			{
				GameNetwork.sendByInstance(
				   GameNetwork.UPDATE,
				   new Dynamic
				   {
					   ["t"] = GameNetwork.TARGET_PLAYER,
					   ["avatar"] = avatarId,
					   ["chip"] = chip,
				   }
			   );
				SelectedAvatarId.Value = avatarId;
			}
		}
		public static void EditProfile()
		{
			TotalPrice.Value = 0;
			Changes = new Dynamic()
			{
				["nick"] = GlobalModel.myNick,
				["avatarId"] = GlobalModel.myAvatarId,
			};
			SelectedAvatarId.Value = GlobalModel.myAvatarId;
			SelectedNick.Value = GlobalModel.myNick;
			// Points AvatarShowModule at this same binding, so a selection made here shows up
			// there.
			AvatarShowModule.mySelectedAvatarId = SelectedAvatarId;
		}
		public void ChangeNick()
		{
			string nick = GlobalModel.myNick;
			GetInput(nick, () =>
			{
				nick = Keyboard.Text;
				// Empty input or an unchanged nick sends nothing.
				if (!string.IsNullOrEmpty(nick) && !nick.Equals(GlobalModel.myNick))
				{
					GameNetwork.sendByInstance(
					GameNetwork.UPDATE,
					new Dynamic
					{
						["t"] = GameNetwork.TARGET_PLAYER,
						["name"] = nick,
					}
				);
				}
			});
		}

		static void GetInput(string value, System.Action action)
		{
			Keyboard.Type = KeyboardType.Normal;
			Keyboard.Text = value;
			// The action runs when the keyboard finishes and reads its result from Keyboard.Text.
			Keyboard.Show(action);
		}
	}
}
