using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Intel.DCA.Common
{
    public static class CommonHelper
    {
        public static bool IsAny<T>(this IEnumerable<T> data)
        {
            return data != null && data.Any();
        }

        /// <summary>
        /// The date format of every report field, e.g. 2021-03-07 14:05:09.
        /// </summary>
        public static string ToDCAReportString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the files of sourceFolder that match fileName (a name or a mask) into targetFolder,
        /// which is created when needed. A missing source folder or file copies nothing; failures are
        /// logged.
        /// </summary>
        public static void CopyFilesFromSourceToTarget(string sourceFolder, string targetFolder, string fileName, bool overwrite, SvcLogger logger)
        {
            try
            {
                if (string.IsNullOrEmpty(sourceFolder) || !Directory.Exists(sourceFolder))
                {
                    return;
                }
                foreach (string file in Directory.GetFiles(sourceFolder, fileName))
                {
                    Directory.CreateDirectory(targetFolder);
                    File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), overwrite);
                }
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "Cannot copy " + fileName + " from " + sourceFolder + " to " + targetFolder + ": " + e.Message);
            }
        }

        /// <summary>
        /// Zips the content of sourceFolder into zipFile, replacing an older zip of that name. Nothing is
        /// written when the folder does not exist; failures are logged.
        /// </summary>
        public static void CreateZipFile(string sourceFolder, string zipFile, SvcLogger logger)
        {
            try
            {
                if (!Directory.Exists(sourceFolder))
                {
                    logger.Log(SvcLogger.LogLevel.WARNING, "Nothing to zip: " + sourceFolder + " does not exist");
                    return;
                }
                File.Delete(zipFile);
                ZipFile.CreateFromDirectory(sourceFolder, zipFile);
            }
            catch (Exception e)
            {
                logger.Log(SvcLogger.LogLevel.ERROR, "Cannot create zip file " + zipFile + ": " + e.Message);
            }
        }
    }
}
