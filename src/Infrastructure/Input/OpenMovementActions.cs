/*
 * Actions of the open movement map: Movement, Watchment and Interact.
 */
namespace Code.Infrastructure.Input
{
    public enum OpenMovementActions
    {
        Movement    = 0,
        Watchment   = 1,
        Interact    = 2
    }
}
