/*
 * Defines three running states: Before, During, and After.
 */
namespace Autorun
{
    public enum RunningStates
    {
        Before,
        During,
        After
    }
}
