/*
 * On Init, joins the stored lobby on the server, hides the 3D table and closes Melding2. Its two
 * Binding fields expose EventModel's completed and new events to the layout.
 */
using gin.model;
using velleza;
using velleza.binding;
using Velleza.Net;
using gin.dialogs;
using gin.ui;
using calrario.model;
using calrario.net;

namespace gin
{
	public class LobbyScene : Scene2D, IBindingContext
	{
		public LevelBar LEVELBAR;


		public override void Init()
		{
			GameNetwork.sendJoinLobby(GlobalModel.lobbyId);

			Table3D.Singleton.State = Table3DState.Hidden;

			Melding2.Close(true);
		}

		public Binding CompletedEvents = new Binding(EventModel.CompletedEvents, "CompletedEvents");
		public Binding NewEvents = new Binding(EventModel.NewEvents, "NewEvents");
	}
}
