namespace Calrario.Module
{
    public class LobbyListModule : ListModule
    {
        public const string LobbyListTag = "LobbyListModule:LobbyList";

        public override void Init()
        {
            base.Init();
            SetupListBinding(LobbyListTag);

            if (ListBinding != null)
            {
                ListBinding.Value = calrario.model.GlobalModel.lobbyList;
            }
        }
    }
}
