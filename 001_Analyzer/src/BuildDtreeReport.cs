/*
 * Writes the older engine's two XML reports. The BuildDtreeReport constructor does all of its
 * work: it writes a Dtree element holding the machine and interval attributes, the total sample
 * count, and one Process child per busy application. DtreeUserReptWriter writes a UserReport
 * element that holds only the machine and interval attributes. Both reports share WriteSystem,
 * which writes attributes onto whatever element is currently open. Each report is written only
 * when its config flag is Yes, and the named file is created anew each time.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Analyzer
{
    /// <summary>
    /// The Dtree report of engine versions before 6 (DtreeReptFileName in the data folder, when
    /// SaveDtrees is Yes): the machine, the interval and, per busy application, the attributes the
    /// decision tree works on.
    /// </summary>
    internal class BuildDtreeReport
    {
        internal BuildDtreeReport(Interval.dtConfigInfo cfg, Interval.dtSysInfo sysInfo, List<Interval.filesamples_t> filesamples,
            DateTime intervalStart, DateTime intervalEnd, List<SampleProcess> procs)
        {
            if (cfg.SaveDtrees != Interval.dtConfigInfo.SaveDtreeFlag.Yes)
                return;
            // Sums samples across all files; for example, two files with 3 and 5 samples give
            // Samples="8".
            int nsamples = 0;
            foreach (Interval.filesamples_t fs in filesamples)
                nsamples += fs.samples.Count;
            using (XmlWriter xw = XmlWriter.Create(cfg.FullPathname(cfg.DtreeReptFileName), new XmlWriterSettings { Indent = true }))
            {
                xw.WriteStartElement("Dtree");
                DtreeUserReptWriter.WriteSystem(xw, cfg, sysInfo, intervalStart, intervalEnd);
                // XmlWriter accepts attributes only before an element's first child, so this must
                // stay ahead of the Process loop.
                xw.WriteAttributeString("Samples", nsamples.ToString());
                foreach (SampleProcess proc in procs)
                {
                    // Lists only applications with at least one busy sample.
                    if (proc.ProcessType != processType.processApplication || proc.Nbusy == 0)
                        continue;
                    xw.WriteStartElement("Process");
                    xw.WriteAttributeString("Name", proc.MainModule.Name);
                    // These attribute names are the dtAttrib member names, produced by ToString.
                    xw.WriteAttributeString(dtAttrib.dtCtrProcTime.ToString(), proc.ProcessorTime.ToString());
                    xw.WriteAttributeString(dtAttrib.dtCtrIOAll.ToString(), proc.IOBytes.ToString());
                    xw.WriteAttributeString("BusyTime", proc.Busytime.ToString());
                    xw.WriteAttributeString("Invocations", proc.nInvocations.ToString());
                    xw.WriteEndElement();
                }
                xw.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// The user report of engine versions before 6 (UserReptFileName in the data folder, when
    /// SaveUrForUpload is Yes): the machine and when the Dtree report was built.
    /// </summary>
    internal class DtreeUserReptWriter
    {
        private Interval.dtConfigInfo config;

        internal DtreeUserReptWriter(Interval.dtConfigInfo cfg)
        {
            config = cfg;
        }

        internal void WriteDtreeUserRept(Interval.dtConfigInfo cfg, Interval.dtSysInfo sysInfo, DateTime reportStart, DateTime reportEnd)
        {
            // The gate reads the config passed to the constructor, while the file name and
            // attributes come from the cfg argument.
            if (config.SaveUrForUpload != Interval.dtConfigInfo.SaveForUploadFlag.Yes)
                return;
            using (XmlWriter xw = XmlWriter.Create(cfg.FullPathname(cfg.UserReptFileName), new XmlWriterSettings { Indent = true }))
            {
                xw.WriteStartElement("UserReport");
                WriteSystem(xw, cfg, sysInfo, reportStart, reportEnd);
                xw.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes no element of its own, so the caller must have just opened one.
        /// </summary>
        internal static void WriteSystem(XmlWriter xw, Interval.dtConfigInfo cfg, Interval.dtSysInfo sysInfo, DateTime start, DateTime end)
        {
            xw.WriteAttributeString("VersionDate", cfg.VersionDate.ToString(Interval.AnalyzerStandardDateTimeFormat));
            xw.WriteAttributeString("SerialNum", sysInfo.SerialNum);
            xw.WriteAttributeString("Model", sysInfo.Model);
            xw.WriteAttributeString("Start", start.ToString(Interval.AnalyzerStandardDateTimeFormat));
            xw.WriteAttributeString("End", end.ToString(Interval.AnalyzerStandardDateTimeFormat));
        }
    }
}
