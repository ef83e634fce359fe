/*
 * Lists the events from EventModel and claims one by sending its id to the game server as a player
 * event.
 */
using Calrario.Model;
using Calrario.Net;
namespace Calrario.Module
{
    public class EventModule : ListModule
    {
        public override void Init()
        {
            SetupListBinding();
            if (ListBinding != null)
                ListBinding.Value = EventModel.GetEvents();
        }

        public void ClaimEvent(int _eventId)
        {
            GameNetwork.sendPlayerEvent("ClaimEvent",_eventId.ToString(),null,null);
        }
    }
}
