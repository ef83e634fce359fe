using System;
using Calrario.Model;
using Velleza;

namespace Calrario.Module
{
	/// <summary>
	/// The leaderboards: Init fetches them (LeaderBoardModel keeps them 5 minutes) and lists the
	/// general one; Show lists "General", "Daily" or "Xp".
	/// </summary>
	public class LeaderBoardModule : ListModule
	{
		public Action<Sprite2D> OnError;

		LeaderBoardModel _model;

		public override async void Init()
		{
			SetupListBinding();
			_model = await LeaderBoardModel.Refresh();
			if (_model == null)
				OnError?.Invoke(this);
			else
				Show("General");
		}

		public void Show(string list)
		{
			ListBinding.Value = list == "Daily" ? _model.Daily : list == "Xp" ? _model.Xp : _model.General;
		}
	}
}
