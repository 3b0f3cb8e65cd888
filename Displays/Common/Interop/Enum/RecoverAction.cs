namespace IXVEVO.Displays.Common.Interop.Enum
{
    /// <summary>
    /// What the service manager does when the service fails.
    /// </summary>
    public enum RecoverAction
    {
        None,
        Restart,
        Reboot,
        RunCommand
    }
}
