/*
 * Delegate signatures for handlers of install-started and install-completed notifications.
 */
using BelviTec.repository;

namespace BelviTec.Installation
{
    public delegate void InstallStartedEvent(object sender, InstallStartedEventArgs e);
    public delegate void InstallCompletedEvent(object sender, InstallCompletedEventArgs e);

}
