/*
 * Lists events from EventModel in the bound list and sends an event claim to the game server by
 * event id.
 */
using calrario.model;
using calrario.net;
using velleza;
using velleza.binding;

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
        
        /// <summary>
        /// Sends a claim only; the list is not updated here.
        /// </summary>
        public void ClaimEvent(int eventId)
        {
            GameNetwork.sendPlayerEvent("ClaimEvent", eventId.ToString());
        }
    }
}
