/*
 * Reads the binary sample files written by the collector and the CSV key file that maps inputs to
 * counters. samplefiles scans a folder for data files (.dat, .da5 and userlogs .da5) and .sum
 * files, reads only their headers and returns them sorted by start time; it also records the
 * folder in directory, which readkeyfile_csv later uses to build its paths. readfile then loads
 * one data file in full: header, processes, modules, counter paths, samples and sample strings, in
 * that fixed order. Strings in these files are UTF-16 with a 16-bit length and padding to four
 * bytes, handled by strin and strbytes. cvts turns raw timestamps into seconds using the frequency
 * from the most recently read header.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// Holds the contents of the last file loaded by readfile; each call replaces every array.
    /// </summary>
    class smgr
    {
        procinfo_t[] procs;
        modinfo_t[] modules;
        string[] ctrpaths;
        internal filehdr_t hdr;
        sample_t[] samples;
        string[] samplestrings;
        /// <summary>
        /// Static, so it is shared by all instances: every readfile call overwrites it, and cvts
        /// then uses the latest file's value even for samples taken from an earlier file.
        /// </summary>
        static UInt64 pcFrequency;
        /// <summary>
        /// Set by samplefiles (null when the folder is missing) and used by readkeyfile_csv to
        /// build key file paths.
        /// </summary>
        internal string directory;
        public string filename;

        /// <summary>
        /// Converts a performance-counter timestamp to seconds; e.g. ts 30,000,000 with pcFrequency
        /// 10,000,000 gives 3.0. Before any readfile, pcFrequency is 0, and floating-point division
        /// then yields infinity or NaN instead of throwing.
        /// </summary>
        internal static double cvts(UInt64 ts)
        {
            return ((double)ts) / ((double)pcFrequency);
        }

        internal procinfo_t[] Procs
        {
            get { return procs; }
        }

        internal modinfo_t[] Modules
        {
            get { return modules; }
        }

        internal sample_t[] Samples
        {
            get { return samples; }
        }

        internal string[] Ctrpaths
        {
            get { return ctrpaths; }
        }

        internal string[] SampleStrings
        {
            get { return samplestrings; }
        }

        /// <summary>
        /// Bytes that one stored string occupies: 2 per character plus the 2-byte length, rounded
        /// up to a multiple of four. E.g. len 3 gives 6+2 = 8, already aligned; len 4 gives 10,
        /// rounded up to 12.
        /// </summary>
        internal static int strbytes(UInt16 len)
        {
            // Length of bytes (2 bytes per Unicode character) + string length + alignment to 32 bits
            int lenbytes = len * 2;
            lenbytes += 2;  // add string length
            // Adding 3 and then clearing the low two bits rounds up to the next multiple of four.
            lenbytes = (lenbytes + 4 - 1) & ~(4 - 1);     // align up to four bytes
            return lenbytes;
        }

        /// <summary>
        /// Reads one stored string: a 16-bit character count, that many UTF-16 little-endian code
        /// units, then padding up to strbytes(len). For len 4 it reads 2+8 bytes and then skips 2
        /// pad bytes, so each string consumes exactly strbytes(len) bytes.
        /// </summary>
        internal static string strin(BinaryReader br)
        {
            int bytesread;
            Encoding ue = Encoding.Unicode;
            UInt16 len = br.ReadUInt16();
            byte[] cbstr = br.ReadBytes(2*len);
            string s = new string(ue.GetChars(cbstr));

            bytesread = len * 2 + 2;      // 2 bytes per character, 2 bytes for string length
            int bytesalign = strbytes(len);
            // The padding bytes are read and discarded; without this, the next field would start
            // inside the padding.
            while (bytesread<bytesalign)
            {
                // Flush alignment characters
                byte ex = br.ReadByte();
                bytesread++;
            }
         
            return s;
        }

        /// <summary>
        /// Header view of one file found by samplefiles. hdr is filled for data files and sumhdr
        /// for .sum files, and the other is left at its defaults. starttime and endtime stay
        /// DateTime.MinValue until a header is read.
        /// </summary>
        internal struct summary_t
        {
            internal Boolean is_summary_file; // if false, the file is a Mainline file (e.g. .dat or .da5)
            internal DateTime starttime;
            internal DateTime endtime;
            internal filehdr_t hdr;
            internal Summarize.summaryhdr sumhdr;
            internal string path;
        }
        /// <summary>
        /// Orders entries by starttime, ascending; used to sort the result of samplefiles.
        /// </summary>
        internal class mycomparer : IComparer<summary_t>
        {

            public int Compare(summary_t d1, summary_t d2)
            {
                return d1.starttime.CompareTo(d2.starttime);
            }

        }
        
        /// <summary>
        /// Loads a whole data file and replaces all arrays. The reads must follow the file layout,
        /// since no section carries its own marker. Process records are the only section whose
        /// restore is given the file version.
        /// </summary>
        internal void readfile(string filename)
        {
            this.filename = filename;

            FileInfo fi = new FileInfo(filename);
            BinaryReader br = new BinaryReader(fi.OpenRead());
            hdr = new filehdr_t(); // clear history
            hdr.restore(br);

            // This link is used by the double cvts(UInt64 ts) conversion 
            // funtion. 
            pcFrequency = hdr.pcFrequency;

            // Deserialize the processes
            procs = new procinfo_t[hdr.nprocs];
            int i;
            for (i = 0; i < procs.Length;i++)
                procs[i].restore(br,hdr.version);

            // Deserialize the modules
            modules = new modinfo_t[hdr.nmodules];
            for (i = 0; i < modules.Length; i++)
                modules[i].restore(br);

            //Read in the counter string 
            ctrpaths = new String[hdr.ncounters];
            for (i = 0; i < ctrpaths.Length; i++)
            {
                ctrpaths[i] = strin(br);
            }

            // Deserialize the samples
            samples = new sample_t[hdr.ntotsamples];
            // Takes the part after the last backslash as the file name; only its first letter
            // decides which sample layout is read.
            string[] pathsplit = filename.Split('\\');
            String filePrefixName = pathsplit[pathsplit.Length - 1];
            // In files whose name starts with w, each interval's samples come before their
            // sampleHdr record in the stream. This branch reads up to a header, then stores the
            // header first and its samples after it.
            if (filePrefixName.StartsWith("w"))
            {
                for (i = 0; i < samples.Length; i++)
                {
                    // Index 0 is a placeholder for the header; if no header is met before the
                    // remaining slots run out, it stays a new sample_t.
                    List<sample_t> mysample = new List<sample_t>();
                    mysample.Add(new sample_t());
                    sample_t temp = new sample_t();
                    // j only limits the number of reads to the slots left in samples; it is not
                    // used as an index.
                    for (int j = i; j < samples.Length; j++)
                    {
                        temp.restore(br);
                        if (temp.type == sampleTypes.sampleHdr)
                        {
                            mysample[0] = temp;
                            //we have read all the data for this interval
                            break;
                        }
                        mysample.Add(temp);
                    }
                    samples[i] = mysample[0];
                    // Trace: the stream S1, S2, H read at i = 5 gives samples[5] = H, samples[6] =
                    // S1 and samples[7] = S2, and leaves i at 7; the outer i++ then moves on to 8.
                    for (int j = 1; j < mysample.Count; j++)
                    {
                        i++;
                        samples[i] = mysample[j];
                    }
                }
            }
            else
            {
                // All other files are read record by record, with no reordering.
                for (i = 0; i < samples.Length; i++)
                    samples[i].restore(br);
            }

            // Deserialize sample strings.  
            samplestrings = new string[hdr.nstrings];
            // The string count comes from the header; each string uses the same padded layout as
            // the counter paths.
            for (i=0; i < samplestrings.Length; i++)
            {
                samplestrings[i] = strin(br);
            }

            br.Close();
        }

        /// <summary>
        /// Returns one entry per file whose header could be read, sorted by start time, or an empty
        /// array when dirname is null or the folder is missing. Data files with a header version
        /// below 2 are left out without a message; files whose header fails to read are logged and
        /// left out.
        /// </summary>
        internal summary_t[] samplefiles(string dirname)
        {
            summary_t summary;
            this.directory = dirname;
            if (dirname == null)
                return new summary_t[0];
            DirectoryInfo directory = new DirectoryInfo(dirname);
            if (!directory.Exists)
            {
                this.directory = null;
                return new summary_t[0];
            }

            List<summary_t> sumlist = new List<summary_t>();
            FileInfo[] foundfiles = directory.GetFiles("*.dat");
            FileInfo[] foundfiles5 = directory.GetFiles("*.da5");
            DirectoryInfo diruserlogs = new DirectoryInfo(dirname + DtScpWifiConfigSetup.USERLOGS_DIR);
            // A missing userlogs subfolder contributes no files.
            FileInfo[] userlogsfoundfiles5 = diruserlogs.Exists ? diruserlogs.GetFiles("*.da5") : new FileInfo[0];

            // The three lists are joined in order: top-level .dat, top-level .da5, then userlogs
            // .da5.
            FileInfo[] foundfilesBoth = new FileInfo[foundfiles.Length + foundfiles5.Length + userlogsfoundfiles5.Length];
            foundfiles.CopyTo(foundfilesBoth, 0);
            foundfiles5.CopyTo(foundfilesBoth, foundfiles.Length);
            userlogsfoundfiles5.CopyTo(foundfilesBoth, foundfiles.Length + foundfiles5.Length);
            if (foundfilesBoth.Length != 0)
            {
                for (Int32 i = 0; i < foundfilesBoth.Length; i++)
                {
                    BinaryReader br;
                    try
                    {
                        // Empty files and names not starting with lowercase s, w or p are skipped
                        // before opening, so they produce no warning.
                        if (foundfilesBoth[i].Length == 0 ||
                            (!foundfilesBoth[i].Name.StartsWith("s") &&
                            !foundfilesBoth[i].Name.StartsWith("w") &&
                            !foundfilesBoth[i].Name.StartsWith("p")))
                            continue; // zero-length file or file of wrong name
                        br = new BinaryReader(foundfilesBoth[i].OpenRead());
                    }
                    catch (Exception exc)
                    {
                        globalData.addmsg("Warning: Could not open samplefile:" + foundfilesBoth[i].Name +
                            " Exception message:" + exc.Message);
                        continue;
                    }

                    // summary is one struct reused for every file, and Add stores a copy; setting
                    // every field again before each read keeps values from the previous file out
                    // of this entry.
                    summary.path = foundfilesBoth[i].FullName;

                    //Give default values..
                    summary.starttime = DateTime.MinValue;
                    summary.endtime = DateTime.MinValue;
                    //Give both headers some default values...
                    summary.hdr = new filehdr_t();
                    summary.sumhdr = new Summarize.summaryhdr();
                    summary.is_summary_file = false;
                    try
                    {
                        summary.hdr.restore(br);
                        // Only headers of version 2 or later are used; older files are dropped
                        // from the list.
                        if (summary.hdr.version >= 2)
                        {
                            summary.starttime = DateTime.FromFileTime((Int64)(summary.hdr.starttime));
                            summary.endtime = DateTime.FromFileTime((Int64)(summary.hdr.endtime));
                            sumlist.Add(summary);
                        }
                    }
                    catch (Exception exc)
                    {
                        globalData.addmsg("Warning: Exception reading " + foundfilesBoth[i].FullName + ":");
                        globalData.addmsg("   " + exc.ToString());
                    }
                    br.Close();
                }
            }

            // Now look for sum files
            FileInfo[] sumfiles = directory.GetFiles("*.sum");
            // .sum files are read with summaryhdr.restore, whose magic and version checks throw on
            // a file of another format; the catch logs it and the file is left out.
            if (sumfiles.Length != 0)
            {
                for (Int32 i = 0; i < sumfiles.Length; i++)
                {
                    summary.path = sumfiles[i].FullName;
                    //Give default values..
                    summary.starttime = DateTime.MinValue;
                    summary.endtime = DateTime.MinValue;
                    BinaryReader br = new BinaryReader(sumfiles[i].OpenRead());
                    //Give both headers some default values...
                    summary.hdr = new filehdr_t();
                    summary.sumhdr = new Summarize.summaryhdr();
                    summary.is_summary_file = true;
                    try
                    {
                        summary.sumhdr.restore(br);
                        summary.starttime = DateTime.FromFileTime((Int64)(summary.sumhdr.starttime));
                        summary.endtime = DateTime.FromFileTime((Int64)(summary.sumhdr.endtime));
                        sumlist.Add(summary);
                    }
                    catch (Exception exc)
                    {
                        globalData.addmsg("Warning: Exception reading " + sumfiles[i].FullName + ":");
                        globalData.addmsg("   " + exc.ToString());
                    }
                    br.Close();
                }
            }

            // Now sort the sumlist in ascending order by starttime, and go
            summary_t[] sumtimes = new summary_t[sumlist.Count];
            sumlist.CopyTo(sumtimes, 0);
            mycomparer mc = new mycomparer();
            // Array.Sort is not stable, so files with equal start times may come back in either
            // order.
            Array.Sort(sumtimes, mc);
            return sumtimes;
        }

        //
        // Read data from keyfile_csv file
        //

        internal keydata_t[] readkeyfile_csv(string Directory)
        {
            // Reads the key file in the top folder and then, if present, the one in userlogs, and
            // fills one keydata_t with library versions and input-to-counter text. Every failure
            // logs a message and returns an empty array; success returns a one-element array and
            // sets db_loader_enable. counters_to_id_map is created but not filled here, and
            // inputlibraries_to_id_map is not assigned.
            int Total_Header_Lines = 0;
            int Total_Lines = 0;
            string type_eq = "type";
            string type_key = "key";
            string type_input = "input";
            string type_counter = "counter";
            string type_Info = "info";
            string category_version = "VERSION";
            string category_driver = "DRIVER";
            string category_device = "DEVICE";
            string category_os = "OS";
            string replace_char = "\"";
            string[] chars;
            keydata_t[] key_data = new keydata_t[1];
            key_data[0].counters_to_id_map = new Dictionary<string, int>();
            key_data[0].inputlibraries_to_version = new Dictionary<string, string>();
            key_data[0].inputs_to_counters = new Dictionary<string, string>();
            string filepath = null;

            if (Directory == null)
            {
                globalData.addmsg("Directory doesn't exist");
                return new keydata_t[0];
            }
            DirectoryInfo directory = new DirectoryInfo(Directory);
            if (!directory.Exists)
            {
                globalData.addmsg("Directory doesn't exist");
                return new keydata_t[0];
            }
            DirectoryInfo diruserlogs = new DirectoryInfo(Directory + DtScpWifiConfigSetup.USERLOGS_DIR);
            // Only the first match in each folder is read, and the top folder must have one; a key
            // file in userlogs alone is not enough.
            FileInfo[] keyfoundfiles = directory.GetFiles("*_key-*.csv");
            FileInfo[] userlogskeyfoundfiles = diruserlogs.Exists ? diruserlogs.GetFiles("*_key-*.csv") : new FileInfo[0];

            if (keyfoundfiles.Length <= 0)
            {
                globalData.addmsg("Key file doesn't exist");
                return new keydata_t[0];
            }

            try
            {
                // Pass 0 reads the main key file and pass 1 the userlogs one; values already
                // stored are kept over later duplicates, so the main file takes precedence.
                for (int fileNumber = 0; fileNumber < 2; fileNumber++)
                {
                    if (fileNumber == 0)
                    {
                        // This uses the folder saved by samplefiles, not the Directory argument,
                        // so samplefiles must have run first with the same folder. Name, since
                        // ToString gives the whole path under Mono.
                        filepath = this.directory + "\\" + keyfoundfiles[0].Name;
                    }
                    else if (fileNumber == 1)
                    {
                        if (userlogskeyfoundfiles.Length > 0)
                        {
                            //Append the keys file from userlog to the master keys
                            filepath = this.directory + DtScpWifiConfigSetup.USERLOGS_DIR + "\\" + userlogskeyfoundfiles[0].Name;
                        }
                        else
                        {
                            break;
                        }
                    }
                    using (StreamReader key_sr = new StreamReader(filepath))
                    {
                        // An empty file, in either pass, discards everything read so far and
                        // returns an empty array.
                        if (key_sr.EndOfStream)
                        {
                            globalData.addmsg("Key file corrupted");
                            return new keydata_t[0];
                        }
                        while (!key_sr.EndOfStream)
                        {
                            // Read all meta-data lines (require type , two items)
                            // i.e VERSION, xxxx, key, input, counter
                            string line = key_sr.ReadLine();
                            chars = line.Split(',');

                            // Every line needs at least three comma-separated fields; quotes are
                            // then removed from fields 1 and 2 only.
                            if (chars.Length < 3)
                            {
                                globalData.addmsg("Key file doesn't match, something wrong!");
                                return new keydata_t[0];
                            }
                            chars[1] = chars[1].Replace(replace_char, string.Empty);
                            chars[2] = chars[2].Replace(replace_char, string.Empty);
                            // Total_Header_Lines is never reset between the two files, so this
                            // test applies only to the very first line of the main key file.
                            if (Total_Header_Lines == 0) //describes the csv header line
                            {
                                // The line is refused only when its text differs from
                                // type,input,counter and it does not have exactly three fields;
                                // e.g. a,b,c is accepted, a,b,c,d is refused, and
                                // type,input,counter,x is accepted.
                                if (
                                  (!chars[0].Equals(type_eq) || !chars[1].Equals(type_input) ||
                                  !chars[2].Equals(type_counter)) && chars.Length != 3)
                                {
                                    globalData.addmsg("Key file header doesn't match, something wrong!");
                                    return new keydata_t[0];
                                }
                            }

                            // For info lines, field 2 holds name:version split on the colon. More
                            // than one colon is refused, and DEVICE and DRIVER entries are counted
                            // and skipped. A value with no colon has no second part, so indexing
                            // it throws and the outer catch returns an empty array.
                            if (chars[0].Equals(type_Info) && chars[1].Contains(category_version))// VERSION information read-valid from v2.33,v2.34,v2.35.
                            {
                                char[] date_time = new char[1];
                                date_time[0] = ':';
                                string[] array_date = chars[2].Split(date_time);

                                if (array_date.Length > 2)
                                {
                                    globalData.addmsg("Key file got corrupted!");
                                    return new keydata_t[0];
                                }
                                if (array_date[0].Equals(category_device) || array_date[0].Contains(category_driver))
                                {
                                    Total_Header_Lines++;
                                    continue;
                                }

                                // The first version seen for a name is kept.
                                if (!key_data[0].inputlibraries_to_version.ContainsKey(array_date[0]))
                                {
                                    key_data[0].inputlibraries_to_version.Add(array_date[0], array_date[1]);
                                }
                                Total_Lines++;
                            }
                            else if (chars[0].Equals(type_key)) //Prepare dictionary mapping input names (chars[1]) to their counter text
                            {
                                String Counter_input = null;
                                String category_os_ver = "0";//default OS version
                                // Fields 2 onward are rejoined with commas, since a counter path
                                // may itself contain commas that the split broke apart; e.g.
                                // key,"cpu","Proc(x,y)" gives Counter_input Proc(x,y) for input
                                // cpu.
                                if (chars.Length >= 3)
                                {
                                    for (int i = 2; i < chars.Length - 1; i++)
                                    {
                                        Counter_input += chars[i] + ",";
                                    }
                                    chars[chars.Length - 1] = chars[chars.Length - 1].Replace(replace_char, string.Empty);
                                    Counter_input += chars[chars.Length - 1];
                                }

                                // Any input whose name contains OS also registers OS as a library
                                // with version 0, unless OS is already a library or an input name.
                                if (chars[1].Contains(category_os))
                                {
                                    {
                                        if (!key_data[0].inputlibraries_to_version.ContainsKey(category_os))
                                        {
                                            if (!key_data[0].inputs_to_counters.ContainsKey(category_os))
                                            {
                                                //add OS as dll
                                                key_data[0].inputlibraries_to_version.Add(category_os, category_os_ver);
                                            }
                                        }
                                    }
                                }

                                // The first counter text seen for an input name is kept.
                                if (!key_data[0].inputs_to_counters.ContainsKey(chars[1]))
                                    key_data[0].inputs_to_counters.Add(chars[1], Counter_input);
                            }
                            Total_Header_Lines++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading, such as a missing file or an index past the end of
                // a line, ends up here and returns an empty array.
                globalData.addmsg("Exception in opening key file: " + e.Message);
                return new keydata_t[0];
            }

            globalData.db_loader_enable = true;
            return key_data;
        }

    }
}
