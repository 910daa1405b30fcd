/*
 * Builds the list of installed download-center programs, with at most one entry per record, by
 * asking VersionDetectionController about each manifest component in turn. Records for which no
 * component is detected are left out, so the result can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using DSACore.Models;
using DSADownloadCenter;
using DSAUtility;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// Finds which download-center programs are installed, by the version detection of their
    /// manifest components; the first component found gives the installed version.
    /// </summary>
    public class SoftwareDetectionController : LoggingBaseClass
    {
        private static readonly SoftwareDetectionController _instance = new SoftwareDetectionController();

        public static SoftwareDetectionController GetInstance()
        {
            return _instance;
        }

        public List<DetectedSoftware> DetectSoftware(List<DownloadCenterRecord> downloadRecords)
        {
            // A null list throws at once, and an empty list returns an empty result.
            if (downloadRecords == null)
            {
                throw new ArgumentNullException(nameof(downloadRecords));
            }

            TraceMethodStart($"Processing {downloadRecords.Count} records");
            var detectedSoftware = new List<DetectedSoftware>();
            foreach (var record in downloadRecords)
            {
                // Components are tried in manifest order. A null version means that component was
                // not detected, so the next one is tried.
                foreach (var component in record.Manifest.Components)
                {
                    var version = VersionDetectionController.GetInstance().GetVersion(component.VersionDetectionType, component.VersionDetectionQuery);
                    if (version != null)
                    {
                        DsaUtility.Logging.TraceInformation($"Found {record.Name} ({record.RecordId}) version {version}", GetType());
                        detectedSoftware.Add(new DetectedSoftware { RecordId = record.RecordId, Version = version });
                        // Stops at the first hit, so later components of the same record are not
                        // queried; a record that appears twice in the input gives two entries.
                        break;
                    }
                }
            }

            TraceMethodEnd($"Found {detectedSoftware.Count} installed programs");
            return detectedSoftware;
        }
    }
}
