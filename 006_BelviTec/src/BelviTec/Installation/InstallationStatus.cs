/*
 * Outcomes of an install run; unlike the per-driver status, it has no queued or in-progress
 * values.
 */
namespace BelviTec.Installation
{
    public enum InstallationStatus
    {
        Success,
        Failed,
        MissingPrerequisite,
        AwaitingReboot,
        Canceled
    }
}
