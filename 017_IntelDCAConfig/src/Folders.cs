/*
 * Builds the default install, data, user-log and upload folder paths once, at type initialization,
 * from the ProgramData and SystemDrive environment variables and the install string in ID; fields
 * are initialized in textual order, so each one only uses fields declared above it.
 */
using System;

namespace Intel.DCA.Config
{
    public class Folders
    {
        public static string ProgramDataDirStr = Environment.GetEnvironmentVariable("ProgramData");
        public static string SystemDriveDirStr = Environment.GetEnvironmentVariable("SystemDrive");
        public static string DefaultBinaryRelativeFolder = @"SUR\";
        public static string DefaultDataPathStrBase = ProgramDataDirStr + @"\Intel\SUR\" + ID.CUSTOM_INSTALL_STRING;
        public static string DefaultDataPathStr = DefaultDataPathStrBase + @"\intermediate_data\";
        public static string DefaultInstallPathStr = SystemDriveDirStr + @"\Program Files\Intel\SUR\" + ID.CUSTOM_INSTALL_STRING + @"\";
        public static string DefaultDataUserLogStr = DefaultDataPathStr + "UserLogs";
        public static string DefaultRelativeUploadFolderStr = @"\collected_data\";
        /// <summary>
        /// Gives &lt;ProgramData&gt;\Intel\SUR\QUEENCREEK\collected_data\, a sibling of
        /// intermediate_data rather than inside it; later edits to its parts do not update it.
        /// </summary>
        public static string DefaultUploadFolderStr = DefaultDataPathStrBase + DefaultRelativeUploadFolderStr;
    }
}
