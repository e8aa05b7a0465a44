namespace Autorun
{
    /// <summary>
    /// The launcher's exit codes, handed to Application.Current.Shutdown.
    /// </summary>
    public static class AutorunReturnCodes
    {
        public const int OK = 0;
        public const int User_Canceled = 1602;
        public const int Error = 1603;
        public const int Reboot_Required = 3010;
    }
}
