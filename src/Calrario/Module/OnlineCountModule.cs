/*
 * Shows the total number of players across lobbies. The count is recomputed every time the lobby
 * list is dispatched under its tag, and once more in Init.
 */
using velleza;
using velleza.binding;

namespace Calrario.Module
{
    public class OnlineCountModule : UISprite, IBindingContext
    {
        public override void Init()
        {
            base.Init();
            
            OnlineCount.Value = CountPlayers();
        }
        
        #region Bindings

        public Binding LobbyListListener = new Binding(null, "LobbyListModule:LobbyList");
        public Binding OnlineCount = new Binding();
        #endregion
        
        public OnlineCountModule()
        {
            
            // Subscribed in the constructor, so updates are received even before Init runs.
            LobbyListListener.OnChange += delegate
            {                 
                
                OnlineCount.Value = CountPlayers();
                                
                return true;
            };
        }

        /// <summary>
        /// Sums the "total" field of every lobby entry; an empty lobby list gives 0.
        /// </summary>
        private int CountPlayers()
        {
            int count = 0;
            calrario.model.GlobalModel.lobbyList.ForEach(x => count += x.ToInt("total"));

            return count;
        }
    }
}
