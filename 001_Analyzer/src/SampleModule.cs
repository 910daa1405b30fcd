using System;
using System.Collections.Generic;
using System.IO;

namespace Analyzer
{
    /// <summary>
    /// A module (exe or dll) seen in the sample files, with each build of it that was seen.
    /// </summary>
    public class SampleModule
    {
        internal string _FileName;
        internal string _Name;
        internal bool _IsExe;
        internal List<SampleModuleInstance> _Instances = new List<SampleModuleInstance>();
        /// <summary>
        /// Index of the module in its interval (or summary file).
        /// </summary>
        internal int modidx;

        public string FileName
        {
            get { return _FileName; }
        }

        public string Name
        {
            get { return _Name; }
        }

        internal void save(BinaryWriter bw)
        {
            bw.Write(_FileName);
            bw.Write(_Name);
            bw.Write(_IsExe);
            bw.Write(modidx);
            bw.Write(_Instances.Count);
            foreach (SampleModuleInstance inst in _Instances)
                inst.save(bw);
        }

        internal void restore(BinaryReader br)
        {
            _FileName = br.ReadString();
            _Name = br.ReadString();
            _IsExe = br.ReadBoolean();
            modidx = br.ReadInt32();
            int n = br.ReadInt32();
            _Instances = new List<SampleModuleInstance>(n);
            for (int i = 0; i < n; i++)
            {
                SampleModuleInstance inst = new SampleModuleInstance();
                inst.restore(br);
                _Instances.Add(inst);
            }
        }
    }

    /// <summary>
    /// One build of a module: its file time, size and versions, and when it was first seen.
    /// </summary>
    public class SampleModuleInstance
    {
        internal long _FileSize;
        internal DateTime _FileTime;
        internal string _FileVersion;
        internal string _ProductVersion;
        internal DateTime _TimeSeen;

        internal bool Equals(DateTime fileTime, long fileSize, string fileVersion, string productVersion)
        {
            return _FileTime == fileTime && _FileSize == fileSize && _FileVersion == fileVersion && _ProductVersion == productVersion;
        }

        /// <summary>
        /// The same build: when it was first seen does not count.
        /// </summary>
        public override bool Equals(object obj)
        {
            SampleModuleInstance other = obj as SampleModuleInstance;
            return other != null && Equals(other._FileTime, other._FileSize, other._FileVersion, other._ProductVersion);
        }

        public override int GetHashCode()
        {
            return _FileTime.GetHashCode() ^ _FileSize.GetHashCode();
        }

        internal void save(BinaryWriter bw)
        {
            bw.Write(_FileSize);
            bw.Write(_FileTime.ToBinary());
            bw.Write(_FileVersion);
            bw.Write(_ProductVersion);
            bw.Write(_TimeSeen.ToBinary());
        }

        internal void restore(BinaryReader br)
        {
            _FileSize = br.ReadInt64();
            _FileTime = DateTime.FromBinary(br.ReadInt64());
            _FileVersion = br.ReadString();
            _ProductVersion = br.ReadString();
            _TimeSeen = DateTime.FromBinary(br.ReadInt64());
        }
    }
}
