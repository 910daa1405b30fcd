/*
 * Per-driver install states, from queued and installing through outcomes such as failure, a
 * missing prerequisite or a pending reboot.
 */
namespace BelviTec.Installation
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
