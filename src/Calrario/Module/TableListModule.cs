using velleza.binding;

namespace Calrario.Module
{
    public class TableListModule : ListModule
    {
        public const string TableListTag = "TableList";

        public Binding Lobby = new Binding(null, "LobbyListModule:CurrentLobby");

        public override void Init()
        {
            base.Init();
            SetupListBinding(TableListTag);
        }
    }
}
