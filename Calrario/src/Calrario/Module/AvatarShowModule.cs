/*
 * Loads the avatar list from the API into the list binding on Init. AvatarList only calls the base
 * Init. EditProfileModule.EditProfile replaces mySelectedAvatarId with its own binding.
 */
using System.Collections.Generic;
using Velleza;
using Calrario.Model;
using Calrario.Net;

namespace Calrario.Module
{
	public class AvatarShowModule : ListModule
	{
		public ListBinding AvatarList;
		public Binding MyLevel = new Binding(GlobalModel.myLevelId);
		public static Binding mySelectedAvatarId = new Binding(GlobalModel.myAvatarId);
		public override void Init()
		{
			SetupListBinding();
			GetAvatars();
		}
		public async void GetAvatars()
		{
			AvatarList = ListBinding;
			ListBinding.Value = await Api.Avatar();

		}
	}

	public class AvatarList : AvatarShowModule
	{
		public override void Init()
		{
			base.Init();
		}
	}
}
