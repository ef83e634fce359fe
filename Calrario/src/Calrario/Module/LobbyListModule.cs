using Calrario.Model;
using Velleza;

namespace Calrario.Module
{
	/// <summary>
	/// The lobby screen's lists and player: the lobby list, the current and the requested lobby,
	/// and ME. Each starts from the global model, since the login dispatches them before the lobby
	/// screen loads.
	/// </summary>
	public class LobbyListModule : ListModule
	{
		public Binding CurrentLobby = new Binding(new Dynamic { ["Id"] = GlobalModel.LobbyIndex, ["Name"] = GlobalModel.lobbyName }, "LobbyListModule:CurrentLobby");
		public Binding Lobby = new Binding(GlobalModel.RequestedLobby, "LobbyListModule:Lobby");
		public Binding Me = new Binding(GlobalModel.ME, "ME");

		public override void Init()
		{
			SetupListBinding("LobbyListModule:LobbyList");
			if (ListBinding != null)
				ListBinding.Value = GlobalModel.lobbyList;
		}
	}
}
