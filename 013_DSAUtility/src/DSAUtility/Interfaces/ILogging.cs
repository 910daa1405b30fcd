/*
 * Moves log output to a new directory or gives the default one.
 */
namespace DSAUtility.Interfaces
{
    public interface ILogging
    {
        void ChangeLogDirectory(string directory);
        string GetDefaultLoggingDirectory();
    }
}
