namespace DSACore.Models
{
    /// <summary>
    /// Progress of one install.
    /// </summary>
    public class InstallProgress
    {
        public InstallationStatus Status { get; set; }
    }
}
