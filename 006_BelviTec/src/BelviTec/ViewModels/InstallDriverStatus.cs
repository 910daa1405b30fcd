/*
 * Enumerates the install states of a driver, including a missing prerequisite, a pending reboot
 * and cancellation.
 */
namespace BelviTec.ViewModels
{
    public enum InstallDriverStatus
    {
        Installed,
        NotInstalled,
        Queued,
        Installing,
        Failed,
        MissingPrerequisite,
        AwaitingReboot,
        Canceled
    }
}
