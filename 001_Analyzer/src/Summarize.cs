/*
 * Writes an interval's samples out as one binary summary file and reads such a file back.
 * saveInterval wraps saveIntervalHelper in an invariant-culture switch and turns any exception
 * into a logged warning. The helper picks a free dated file name, then writes the header, the
 * statistics, every module and every process in that order, and can then delete the source data
 * files. readfile reads the same sections back in the same order into hdr, statistics, modules and
 * procs, so any change to the write sequence has to be made on both sides. The header's counts
 * tell the reader how many modules and processes follow.
 */
using System;
using System.IO;
using System.Collections.Generic;
namespace Analyzer
{
    public class Summarize
    {
        /// <summary>
        /// Written first in every summary file; restore rejects a file whose first four bytes do
        /// not read as this value.
        /// </summary>
        const UInt32 file_magic = 0xdeadbeef;
        /// <summary>
        /// Format version; restore accepts only an exact match, so a file written under another
        /// value is refused rather than misread.
        /// </summary>
        const int file_version = 1;

        /// <summary>
        /// Filled by readfile; its nmodules and nprocs fix the sizes of the modules and procs
        /// arrays.
        /// </summary>
        internal summaryhdr hdr;
        internal Interval.statistics_t statistics;

        /// <summary>
        /// Fixed-order header at the start of a .sum file. The three times are Windows file times
        /// (100-nanosecond ticks since 1601 UTC) as produced by DateTime.ToFileTime, and sid is
        /// stored as a length-prefixed string by BinaryWriter.
        /// </summary>
        internal struct summaryhdr
        {
            internal UInt32 magic;
            internal Int32 version;
            internal Int32 nmodules;
            internal Int32 nprocs;
            internal Int64 starttime;
            internal Int64 endtime;
            internal Int64 summtime;
            internal Int32 ncores;
            internal string sid;

            /// <summary>
            /// Field order here must match restore exactly, since the stream carries no field names
            /// or markers.
            /// </summary>
            internal void save(BinaryWriter bw)
            {
                bw.Write(this.magic);
                bw.Write(this.version);
                bw.Write(this.nmodules);
                bw.Write(this.nprocs);
                bw.Write(this.starttime);
                bw.Write(this.endtime);
                bw.Write(this.summtime);
                bw.Write(this.ncores);
                bw.Write(this.sid);
            }

            /// <summary>
            /// Magic and version are checked before anything else is read, so a foreign file throws
            /// after at most eight bytes instead of yielding nonsense counts; smgr.samplefiles
            /// relies on this throw to skip such files.
            /// </summary>
            internal void restore(BinaryReader br)
            {
                this.magic = br.ReadUInt32();
                if (this.magic != Summarize.file_magic)
                    throw new Exception("Magic number does not match");
                this.version = br.ReadInt32();
                if (this.version != Summarize.file_version)
                    throw new Exception("File version does not match");
                this.nmodules = br.ReadInt32();
                this.nprocs = br.ReadInt32();
                this.starttime = br.ReadInt64();
                this.endtime = br.ReadInt64();
                this.summtime = br.ReadInt64();
                this.ncores = br.ReadInt32();
                this.sid = br.ReadString();
            }

          
        }
        /// <summary>
        /// Orders samples by pathname descending (d2 is compared to d1), so the delete pass removes
        /// files in reverse name order.
        /// </summary>
        internal class mycomparer : IComparer<SampleTime>
        {

            public int Compare(SampleTime d1, SampleTime d2)
            {
                return d2.pathname.CompareTo(d1.pathname);
            }

        }
        internal SampleModule[] modules;
        internal SampleProcess[] procs;

        /// <summary>
        /// On failure the culture is switched back before the warning is built, so its text uses
        /// the local culture, and the exception is not passed on to the caller.
        /// </summary>
        public static void saveInterval(Interval iv, string dirname, bool delete)
        {
            // Make sure all number parses and outputs are done with the invariant locale.
            CultureOps.SwitchToInvariantCulture();

            try
            {
                saveIntervalHelper(iv, dirname, delete);
            }
            catch (Exception exc)
            {
                CultureOps.SwitchToLocalCulture();
                globalData.addmsg("Warning: Exception in Summarize.saveInterval " + exc.ToString());
            }

            // Restore the original culture
            CultureOps.SwitchToLocalCulture();
        }

        /// <summary>
        /// Returns without writing when there are no intervals, no directory name or no such
        /// directory. The name is yyyyMMdd.sum from the current local date; if that exists,
        /// yyyyMMdd-1.sum up to yyyyMMdd-9.sum are tried, so at most ten summaries fit in one day
        /// and the next attempt throws.
        /// </summary>
        public static void saveIntervalHelper(Interval iv, string dirname, bool delete)
        {
            if (iv.SampleIntervals.Length == 0)
                return; // nothing to save

            // Decide upon a filename
            DateTime dt = DateTime.Now;

            if (dirname == null)
                return; // can't save a file without a directory
            DirectoryInfo directory = new DirectoryInfo(dirname);
            if (!directory.Exists)
                return; // can't save a file without a directory

            string filename;
            string shortname = dt.ToString("yyyyMMdd");
            filename = dirname + "\\" + shortname + ".sum";
            // Try up to ten sum files in a day before giving up:
            Int32 seq = 1;
            // seq runs from 1 to 9: with seq 9 the name -9 is tried and seq becomes 10, ending the
            // loop; the check below then catches the case where -9 also exists.
            while (System.IO.File.Exists(filename) && seq < 10)
            {
                filename = dirname + "\\" + shortname + "-" + seq.ToString() + ".sum";
                ++seq;
            }
            if (System.IO.File.Exists(filename))
            {
                throw new Exception("File " + filename + "exists, out of sequence numbers");
            }

            FileInfo f = new FileInfo(filename);
            BinaryWriter bw = new BinaryWriter(f.Create());

            // The header is complete before anything is written because readfile needs nmodules
            // and nprocs up front to size its arrays.
            summaryhdr hdr = new summaryhdr();
            hdr.magic = file_magic;
            hdr.version = file_version;
            List<SampleModule> modules = iv.Modules;
            hdr.nmodules = modules.Count;
            List<SampleProcess> procs = iv.Procs;
            hdr.nprocs = procs.Count;
            // The covered span is read from the first entry's start and the last entry's end;
            // entries between them are not consulted.
            hdr.starttime = iv.SampleIntervals[0].StartTime.ToFileTime();
            hdr.endtime = (iv.SampleIntervals[iv.SampleIntervals.Length - 1]).EndTime.ToFileTime();
            // summtime comes from the same clock reading that named the file.
            hdr.summtime = dt.ToFileTime();
            hdr.ncores = iv.ncores;
            hdr.sid = sysinfo.sid.ToString();

            // Serialize the summary header
            hdr.save(bw);

            // Serialize the stats 
            iv.Statistics.save(bw);

            // Serialize the modules
            foreach (SampleModule m in modules)
                m.save(bw);

            // Serialize the procs
            foreach (SampleProcess p in procs)
                p.save(bw);

            // The file is closed before any deletion, so the summary is fully on disk before its
            // source files are removed.
            bw.Close();

            // Delete the files used for summary, including check whether the Isstate file and fgndsyslog file should be deleted.
            if (delete)
            {
                // A copy is sorted so that iv.SampleIntervals keeps its own order; entries flagged
                // file_is_summary are passed over, so a .sum file that fed this interval is not
                // deleted.
                SampleTime[] sortedIntervals = new SampleTime[iv.SampleIntervals.Length];
                iv.SampleIntervals.CopyTo(sortedIntervals, 0);
                mycomparer mc = new mycomparer();
                Array.Sort(sortedIntervals, mc);
                foreach (SampleTime sampleTime in sortedIntervals)
                {
                    if (!sampleTime.file_is_summary)
                        System.IO.File.Delete(sampleTime.pathname);
                }

                //
                // Delete isstate (availablity index) file
                //
                string istateFile = dirname + "\\sstates.sdt";
                // A missing sstates.sdt is not treated as an error.
                if (System.IO.File.Exists(istateFile))
                    System.IO.File.Delete(istateFile);

                //Delete all the fgndSyslog files.
                string directoryPath = dirname + "\\userlogs";
                try
                {
                    if (System.IO.Directory.Exists(directoryPath))
                    {
                        // Each fgnd file has its own try, so one failed delete is logged and the
                        // rest are still attempted; the outer try covers the directory listing
                        // itself.
                        string[] fileList = System.IO.Directory.GetFiles(directoryPath, "fgnd*.*");
                        foreach (string filePath in fileList)
                        {
                            try
                            {
                                // Strips the folder and separator from the listed path and rejoins
                                // them with Path.Combine, which names the same file.
                                string fileName = filePath.Substring(directoryPath.Length + 1);
                                System.IO.File.Delete(System.IO.Path.Combine(directoryPath, fileName));
                            }
                            catch (Exception exc)
                            {
                                globalData.addmsg("Warning: Failed on delte file " + filePath + " in saveIntervalHelper with msg " + exc.Message);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    globalData.addmsg("Warning: Failed on delete fgnd files in saveIntervalHelper with msg " + exc.Message);
                }
            }
        }

        /// <summary>
        /// Throws if the file is missing, or from summaryhdr.restore on a wrong magic or version.
        /// Reads in the order saveIntervalHelper writes, with array sizes taken from the header
        /// counts.
        /// </summary>
        internal void readfile(string filename)
        {
            FileInfo fi = new FileInfo(filename);
            if (!fi.Exists)
                throw new Exception("File " + filename + " does not exist.");

            using (BinaryReader br = new BinaryReader(fi.OpenRead()))
            {
                hdr.restore(br);

                // Restore the statistics
                statistics.restore(br);

                // Deserialize the modules
                modules = new SampleModule[hdr.nmodules];
                for (int i = 0; i < hdr.nmodules; i++)
                {
                    SampleModule sm = new SampleModule();
                    sm.restore(br);
                    modules[i] = sm;
                }
                // Deserialize the procs
                procs = new SampleProcess[hdr.nprocs];
                for (int i = 0; i < hdr.nprocs; i++)
                {
                    SampleProcess sp = new SampleProcess();
                    sp.restore(br);
                    procs[i] = sp;
                }
            }
        }
    }
}
