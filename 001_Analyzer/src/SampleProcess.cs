using System;
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// One program of an interval: the processes of all files that share a main module, with their
    /// processor time, IO, busy samples and launches.
    /// </summary>
    public class SampleProcess
    {
        private SampleModule _MainModule;
        private int _MainModuleIndex;
        private processType _ProcessType;
        internal processTypeAlgorithm Algorithm;
        /// <summary>
        /// Indices of the modules the process loaded.
        /// </summary>
        internal List<int> _procmodules = new List<int>();
        /// <summary>
        /// Start time (file time) of each run seen, with the index of the first file that saw it.
        /// </summary>
        private Dictionary<long, int> runs = new Dictionary<long, int>();

        /// <summary>
        /// Kernel and user time, in seconds.
        /// </summary>
        public double ProcessorTime;
        /// <summary>
        /// Bytes read and written.
        /// </summary>
        public ulong IOBytes;
        /// <summary>
        /// Seconds of the samples in which the process was busy.
        /// </summary>
        public double Busytime;
        public int Nbusy;
        public int Nidle;
        /// <summary>
        /// Runs started within the interval.
        /// </summary>
        public int nInvocations;

        public SampleProcess()
        {
        }

        public SampleProcess(SampleModule mainModule)
        {
            _MainModule = mainModule;
            _MainModuleIndex = mainModule.modidx;
        }

        public SampleModule MainModule
        {
            get { return _MainModule; }
        }

        public int MainModuleIndex
        {
            get { return _MainModuleIndex; }
            internal set { _MainModuleIndex = value; }
        }

        public processType ProcessType
        {
            get { return _ProcessType; }
        }

        internal void SetMainModule(List<SampleModule> modules)
        {
            _MainModule = modules[_MainModuleIndex];
        }

        internal void SetProcessType(processType type)
        {
            _ProcessType = type;
        }

        internal void addProcMod(int modidx)
        {
            if (!_procmodules.Contains(modidx))
                _procmodules.Add(modidx);
        }

        internal bool ContainsModule(int modidx)
        {
            return _procmodules.Contains(modidx);
        }

        /// <summary>
        /// Adds modules given by the indices of a summary file, through modmap. The list may be this
        /// process's own, read from that file; it is then replaced.
        /// </summary>
        internal void renumberModules(List<int> modules, int[] modmap)
        {
            List<int> renumbered = new List<int>(modules.Count);
            foreach (int m in modules)
                renumbered.Add(modmap[m]);
            if (modules == _procmodules)
                _procmodules = new List<int>(modules.Count);
            foreach (int m in renumbered)
                addProcMod(m);
        }

        /// <summary>
        /// Adds the resources one process of a file used; kernel and user time come in 100 ns units.
        /// </summary>
        internal void updateStats(ref procinfo_t pinfo, int fileIndex)
        {
            ProcessorTime += (pinfo.stats[(int)procStats.statProcKernel] + pinfo.stats[(int)procStats.statProcUser]) * 1e-07;
            IOBytes += pinfo.stats[(int)procStats.statIORead] + pinfo.stats[(int)procStats.statIOWrite];
            if (!runs.ContainsKey(pinfo.starttime))
                runs.Add(pinfo.starttime, fileIndex);
        }

        /// <summary>
        /// A run counts as a launch when it started within the span of the file that first saw it;
        /// runs already going when the collection began do not count.
        /// </summary>
        internal void ComputeInvocations(SampleTime[] intervals)
        {
            nInvocations = 0;
            foreach (KeyValuePair<long, int> run in runs)
            {
                if (run.Key == 0 || run.Value >= intervals.Length)
                    continue;
                DateTime start = DateTime.FromFileTime(run.Key);
                if (start >= intervals[run.Value].StartTime && start <= intervals[run.Value].EndTime)
                    nInvocations++;
            }
        }

        /// <summary>
        /// Merges the same program read from a summary file.
        /// </summary>
        internal void updateProc(SampleProcess other)
        {
            ProcessorTime += other.ProcessorTime;
            IOBytes += other.IOBytes;
            Busytime += other.Busytime;
            Nbusy += other.Nbusy;
            Nidle += other.Nidle;
            nInvocations += other.nInvocations;
        }

        internal void save(BinaryWriter bw)
        {
            bw.Write(_MainModuleIndex);
            bw.Write((int)_ProcessType);
            bw.Write((int)Algorithm);
            bw.Write(ProcessorTime);
            bw.Write(IOBytes);
            bw.Write(Busytime);
            bw.Write(Nbusy);
            bw.Write(Nidle);
            bw.Write(nInvocations);
            bw.Write(_procmodules.Count);
            foreach (int m in _procmodules)
                bw.Write(m);
        }

        internal void restore(BinaryReader br)
        {
            _MainModuleIndex = br.ReadInt32();
            _ProcessType = (processType)br.ReadInt32();
            Algorithm = (processTypeAlgorithm)br.ReadInt32();
            ProcessorTime = br.ReadDouble();
            IOBytes = br.ReadUInt64();
            Busytime = br.ReadDouble();
            Nbusy = br.ReadInt32();
            Nidle = br.ReadInt32();
            nInvocations = br.ReadInt32();
            int n = br.ReadInt32();
            _procmodules = new List<int>(n);
            for (int i = 0; i < n; i++)
                _procmodules.Add(br.ReadInt32());
        }
    }
}
