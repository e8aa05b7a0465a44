/*
 * Defines three action modes: Install, RepairRemove, and Error.
 */
namespace Autorun
{
    public enum ActionModes
    {
        Install,
        RepairRemove,
        Error
    }
}
