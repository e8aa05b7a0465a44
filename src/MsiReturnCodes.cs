namespace Autorun
{
    /// <summary>
    /// The installer exit codes that InstallLauncher.StartInstallation tells apart.
    /// </summary>
    public enum MsiReturnCodes
    {
        OK = 0,
        User_Canceled1 = 1602,
        User_Canceled2 = 1223,
        OkReboot = 3010,
        UnknownWin7Error = 1641
    }
}
