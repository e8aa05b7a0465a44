/*
 * Defines four button modes: Install, Launch, RepairRemove, and Close.
 */
namespace Autorun
{
    public enum ButtonModes
    {
        Install,
        Launch,
        RepairRemove,
        Close
    }
}
