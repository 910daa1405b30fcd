using System;
using System.Collections.Generic;
using System.Linq;

namespace Analyzer
{
    //
    // Types used in both the Analyzer package's and the external User Interface
    // program's namespace.  These types can be accessed through p/invoke to DLL
    // entry points outside of the Analyzer package.  In the external program,
    // it must "using Analyzer".
    //

    //These enums are used as bitmasks.
    [Flags]
    enum procBits : uint
    {
        bitIdleProc = 0x00000001,
        bitAppProc = 0x00000002,
        bitDummyProc = 0x00000004,
        bitNoModules = 0x00000008,
        bitStoreAppProc = 0x00000010,
        /// <summary>
        /// The high bit is outside the exported process flags and is set only during merging.
        /// </summary>
        bitTemp = 0x80000000  // Used to support merging
    }

    enum sampleBits
    {
        bitRequested = 0x00000001
    }

    // child types
    enum procStats
    {
        statIORead = 0,
        statIOWrite = 1,
        statIOOther = 2,
        statProcKernel = 3,
        statProcUser = 4,
        statProcPF = 5,
        /// <summary>
        /// statN is 6 and shares its value with statProcHardPF. statN_V6 and statN_V7 are likewise
        /// the counts for those file versions, so the enum values overlap.
        /// </summary>
        statN = 6,
        statProcHardPF = 6,
        statDiskIOReadEtw = 7,
        statDiskIOWriteEtw = 8,
        statTcpIpSend = 9,
        statTcpIpReceive = 10,
        statUdpIpSend = 11,
        statUdpIpReceive = 12,
        statN_V6 = 13,
        /// <summary>
        /// Indexes 13 and 14 exist only for file version 7 or later; older data has statN_V6
        /// entries.
        /// </summary>
        statProcWorkSetSize = 13, // Valid only for version 7 or higher 
        statProcPeakWorkSetSize = 14, // Valid only for version 7 or higher
        statN_V7 = 15
    }


    // Values for file serialization.
    enum sampleTypes
    {
        sampleHdr = 0,
        sampleCtr,
        sampleProcIORead,
        sampleProcIOWrite,
        sampleProcIOOther,
        sampleProcKernel,
        sampleProcUser,
        sampleProcPF,
        sampleString,
        sampleIntCtr,  // unsigned 32-bit counter + 4-bytes padding
        sampleIntCtrV6, // unsigned 32-bit counter + 4-bytes padding
        sampleLast
    }

    public struct SampleData
    {
        public DateTime TimeStamp;
        public String CounterName;
        public UInt16 flags;
        public SampleDataType type;
        public string sval;
        public double dval;
    }

    public enum SampleDataType
    {
        NUM,
        STRING
    }

    public enum ProcessSortType
    {
        ByName,
        ByProcessorTime,
        ByIO,
        ByInvocations,
        ByBusyTime
    }

    public enum processType
    {
        processUnknown,
        processApplication,
        processSystem,
        processIgnore
    }

    public delegate void ProcessSampleDelegate(SampleData sample);

    internal enum dtAttrib
    {
        dtLeafNode = -1,
        dtCtrNetBytesPerSec,
        dtCtrDiskBytesPerSec,
        dtCtrPercentProcTime,
        dtCtrIORead,
        dtCtrIOWrite,
        dtCtrIOOther,
        dtCtrProcKernel,
        dtCtrProcUser,
        dtCtrProcPF,
        dtCtrIOReadRate,
        dtCtrIOWriteRate,
        dtCtrIOOtherRate,
        dtCtrProcKernelRate,
        dtCtrProcUserRate,
        dtCtrProcPFRate,
        dtCtrIOAll,
        dtCtrIOAllRate,
        dtCtrProcTime,
        dtCtrProcTimeRate, // 18
        dtLastAttrib // 19
    }

    internal enum dtProcType
    {
        dtSystem = -1,
        dtProc = 0
    }

    //
    // Types NOT in the namespace accessed by the external program.
    // To define types in the Analyzer package that are visible to
    // both the gui and the command-line versions use "public enum."
    //
    // To define types that are visible only to Analyzer, use
    // "internal enum."
    //

    internal enum processTypeAlgorithm
    {
        algorithmNone,
        algorithmTable,
        algorithmSID,
        algorithmWindow,
        algorithmInternal
    }
    // key info from csv
    public struct keydata_t
    {
        internal Dictionary<string, int> counters_to_id_map;
        internal Dictionary<string, string> inputlibraries_to_version;
        internal Dictionary<string, int> inputlibraries_to_id_map;
        internal Dictionary<string, string> inputs_to_counters;
    }

    internal struct procTableEntry
    {
        internal string exename;
        internal processType type;
        /// <summary>
        /// Set from a third CSV field equal to "yes", ignoring case.
        /// </summary>
        internal Boolean stop_aggregation;
    }

}
