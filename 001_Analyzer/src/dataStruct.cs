using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Analyzer
{
    // Define fixed fileinfo struct as appears in all versions of windows

    internal struct VS_FIXEDFILEINFO
    {
        internal int dwSignature;
        internal int dwStrucVersion;
        internal int dwFileVersionMS;
        internal int dwFileVersionLS;
        internal int dwProductVersionMS;
        internal int dwProductVersionLS;
        internal int dwFileFlagsMask;
        internal int dwFileFlags;
        internal int dwFileOS;
        internal int dwFileType;
        internal int dwFileSubtype;
        internal long filetime;

        internal void restore(BinaryReader br)
        {
            dwSignature = br.ReadInt32();
            dwStrucVersion = br.ReadInt32();
            dwFileVersionMS = br.ReadInt32();
            dwFileVersionLS = br.ReadInt32();
            dwProductVersionMS = br.ReadInt32();
            dwProductVersionLS = br.ReadInt32();
            dwFileFlagsMask = br.ReadInt32();
            dwFileFlags = br.ReadInt32();
            dwFileOS = br.ReadInt32();
            dwFileType = br.ReadInt32();
            dwFileSubtype = br.ReadInt32();
            filetime = utils.cvtfiletime(br);
        }
    }

    // Define the binary sample struct as it appears in the PCM*.BIN files

    internal struct sample_t {
  	    internal UInt16 flags;
  	    internal sampleTypes type;
  	    internal UInt32 index;
  	    internal UInt64 ival;
  	    internal double dval;

        internal void restore(BinaryReader br)
        {
            flags = br.ReadUInt16();
            UInt16 tmp;

            tmp = br.ReadUInt16();
            type = (sampleTypes)tmp;
            index = br.ReadUInt32();
            // Only counter samples carry a double; every other type stores a 64-bit integer in the
            // same slot.
            if (type != sampleTypes.sampleCtr) {
        	    ival = br.ReadUInt64();
        	    dval = 0;
            } else {
        	    ival = 0;
        	    dval = br.ReadDouble();
            }
        }
    }

    //----------------------------------
    // define structures for memory tag file

    internal struct modinfo_t
    {
        internal string modname;	// module name
        internal string filename;	// full pathname of module image
        internal VS_FIXEDFILEINFO version;	// version info
        internal long filesize;	// image size, in bytes
        internal long filetime;	// linker time stamp

        internal void restore(BinaryReader br) {
	        version.restore(br);
	        filesize = br.ReadInt64();
            filetime = utils.cvtfiletime(br);
            modname = smgr.strin(br);
            filename = smgr.strin(br);
        }

    }

    // Process-module info
    internal struct pmodinfo_t
    {
        internal int module;		// index into module table
        internal UInt64 timestamp;	// time when module was loaded

        internal void restore(BinaryReader br)
        {
            module = br.ReadInt32();
            timestamp = br.ReadUInt64();
        }
    }

    internal struct procinfo_t
    {
        internal int main_module;  /// index into module table of main module on sysrap program
        internal long starttime;  /// process start time
        internal long endtime;	/// process end time (if process has terminated)
        internal UInt64[] stats;     /// resource stats
        internal procBits flags;   /// various bit flags
        internal int parent;       /// parent process (0 = none) but only if fully tracked
        internal string sid;          /// session id (STRING index)
        internal Dictionary<int, pmodinfo_t> modules; // modules
        internal int pid;	            // pid if not in program list
        internal processType type;     // process type (see below)
        internal processTypeAlgorithm alg; //
        internal bool stop_aggregation; //
        internal int nchildren;        // child count

        // fields below here don't exist on-disk - used only in real-time logging

        internal bool processed;	// structure has been processed
        internal UInt64 timeseen;	// time first seen (base module load time)
        internal UInt64 lasttime;	// most recent activity

        internal void restore(BinaryReader br)
        {
            main_module = br.ReadInt32();
            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);
            flags = (procBits)(uint)br.ReadInt32();
            // The top bit of the flags word is cleared before any flag test.
            flags &= (procBits)0x7fffffff;
            stats = new UInt64[6];
            for (int i = 0; i < 6; i++) stats[i] = br.ReadUInt64();
            parent = br.ReadInt32();
            sid = smgr.strin(br);

            uint nentries = br.ReadUInt32();
            modules = new Dictionary<int, pmodinfo_t>();
            for (int i = 0; (uint)i < nentries; i++)
            {
                pmodinfo_t pmodinfo = new pmodinfo_t();
                pmodinfo.restore(br);
                // Entries are keyed by module index, so a repeated index keeps the last entry
                // read.
                modules[pmodinfo.module] = pmodinfo;
            }
            if ((flags & procBits.bitDummyProc) == 0){
                // The main module must be in the module list, or the indexer throws for a
                // non-dummy process.
                ulong t = modules[main_module].timestamp;
                lasttime = t;
                timeseen = t;
            }
        }

        internal void restore(BinaryReader br, int version)
        {
            main_module = br.ReadInt32();
            // The on-disk layout depends on the file version: pid from version 6, and 6, 13 or 15
            // stats words for versions below 6, 6 and 7 or later.
            if (version >= 6)
            {
                pid = br.ReadInt32();
            }
            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);
            flags = (procBits)(uint)br.ReadInt32();
            flags &= (procBits)0x7fffffff;
            if (version >= 6 && version < 7)
            {
                stats = new UInt64[13];
                for (int i = 0; i < 13; i++) stats[i] = br.ReadUInt64();
            }
            else if (version >= 7)
            {
                stats = new UInt64[15];
                for (int i = 0; i < 15; i++) stats[i] = br.ReadUInt64();
            }
            else
            {
                stats = new UInt64[6];
                for (int i = 0; i < 6; i++) stats[i] = br.ReadUInt64();
            }
            parent = br.ReadInt32();
            // From version 6 a parent of -1 is stored as 0, which means no parent.
            if (version >= 6 && parent == -1) parent = 0;
            sid = smgr.strin(br);

            uint nentries = br.ReadUInt32();
            modules = new Dictionary<int, pmodinfo_t>();
            for (int i = 0; (uint)i < nentries; i++)
            {
                pmodinfo_t pmodinfo = new pmodinfo_t();
                pmodinfo.restore(br);
                modules[pmodinfo.module] = pmodinfo;
            }
            // From version 6 the first-seen and last times come from the process start time; older
            // files use the main module's load time.
            if (version >= 6)
            {
                if ((flags & procBits.bitDummyProc) == 0){
                    ulong t = (ulong)starttime;
                    lasttime = t;
                    timeseen = t;
                }
            }
            else
            {
                if ((flags & procBits.bitDummyProc) == 0)
                {
                    ulong t = modules[main_module].timestamp;
                    lasttime = t;
                    timeseen = t;
                }
            }
        }

    }

    //----------------------------------
    // Define perfmon specific structures
    // (int flags)
    internal struct filehdr_t
    {
        internal int version;		// file version
        internal UInt32 size;		// total size of header
        internal UInt32 nmodules;		// # of memory-mapped modules entries
        internal UInt32 nprocs;		// # of memory-mapped process entries
        internal UInt32 ncounters;	// # of counters actually in file
        internal UInt32 nsamples;		// # of samples (MAY BE ZERO)
        internal UInt32 ntotsamples;	// total # of samples actually collected
        internal long starttime;		// sample start time (first sample taken)
        internal long endtime;		// sample end time (last sample taken)
        internal UInt64 pcFrequency;	// performance counter frequency
        internal int ncores;		// version >= 2: number of cores
        internal int nstrings;		// version >= 5: number of strings
        internal UInt32 flagETW;		// version >= 6: flag telling log type

        internal void restore(BinaryReader br)
        {
            version = br.ReadInt32();
            size = br.ReadUInt32();
            nmodules = br.ReadUInt32();
            nprocs = br.ReadUInt32();
            ncounters = br.ReadUInt32();
            nsamples = br.ReadUInt32();
            ntotsamples = br.ReadUInt32();

            starttime = utils.cvtfiletime(br);
            endtime = utils.cvtfiletime(br);

            pcFrequency = br.ReadUInt64();
            // ncores is read from version 2 onwards, as the field comment says.
            if (version >= 2) ncores = br.ReadInt32(); else ncores = 0;
            if (version >= 5) nstrings = br.ReadInt32(); else nstrings = 0;
            if (version >= 6) flagETW = br.ReadUInt32(); else flagETW = 0;
        }

    }


    //----------------------------------
    // Define utilities class
    internal class utils {

        internal static string cvtversion(int ms, int ls)
        {
            int v1 = (ms >> 16) & 0xffff;
            int v2 = ms & 0xffff;
            int v3 = (ls >> 16) & 0xffff;
            int v4 = ls & 0xffff;

            return v1.ToString() + "." + v2.ToString() + "." + v3.ToString() + "." + v4.ToString();
        }

        // Read an 8-byte Windows FILETIME value (low part first) into a long

        internal static long cvtfiletime(BinaryReader br) {
	        // LowDateTime is first on Intel and second on MIPS
        	
	        UInt32 hi;

            UInt32 lo = br.ReadUInt32();
            hi = br.ReadUInt32();
            // The low word is read first, then the high word shifted into the top 32 bits.
            return (long)hi << 32 | (long)lo;
        }

        internal static string cvtdate(long time) {
 	        // Zero means no time was recorded and gives an empty string.
 	        if (time == 0) return "";
	        return DateTime.FromFileTime(time).ToString();
        }

    }

}
