/*
 * Lists the states of the 3D table view, numbered from zero in order.
 */
namespace gin
{
    public enum Table3DState
    {
        None,
        Transition,
        Searching,
        Melding,
        GameOver,
        ExitTableScene,
        Top,
        Hidden,
        Playing
    }
}
