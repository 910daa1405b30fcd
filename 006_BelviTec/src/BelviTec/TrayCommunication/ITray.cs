namespace BelviTec.TrayCommunication
{
    /// <summary>
    /// Interface used by the Tray class
    /// </summary>
    public interface ITray
    {
        /// <summary>
        /// Opens settings screen of the UI
        /// </summary>
        void ShowSettings();

        /// <summary>
        /// Starts automatic scan of the system
        /// </summary>
        void StartAutoScan();
    }

}
