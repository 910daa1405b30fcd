/*
 * Reads a span of collected sample files, merges their modules, processes and counters into one
 * set of lists, derives bandwidth, background load and busy/idle times from them, and writes the
 * C/P/S state, Wi‑Fi, process-summary and tree reports. Each constructor switches to invariant
 * culture, may ask the collector services to summarize, may copy the data to a target directory,
 * and then runs IntervalMediumHelper, which copies config and system info in, calls IntervalHelper
 * and copies the config back out. IntervalHelper picks the files that overlap the request, feeds
 * raw files through IncorporateSampleFile and summary files through IncorporateSummaryFile, and
 * then runs the window passes over filesamples in a fixed order. The result methods sort copies of
 * _Processes or compare this interval with a second one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Management;
using System.Globalization;
using System.Xml.XPath;
using Intel.DCA.Common;

namespace Analyzer
{
	// Helper class for interval

	public partial class Interval
	{
		/// <summary>
		/// Shared by the whole run: IncorporateSampleFile gives it every raw file while plist
		/// saving is on, and IntervalHelper later asks it to write the process summary from what it
		/// has gathered.
		/// </summary>
		private ProcessSmryMgr procSmryMgr = new ProcessSmryMgr();

		/// <summary>
		/// Slots in Sample.ctrvals, which always has three entries. IncorporateSampleFile stores
		/// the total network, disk and processor counters at these indexes, and CtrData.ctr uses
		/// the same numbers to read them back in every compute pass.
		/// </summary>
		private const int ctrNet = 0;
		private const int ctrDisk = 1;
		private const int ctrProc = 2;

		/// <summary>
		/// The '/' and ':' separators are escaped so they print literally under any culture; e.g. a
		/// time prints as 03/07/2012 14:05:09. The same constant is parsed by ParseExact in
		/// dtConfigInfo.BuildDate.
		/// </summary>
		public const string AnalyzerStandardDateTimeFormat = "MM\\/dd\\/yyyy HH\\:mm\\:ss";
		public const string AnalyzerStandardDateFormat = "MM\\/dd\\/yyyy";

		/// <summary>
		/// Fraction of a counter's delivered bandwidth at which a disk or network sample counts as
		/// busy: with a divisor of 40 MB/s, a sample of 20 MB/s or more is busy.
		/// </summary>
		private const double BusyCutoff = 0.5;

		/// <summary>
		/// Largest core count found in any incorporated file header. If no file reports one,
		/// IntervalHelper takes globalData.ncores, and it always writes the result back to
		/// globalData.ncores.
		/// </summary>
		internal int ncores;

		/// <summary>
		/// Machine identity used in report headers and file names. Given strings from the config or
		/// the command line come first, and WMI queries fill in what is missing or not marked
		/// "unknown".
		/// </summary>
		public struct dtSysInfo
		{
			public string Model;
			public string ModelVendor;
			public string ModelName;
			public string ModelVersion;
			public string SerialNum;
			public string SurSerialNum;
			public string Stag;
			public string Cpu;
			public string MaxClockSpeed;
			/// <summary>
			/// DateTime.MinValue means not known; dtSysInfoMainConstructor then falls back to the
			/// OS install date read from WMI.
			/// </summary>
			internal DateTime systemFirstBootDate;

			/// <summary>
			/// A struct constructor must assign every field before it can call an instance method,
			/// so every field is set to empty or MinValue first and dtSysInfoMainConstructor then
			/// overwrites them.
			/// </summary>
			public dtSysInfo(string Model, string SerialNum, string Stag, string Cpu, string MaxClockSpeed, string systemFirstBootDate)
			{
				this.Model = string.Empty;
				this.ModelVersion = string.Empty;
				this.ModelVendor = string.Empty;
				this.ModelName = string.Empty;
				this.SerialNum = string.Empty;
				this.SurSerialNum = string.Empty;
				this.Stag = string.Empty;
				this.Cpu = string.Empty;
				this.MaxClockSpeed = string.Empty;
                this.systemFirstBootDate = DateTime.MinValue;

				dtSysInfoMainConstructor(Model, SerialNum, Stag, cpuToken, MaxClockSpeed, systemFirstBootDate);
			}
            /// <summary>
            /// Variant for when only the serial number, tag and boot date are known; model, CPU and
            /// clock speed are passed as empty so that WMI supplies them.
            /// </summary>
            public dtSysInfo(string SerialNum, string Stag, string systemFirstBootDate)
            {
                this.Model = string.Empty;
                this.ModelVersion = string.Empty;
                this.ModelVendor = string.Empty;
                this.ModelName = string.Empty;
                this.SerialNum = string.Empty;
                this.SurSerialNum = string.Empty;
                this.Stag = string.Empty;
                this.Cpu = string.Empty;
                this.MaxClockSpeed = string.Empty;
                this.systemFirstBootDate = DateTime.MinValue;

                dtSysInfoMainConstructor(string.Empty, SerialNum, Stag, string.Empty, string.Empty, systemFirstBootDate);
            }

            /// <summary>
            /// Applies the given values and then queries WMI. The order matters: the version checks
            /// decide whether a given CPU and clock speed are kept and whether a SurSerialNum is
            /// created, and the boot date is parsed before the WMI block so that a failed parse
            /// triggers the install-date fallback.
            /// </summary>
            internal void dtSysInfoMainConstructor(string Model, string SerialNum, string Stag, string Cpu, string MaxClockSpeed, string systemFirstBootDate)
			{
				// Use given model name from config file first
				if (!string.IsNullOrEmpty(Model)) this.Model = Model;

				// Always use given serial number
				this.SerialNum = SerialNum;

				// Always use given STAG number
				this.Stag = Stag;

				//if v6.0 or later we don't need the Cpu token used to process other versions
				if (globalData.Version < 6.0)
				{

					// Use given CPU name from config file first
					if (!string.IsNullOrEmpty(Cpu)) this.Cpu = Cpu;

					// Use given Max clock speed from config file first
					if (!string.IsNullOrEmpty(MaxClockSpeed)) this.MaxClockSpeed = MaxClockSpeed;
				}

				//if version later than 6.0 we create and use a guid to use as a DPTF/DTT/SUR serial num
				if (globalData.Version > 6.0)
				{
					//call utility class GetOrSetGUID to get a guid or use one we already have and store it
					SurSerialNum = InternalGuid.GetOrSetGUID();
				}

				// Convert given DateTime string from config file into DateTime
				bool isParsed;
				DateTime sysBootTime;
				// TryParse uses the current culture. An empty, null or malformed string returns
				// false, and the date stays MinValue, which the WMI block below tests for.
				isParsed = DateTime.TryParse(systemFirstBootDate, out sysBootTime);
                if (isParsed)
                    this.systemFirstBootDate = sysBootTime;
                else
                    this.systemFirstBootDate = DateTime.MinValue;

                // Get system info from WMI provider
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher())
                {
                    // The block is skipped only when both Cpu and MaxClockSpeed are exactly
                    // "unknown". In every other case the values are read from Win32_Processor, so
                    // a given non-empty value is replaced by the WMI one.
                    if (string.IsNullOrEmpty(this.Cpu) || string.IsNullOrEmpty(this.MaxClockSpeed) || this.Cpu != "unknown" || this.MaxClockSpeed != "unknown")
                    {
                        // Get system info from WMI provider

                        mos.Query.QueryString = "select * from Win32_Processor"; foreach (ManagementObject mo in mos.Get())
                        {
                            // CPU name and Max clock speed
                            this.Cpu = (string)mo["Name"];
                            // MaxClockSpeed is a uint32 WMI property and is unboxed before being
                            // turned into a string, e.g. 2400 becomes "2400". With several
                            // processor objects the loop keeps the last one's values.
                            this.MaxClockSpeed = Convert.ToString((uint)mo["MaxClockSpeed"]);
                        }
                        this.Cpu.Trim();
                        this.MaxClockSpeed.Trim();
                    }

                    // The model is rebuilt from WMI unless the given Model argument is exactly
                    // "unknown". The test is on the parameter, not on this.Model.
                    if (string.IsNullOrEmpty(Model) || Model != "unknown")
                    {
                        // Get system info from WMI provider
                        mos.Query.QueryString = "select * from Win32_ComputerSystemProduct"; foreach (ManagementObject mo in mos.Get())
                        {
                            // Model : Manufacturer | ProductName | Version
                            this.ModelVendor = (string)mo["Vendor"];
                            this.ModelName = (string)mo["Name"];
                            this.ModelVersion = (string)mo["Version"];
                        }
                        this.ModelVendor.Trim();
                        this.ModelName.Trim();
                        this.ModelVersion.Trim();
                        // Joins vendor, product name and version with " |"; e.g. vendor V, name N
                        // and version 1.0 give "V |N |1.0".
                        this.Model = this.ModelVendor + " |" + this.ModelName + " |" + this.ModelVersion;
                    }

                    // get mfg installation date of the os we are running on
                    //   if no date given from dtengine.ini switch to use for mfg date , 
                    //  dtengine bug covered at defect 431124, do not switch out of ini file date without checking with OEMs
                    if (this.systemFirstBootDate == DateTime.MinValue)
                    {
                        // Runs only when no boot date was given or parsed. Win32_OperatingSystem
                        // InstallDate is a DMTF datetime string, and ManagementDateTimeConverter
                        // turns it into a local DateTime.
                        mos.Query.QueryString = "select * from Win32_OperatingSystem";
                        foreach (ManagementObject mo in mos.Get())
                        {
                            String dmtfDate = mo.GetPropertyValue("InstallDate").ToString();
                            this.systemFirstBootDate = System.Management.ManagementDateTimeConverter.ToDateTime(dmtfDate);                      
                        }
                    }
                }
            }

			/// <summary>
			/// Copies field by field onto the receiving struct. IntervalMediumHelper uses it to
			/// load the caller's info into the MySysInfo field in place.
			/// </summary>
			internal void CopySysInfo(dtSysInfo FromSysInfo)
			{
				Model = FromSysInfo.Model;
				ModelName = FromSysInfo.ModelName;
				ModelVendor = FromSysInfo.ModelVendor;
				ModelVersion = FromSysInfo.ModelVersion;
				SerialNum = FromSysInfo.SerialNum;
				SurSerialNum = FromSysInfo.SurSerialNum;
				Stag = FromSysInfo.Stag;
				Cpu = FromSysInfo.Cpu;
				MaxClockSpeed = FromSysInfo.MaxClockSpeed;
				systemFirstBootDate = FromSysInfo.systemFirstBootDate;
			}

			// <summary>
			//  SetFromOptions()
			//  This method takes list of string(usually command line args), looks for any token.
			//  If found, It removes the token and sets the the value following the tokens
			// </summary>
			// <param name="argList">List of string(usually command line args)</param>
			// <returns>Remaing list of string</returns>

			static string pre = @"/sysinfo";
			/// <summary>
			/// Each option has the form /sysinfo/model=VALUE. Matching is done on the lowercased
			/// argument, so the stored value is lowercased as well.
			/// </summary>
			static string modelToken = pre + @"/model=";
			static string serialNumToken = pre + @"/serialnum=";
			static string stagToken = pre + @"/stag=";
			static string cpuToken = pre + @"/cpu=";
			static string maxClockSpeedToken = pre + @"/maxclockspeed=";
			static string systemFirstBootDateToken = pre + @"/systemfirstbootdate=";

			/// <summary>
			/// Works on a copy so that removing matched arguments does not disturb the foreach over
			/// argList. The returned list holds only the arguments that matched no token; e.g.
			/// ["/sysinfo/stag=AB12", "-x"] sets Stag to "ab12" and returns ["-x"].
			/// </summary>
			public List<string> SetFromOptions(List<string> argList)
			{
				List<string> ret = new List<string>();
				ret.AddRange(argList);

				char[] charsToTrim = { ',', ' ' };
				foreach (string argElem in argList)
				{
					argElem.TrimEnd(charsToTrim);		//Probably not required... for extra safety

					// Lowercasing makes the token test case-insensitive; the text after '=' is
					// taken from this lowercased copy.
					string curElem = argElem.ToLower();
					if (curElem.StartsWith(modelToken))
					{
						Model = curElem.Remove(0, modelToken.Length);
                        ModelVersion = Model;
						// Remove deletes the first entry equal to the original argument. Each
						// occurrence in argList removes one entry, so duplicates of a matched
						// option are all dropped.
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(serialNumToken))
					{
						SerialNum = curElem.Remove(0, serialNumToken.Length);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(stagToken))
					{
						Stag = curElem.Remove(0, stagToken.Length);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(cpuToken))
					{
						Cpu = curElem.Remove(0, cpuToken.Length);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(maxClockSpeedToken))
					{
						MaxClockSpeed = curElem.Remove(0, maxClockSpeedToken.Length);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(systemFirstBootDateToken))
					{
						// DateTime.Parse throws on a malformed date. Nothing here catches it, so
						// one bad value ends the whole call and no list is returned.
						systemFirstBootDate = DateTime.Parse(curElem.Remove(0, systemFirstBootDateToken.Length));
						ret.Remove(argElem);
					}
				} // For all the arguments in the argList

				return ret;
			} // SetFromOptions()
		} // DtSysInfo


		// DtConfigInfo
		// Holds configuration near the ESRV stuff
		public class dtConfigInfo
		{
			/// <summary>
			/// dtConfigInfo holds the output settings: which reports to save for upload, and the
			/// directory and file names. It is a class, so the caller and Interval share it by
			/// reference; IntervalMediumHelper copies it in before the run and back out after it.
			/// The parameterless constructor leaves the enum fields at 0, which is Yes for the
			/// yes/no flags and Request for the two grant flags, and leaves the names null.
			/// </summary>
			public enum SaveDtreeFlag { Yes, No }
			public SaveDtreeFlag SaveDtrees;
			public enum SaveForUploadFlag { Yes, No }
			/// <summary>
			/// SetdtConfigInfo reads this flag only through its argument: Yes switches on all five
			/// per-report flags below, and No switches them all off.
			/// </summary>
			public SaveForUploadFlag SaveForUpload;			// 080216. Controls all others below
			public SaveForUploadFlag SaveDtForUpload;
			public SaveForUploadFlag SaveUrForUpload;
			public SaveForUploadFlag SavePlistForUpload;		//051409 Save Plist to ESRV data dir
			public SaveForUploadFlag SaveTdtForUpload;			// 051409 Save TDT C, P, S states summary to ESRV data dir
			public SaveForUploadFlag SaveV5TdtForUpload;		//060109 Save V5 TDT Wifi and C, P, S summary info dir
			public enum SaveAsPreviousFlag { Yes, No }
			public SaveAsPreviousFlag SaveAsPrevious;
			/// <summary>
			/// NoGrant (-1) stops IntervalHelper from writing log.txt after a failure. When the log
			/// is written, the flag is set to Request, and that value goes back to the caller.
			/// </summary>
			public enum SaveDatForUploadFlag { NoGrant = -1, Request, Grant }
			public SaveDatForUploadFlag SaveDatForUpload;
			public enum RequestPeerReptFlag { NoGrant = -1, Request, Grant }
			public RequestPeerReptFlag RequestPeerRept;

			/// <summary>
			/// Options have the form /configinfo/NAME=value and are matched lowercased, as in
			/// dtSysInfo.
			/// </summary>
			static string pre = "/configinfo";
			static string SaveForUploadToken = pre + @"/saveforupload=";
			static string SaveDtForUploadToken = pre + @"/savedtforupload=";
			static string SaveUrForUploadToken = pre + @"/saveurforupload=";
			static string SavePlistForUploadToken = pre + @"/saveplistforupload=";
			static string SaveTdtForUploadToken = pre + @"/savetdtforupload=";
			static string SaveV5TdtForUploadToken = pre + @"/savev5tdtforupload=";
			static string SaveDatForUploadToken = pre + @"/savedatforupload=";
			static string FileBaseNameToken = pre + @"/filebasename=";

			public string FileBaseName;
			public string DirName;					// "" is current dir
			public string DtreeReptFileName;
			public string UserReptFileName;
			public string PeerReptFileName;
			public string SCPStatesFileName;
			public string WifiFileName;				//051409 V5 added
			public string BattFileName;				//051409 V5 added
			public string ThermFileName;			//051409 V5 added
			public string FgndFileName;				//093009 V5 Fgnd-BGnd
			public string DiskTraceFileName;        //071012 V6 added
			public string DeviceUseFileName;        //071012 V6 added
			public string QnRFileName;        //071012 V6 added
			public string ProcHotPLogFileName;        //122112 V6 added
			public string FindWifiFiles;			//051409 V5 added, finds wifi files to concatenate for UR generation
			public string FindBattFiles;			//051409 V5 added, finds batt files to concatenate for UR generation
			public string FindThermFiles;			//051409 V5 added, finds therm files to concatenate for UR generation
			public string FindFgndFiles;			//090809 V5 finds Fgnd files to concatenate for FgndBgnd generation
			public string FindDiskTraceFiles;
			public string FindDeviceUseFiles;
			public string FindQnRFiles;
			public string FindProcHotPLogFiles;
			public string DPTFFileName;
			/// <summary>
			/// Writers that IncorporateSampleFile opens for each raw sample file while
			/// DPTF/HOTPROCESS generation is on, and closes at the end of that same file.
			/// </summary>
			public StreamWriter dptf_file;
			public string HOTPROCESSFileName;
			public StreamWriter hot_proc_file;
			public string ApFileName;
			/// <summary>
			/// The initializer runs for every constructor. ParseExact with the invariant culture
			/// requires globalData.BuildDate to match AnalyzerStandardDateTimeFormat exactly, or
			/// creating any dtConfigInfo throws.
			/// </summary>
			internal DateTime BuildDate = DateTime.ParseExact(globalData.BuildDate, AnalyzerStandardDateTimeFormat, CultureInfo.InvariantCulture);
			public DateTime VersionDate;
			/// <summary>
			/// Placeholder that SetAllFileNamesUnknown writes when the sample directory turns out
			/// to be missing.
			/// </summary>
			internal const string UnknownName = "UnknownName";

			// constructors
			public dtConfigInfo() { }

			/// <summary>
			/// Full form: every flag is given explicitly and passed through SetdtConfigInfo, which
			/// also resets all file names.
			/// </summary>
			public dtConfigInfo(SaveDtreeFlag __SaveDtrees,
						SaveForUploadFlag __SaveForUpload,
						SaveAsPreviousFlag __SaveAsPrevious,
						SaveDatForUploadFlag __SaveDatForUpload,
						RequestPeerReptFlag __RequestPeerRept,
						string __FileBaseName)
			{
				SetdtConfigInfo(__SaveDtrees,
						__SaveForUpload,
						__SaveAsPrevious,
						__SaveDatForUpload,
						__RequestPeerRept,
						__FileBaseName);
			}

			/// <summary>
			/// Short form: the dat-upload and peer-report flags are both set to Grant before
			/// SetdtConfigInfo runs.
			/// </summary>
			public dtConfigInfo(SaveDtreeFlag __SaveDtrees,
						SaveForUploadFlag __SaveForUpload,
						SaveAsPreviousFlag __SaveAsPrevious,
						string __FileBaseName)
			{
				SaveDatForUpload = SaveDatForUploadFlag.Grant;
				RequestPeerRept = RequestPeerReptFlag.Grant;
				SetdtConfigInfo(__SaveDtrees,
						__SaveForUpload,
						__SaveAsPrevious,
						SaveDatForUpload,
						RequestPeerRept,
						__FileBaseName);
			}

			/// <summary>
			/// Resets every file name to "", sets ApFileName to "AP.td5" and VersionDate to
			/// BuildDate. The SaveForUpload argument only drives the five per-report flags; the
			/// SaveForUpload field itself keeps the value it had.
			/// </summary>
			internal void SetdtConfigInfo(SaveDtreeFlag __SaveDtrees,
						SaveForUploadFlag __SaveForUpload,
						SaveAsPreviousFlag __SaveAsPrevious,
						SaveDatForUploadFlag __SaveDatForUpload,
						RequestPeerReptFlag __RequestPeerRept,
						string __FileBaseName)
			{
				SaveDtrees = __SaveDtrees;
				if (__SaveForUpload == SaveForUploadFlag.Yes)
				{
					SaveDtForUpload = SaveForUploadFlag.Yes;
					SaveUrForUpload = SaveForUploadFlag.Yes;
					SavePlistForUpload = SaveForUploadFlag.Yes;
					SaveTdtForUpload = SaveForUploadFlag.Yes;
					SaveV5TdtForUpload = SaveForUploadFlag.Yes;
				}
				else
				{
					SaveDtForUpload = SaveForUploadFlag.No;
					SaveUrForUpload = SaveForUploadFlag.No;
					SavePlistForUpload = SaveForUploadFlag.No;
					SaveTdtForUpload = SaveForUploadFlag.No;
					SaveV5TdtForUpload = SaveForUploadFlag.No;
				}
				SaveAsPrevious = __SaveAsPrevious;
				SaveDatForUpload = __SaveDatForUpload;
				RequestPeerRept = __RequestPeerRept;
				FileBaseName = __FileBaseName;
				DirName = "";
				DtreeReptFileName = "";
				UserReptFileName = "";
				PeerReptFileName = "";
				SCPStatesFileName = "";
				WifiFileName = "";
				BattFileName = "";
				FindWifiFiles = "";
				FindBattFiles = "";
				ThermFileName = "";
				FindThermFiles = "";
				ApFileName = "AP.td5";
				VersionDate = BuildDate;
				DeviceUseFileName = "";
				DiskTraceFileName = "";
				QnRFileName = "";
				ProcHotPLogFileName = "";
				FindDiskTraceFiles = "";
				FindDeviceUseFiles = "";
				FindQnRFiles = "";
				FindProcHotPLogFiles = "";
			}

			/// <summary>
			/// Copies the flags and most names. SaveForUpload, VersionDate, the DPTF/HOTPROCESS
			/// names and writers, and the disk-trace, device-use, QnR and ProcHotPLog file names
			/// plus FindQnRFiles and FindProcHotPLogFiles are not copied, so the receiver keeps its
			/// own.
			/// </summary>
			internal void CopyConfigInfo(dtConfigInfo __DtConfigInfo)
			{
				SaveDtrees = __DtConfigInfo.SaveDtrees;
				SaveDtForUpload = __DtConfigInfo.SaveDtForUpload;
				SaveUrForUpload = __DtConfigInfo.SaveUrForUpload;
				SaveTdtForUpload = __DtConfigInfo.SaveTdtForUpload;
				SaveV5TdtForUpload = __DtConfigInfo.SaveV5TdtForUpload;
				SavePlistForUpload = __DtConfigInfo.SavePlistForUpload;
				SaveAsPrevious = __DtConfigInfo.SaveAsPrevious;
				SaveDatForUpload = __DtConfigInfo.SaveDatForUpload;
				RequestPeerRept = __DtConfigInfo.RequestPeerRept;
				FileBaseName = __DtConfigInfo.FileBaseName;
				DirName = __DtConfigInfo.DirName;
				DtreeReptFileName = __DtConfigInfo.DtreeReptFileName;
				UserReptFileName = __DtConfigInfo.UserReptFileName;
				PeerReptFileName = __DtConfigInfo.PeerReptFileName;
				SCPStatesFileName = __DtConfigInfo.SCPStatesFileName;
				WifiFileName = __DtConfigInfo.WifiFileName;
				BattFileName = __DtConfigInfo.BattFileName;
				ThermFileName = __DtConfigInfo.ThermFileName;
				FgndFileName = __DtConfigInfo.FgndFileName;
				FindWifiFiles = __DtConfigInfo.FindWifiFiles;
				FindBattFiles = __DtConfigInfo.FindBattFiles;
				FindThermFiles = __DtConfigInfo.FindThermFiles;
				FindFgndFiles = __DtConfigInfo.FindFgndFiles;
				ApFileName = __DtConfigInfo.ApFileName;
				FindDiskTraceFiles = __DtConfigInfo.FindDiskTraceFiles;
				FindDeviceUseFiles = __DtConfigInfo.FindDeviceUseFiles;
			}

			/// <summary>
			/// SetFromOptions()
			/// This method takes list of string(usually command line args), looks for any token.
			/// If found, It removes the token and sets the the value following the tokens
			/// </summary>
			/// <param name="argList">List of string(usually command line args)</param>
			/// <returns>Remaing list of string</returns>
			public List<string> SetFromOptions(List<string> argList)
			{
				// Same copy-then-remove pattern as dtSysInfo.SetFromOptions. The SaveForUpload
				// option sets only that one field and does not switch the per-report flags here.
				// Any value other than "yes" or "y" gives No; e.g. "/configinfo/savedtforupload=Y"
				// is lowercased to "y" and gives Yes.
				List<string> ret = new List<string>();
				ret.AddRange(argList);

				char[] charsToTrim = { ',', ' ' };
				foreach (string argElem in argList)
				{
					argElem.TrimEnd(charsToTrim);		//Probably not required... for extra safety

					string curElem = argElem.ToLower();
					if (curElem.StartsWith(SaveForUploadToken))
					{
						SetFlagYesNo(ref SaveForUpload, curElem, SaveForUploadToken);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(SaveDtForUploadToken))
					{
						SetFlagYesNo(ref SaveDtForUpload, curElem, SaveDtForUploadToken);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(SaveUrForUploadToken))
					{
						SetFlagYesNo(ref SaveUrForUpload, curElem, SaveUrForUploadToken);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(SavePlistForUploadToken))
					{
						SetFlagYesNo(ref SavePlistForUpload, curElem, SavePlistForUploadToken);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(SaveTdtForUploadToken))
					{
						SetFlagYesNo(ref SaveTdtForUpload, curElem, SaveTdtForUploadToken);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(SaveV5TdtForUploadToken))
					{
						SetFlagYesNo(ref SaveV5TdtForUpload, curElem, SaveV5TdtForUploadToken);
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(SaveDatForUploadToken))
					{
						// "yes" or "y" gives Grant, and anything else gives NoGrant; Request
						// cannot be set from the options.
						string flag = curElem.Remove(0, SaveDatForUploadToken.Length);
						if (flag == "yes" || flag == "y")
							SaveDatForUpload = SaveDatForUploadFlag.Grant;
						else
							SaveDatForUpload = SaveDatForUploadFlag.NoGrant;
						ret.Remove(argElem);
					}
					else if (curElem.StartsWith(FileBaseNameToken))
					{
						FileBaseName = curElem.Remove(0, FileBaseNameToken.Length);
						ret.Remove(argElem);
					}
				} // For all the arguments in the argList

				return ret;
			} // SetFromOptions()

			/// <summary>
			/// Strips the token and sets flag to Yes only for "yes" or "y". It returns the raw
			/// setting, which the callers here ignore.
			/// </summary>
			private string SetFlagYesNo(ref SaveForUploadFlag flag, string arg, string token)
			{
				string setting = arg.Remove(0, token.Length);
				if (setting == "yes" || setting == "y")
					flag = SaveForUploadFlag.Yes;
				else
					flag = SaveForUploadFlag.No;
				return setting;
			}

			/// <summary>
			/// Copies directory and file names from another config and leaves the flags alone.
			/// PeerReptFileName and the DPTF/HOTPROCESS names are not among them.
			/// </summary>
			internal void SetFileNames(dtConfigInfo newConf)
			{
				DirName = newConf.DirName;
				FileBaseName = newConf.FileBaseName;
				DtreeReptFileName = newConf.DtreeReptFileName;
				UserReptFileName = newConf.UserReptFileName;
				SCPStatesFileName = newConf.SCPStatesFileName;
				WifiFileName = newConf.WifiFileName;
				BattFileName = newConf.BattFileName;
				ThermFileName = newConf.ThermFileName;
				FgndFileName = newConf.FgndFileName;
				FindWifiFiles = newConf.FindWifiFiles;
				FindBattFiles = newConf.FindBattFiles;
				FindThermFiles = newConf.FindThermFiles;
				FindFgndFiles = newConf.FindFgndFiles;
				ApFileName = newConf.ApFileName;
				DeviceUseFileName = newConf.DeviceUseFileName;
				DiskTraceFileName = newConf.DiskTraceFileName;
				ProcHotPLogFileName = newConf.ProcHotPLogFileName;
				QnRFileName = newConf.QnRFileName;
				FindDiskTraceFiles = newConf.FindDiskTraceFiles;
				FindDeviceUseFiles = newConf.FindDeviceUseFiles;
				FindProcHotPLogFiles = newConf.FindProcHotPLogFiles;
				FindQnRFiles = newConf.FindQnRFiles;
			}

			/// <summary>
			/// Called by IntervalHelper when the sample directory does not exist, so that later
			/// readers of the names get UnknownName and not stale values. PeerReptFileName and the
			/// disk-trace, device-use, QnR and ProcHotPLog file names are left unchanged.
			/// </summary>
			internal void SetAllFileNamesUnknown()
			{
				DirName = UnknownName;
				FileBaseName = UnknownName;
				DtreeReptFileName = UnknownName;
				UserReptFileName = UnknownName;
				SCPStatesFileName = UnknownName;
				WifiFileName = UnknownName;
				BattFileName = UnknownName;
				FgndFileName = UnknownName;
				ThermFileName = UnknownName;
				FindBattFiles = UnknownName;
				FindWifiFiles = UnknownName;
				FindFgndFiles = UnknownName;
				FindThermFiles = UnknownName;
				ApFileName = UnknownName;
				FindDiskTraceFiles = UnknownName;
				FindDeviceUseFiles = UnknownName;
				FindProcHotPLogFiles = UnknownName;
				FindQnRFiles = UnknownName;
			}

			/// <summary>
			/// Joins with a backslash; with DirName "" the result is "\name", which is a path from
			/// the root of the current drive.
			/// </summary>
			public string FullPathname(string fileName)
			{
				return DirName + @"\" + fileName;
			}

		} // dtConfigInfo

		/// <summary>
		/// Loaded from the caller's dtSysInfo by IntervalMediumHelper before IntervalHelper runs.
		/// The reports read its serial number, model and clock speed for their headers.
		/// </summary>
		public dtSysInfo MySysInfo;

		/// <summary>
		/// Count of samples read from the raw files in this run; it only appears in the summary log
		/// line.
		/// </summary>
		private int nsamples;

        /// <summary>
        /// Default config. The constructors pass it to ESRVCollectorSummarize before the caller's
        /// config is copied in, so that call always sees SaveV5TdtForUpload set to Yes.
        /// </summary>
        public dtConfigInfo DtConfigInfo = new dtConfigInfo(dtConfigInfo.SaveDtreeFlag.Yes,
			dtConfigInfo.SaveForUploadFlag.Yes,
			dtConfigInfo.SaveAsPreviousFlag.No,
			dtConfigInfo.SaveDatForUploadFlag.Grant,
			dtConfigInfo.RequestPeerReptFlag.Grant,
			"");

		/// <summary>
		/// Accumulators that IntervalHelper fills and saves when SaveTdtForUpload or
		/// SaveV5TdtForUpload is Yes.
		/// </summary>
		public CPStateSummary CPSum = new CPStateSummary();
		public WifiSummary wifiSummary = new WifiSummary();
		/// <summary>
		/// For version 6 it is read before any sample file is incorporated, so aggregate_processes
		/// can class executables listed in it as applications. From version 5 it is read again just
		/// before the process summary is saved.
		/// </summary>
		FgndTimeTdtReader.FgndReports fgndReports = new FgndTimeTdtReader.FgndReports();

		/// <summary>
		/// A struct that merges results from raw-file passes and from summary files; each Merge
		/// method either adds or keeps the maximum, field by field.
		/// </summary>
		private statistics_t _Statistics;
		private List<SampleModule> _Modules;
		/// <summary>
		/// One SampleProcess per main module across all files of the interval; prochash gives the
		/// position.
		/// </summary>
		public List<SampleProcess> _Processes; //Should be private, but is public for other reasons
		/// <summary>
		/// Lowercased module file name → index in _Modules. Raw files and summary files share it,
		/// so one DLL seen in several files becomes one module that has several instances.
		/// </summary>
		private Dictionary<string, int> modhash;
		/// <summary>
		/// Main-module index → index in _Processes. Processes are merged by main module, so every
		/// run of the same executable adds to one SampleProcess.
		/// </summary>
		private Dictionary<int, int> prochash;
		/// <summary>
		/// One SampleTime per incorporated file. IntervalHelper builds it twice, first from the raw
		/// files only and then from all files sorted by start. It is empty when nothing overlaps
		/// the request.
		/// </summary>
		private SampleTime[] _SampleIntervals;

		/// <summary>
		/// Start of the first chosen file. intervalend is the end of the last chosen file, or
		/// EndTime if that is earlier.
		/// </summary>
		public DateTime intervalstart;
		public DateTime intervalend;

		public DB_LOADER db_inputs_data;
		/// <summary>
		/// Key-file records. Only element 0 is used, for the library and counter id maps that the
		/// DB loader needs.
		/// </summary>
		public keydata_t[] key_data;
		/// <summary>
		/// One entry per incorporated file, kept in reading order until the summary files are
		/// added, then sorted by start time. Every compute pass walks it.
		/// </summary>
		public List<filesamples_t> filesamples;
		/// <summary>
		/// Cache filled by the first ChangedModules call. Later calls return it whatever second
		/// interval they are given.
		/// </summary>
		internal List<SampleModule> changedModules;

		internal List<SampleModule> Modules
		{
			get { return _Modules; }
		}

        internal List<SampleProcess> Procs
        {
            get { return _Processes; }
        }

		// Intervals sample files have been copied to the target directory.
		public Interval(
				string Directory,
				DateTime StartTime,
				DateTime EndTime,
				dtConfigInfo DtConfig,
				dtSysInfo DtSysInfo)
		{
			// Invariant culture stays in force for all parsing and formatting during the run, and
			// local culture is restored on every exit, including after a caught exception. Work is
			// done only if the machine is enrolled or the opt-in check is off; otherwise the lists
			// stay null and _SampleIntervals is never set.
			CultureOps.SwitchToInvariantCulture();
			ParticipationController pc = new ParticipationController();
			if (pc.IsEnrolled() || !globalData.bOptinCheck)
			{
				//defect 425316 - Active Share TDT and Today TDT got merged into one TDT.
				if (globalData.Version >= 5.0)
				{
					// The summarize request is made only when analyzer task support is off. It
					// blocks until the collector files appear or the wait times out.
					if (!globalData.bAnalyzerTaskSupport)
					{
						//This synchronous call will block until CollecterSvc has done summarizing
						//all of it's data. This will ensure we don't incomplete CollectorSvc data in our
						//Analyzer file.
						ESRVCollectorSummarize(Directory, DtConfigInfo);
					}
				}

				try
				{
					// Passes aggregate = true, so unknown child processes are folded into their
					// parents.
					IntervalMediumHelper(Directory, StartTime, EndTime, true, DtConfig, DtSysInfo);
				}
				catch (Exception e)
				{
					// Any exception from the run is logged and swallowed, so the constructor
					// always returns, possibly with partly filled lists and statistics.
					globalData.addmsg("Exception below Interval: " + e.ToString());
					CultureOps.SwitchToLocalCulture();
				}
			}
			CultureOps.SwitchToLocalCulture();
		}

		// Intervals sample files have been copied to the target directory; process aggregation can be chosen
		public Interval(
			string Directory,
			DateTime StartTime,
			DateTime EndTime,
			bool aggregate,
			dtConfigInfo DtConfig,
			dtSysInfo DtSysInfo)
		{
			// Same flow as the first constructor, except that the caller chooses whether child
			// processes are aggregated.
			CultureOps.SwitchToInvariantCulture();
			ParticipationController pc = new ParticipationController();
			if (pc.IsEnrolled() || !globalData.bOptinCheck)
			{
				//defect 425316 - Active Share TDT and Today TDT got merged into one TDT.
				if (globalData.Version >= 5.0)
				{
					if (!globalData.bAnalyzerTaskSupport)
					{
						//This synchronous call will block until CollecterSvc has done summarizing
						//all of it's data. This will ensure we don't incomplete CollectorSvc data in our
						//Analyzer file.
						ESRVCollectorSummarize(Directory, DtConfigInfo);
					}
				}

				try
				{
					IntervalMediumHelper(Directory, StartTime, EndTime, aggregate, DtConfig, DtSysInfo);
				}
				catch (Exception e)
				{
					globalData.addmsg("Exception below Interval: " + e.ToString());
					CultureOps.SwitchToLocalCulture();
				}
			}

			CultureOps.SwitchToLocalCulture();
		}

		// Intervals sample files have not been copied to the target directory. Different
		// than the above case in that both source and target directories are given
        public Interval(string DataDirectory,
                        string TargetDirectory,
                        DateTime StartTime,
                        DateTime EndTime,
                        dtConfigInfo DtConfig,
                        dtSysInfo DtSysInfo)
		{
			// Summarizes in DataDirectory, copies the data into TargetDirectory only if there is
			// enough free space, processes it there, and then deletes the copies whether or not
			// processing threw.
			CultureOps.SwitchToInvariantCulture();
			ParticipationController pc = new ParticipationController();
			if (pc.IsEnrolled() || !globalData.bOptinCheck)
			{
				//defect 425316 - Active Share TDT and Today TDT got merged into one TDT.
				if (globalData.Version >= 5.0)
				{
					if (!globalData.bAnalyzerTaskSupport)
					{
						//This synchronous call will block until CollecterSvc has done summarizing
						//all of it's data. This will ensure we don't incomplete CollectorSvc data in our
						//Analyzer file.
						ESRVCollectorSummarize(DataDirectory, DtConfigInfo);
					}
				}


				// Returns false when the target drive lacks free space; nothing is then processed
				// or deleted.
				if (CopyCollectedData(DataDirectory, TargetDirectory, StartTime, EndTime))
				{
					try
					{
						IntervalMediumHelper(TargetDirectory, StartTime, EndTime, true, DtConfig, DtSysInfo);
					}
					catch (Exception e)
					{
						globalData.addmsg("Exception below Interval: " + e.ToString());
						CultureOps.SwitchToLocalCulture();
					}

					// Removes the copied inputs and also any *.TDT and *.plist files found in the
					// target directory.
					DeleteCollectedData(TargetDirectory);
				}
			}
			CultureOps.SwitchToLocalCulture();
		} // Interval()

		/// <summary>
		/// Helper function
		/// </summary>
		private void IntervalMediumHelper(string Directory, DateTime StartTime,
			DateTime EndTime,
			bool aggregate,
			dtConfigInfo DtConfig,
			dtSysInfo DtSysInfo)
		{
			// Copy DtConfig structure to dtConfigInfo structure
			DtConfigInfo.CopyConfigInfo(DtConfig);
			// The order matters: config and system info must be in place before IntervalHelper
			// reads them. Copying back afterwards passes flags and names changed during the run,
			// such as SaveDatForUpload = Request, on to the caller's object.
			MySysInfo.CopySysInfo(DtSysInfo);

			// Call main function to generate a report
			IntervalHelper(Directory, StartTime, EndTime, aggregate);

			// Copy DtConfig structure always to dtConfigInfo structure
			DtConfig.CopyConfigInfo(DtConfigInfo);
		}

		/// <summary>
		/// Reads the sample files of the interval, computes the statistics and writes the reports
		/// </summary>
		private void IntervalHelper(string Directory, DateTime StartTime, DateTime EndTime, bool aggregate)
		{
			// A start later than the end gives an empty result; the reverse order or equal times
			// go on.
			if (StartTime.CompareTo(EndTime) > 0)
			{
				_SampleIntervals = new SampleTime[0];
				return;
			}

			smgr sampleMgr = new smgr();
			// The overall span is taken from the first file's start and the last file's end, so
			// the list returned here is treated as being in time order.
			smgr.summary_t[] files = sampleMgr.samplefiles(Directory);
			if (files.Length == 0)
			{
				_SampleIntervals = new SampleTime[0];
				return;
			}

			db_inputs_data = new DB_LOADER();
			// Library ids start at 1 and follow the key file's order; e.g. libraries A and B get
			// ids 1 and 2, keyed by file name in inputlibraries_to_id_map.
			key_data = sampleMgr.readkeyfile_csv(Directory);
			if (key_data.Length > 0)
			{
				// Input libraries get ids starting at 1
				key_data[0].inputlibraries_to_id_map = new Dictionary<string, int>();
				int libraryId = 1;
				foreach (KeyValuePair<string, string> library in key_data[0].inputlibraries_to_version)
				{
					INPUT_LIBRARIES inputLibrary = new INPUT_LIBRARIES();
					inputLibrary.DYNAMIC = 0;
					inputLibrary.FILE_NAME = library.Key.ToString();
					inputLibrary.NAME = library.Key.ToString();
					inputLibrary.VERSION = library.Value.ToString();
					// Load and unload times are both stamped with the current UTC time.
					inputLibrary.LOAD_TIME_UTC = DateTime.UtcNow;
					inputLibrary.UNLOAD_TIME_UTC = DateTime.UtcNow;
					inputLibrary.GUID = Guid.NewGuid().ToString();
					inputLibrary.ID_INPUT_LIBRARY = libraryId;
					key_data[0].inputlibraries_to_id_map.Add(inputLibrary.FILE_NAME, libraryId);
					libraryId++;
					db_inputs_data.input_libraries.Add(inputLibrary);
				}

				// Inputs (counters) get ids starting at 1
				int inputId = 0;
				int inputLibraryId = 0;
				foreach (KeyValuePair<string, string> counter in key_data[0].inputs_to_counters)
				{
					INPUT input = new INPUT();
					input.INPUT_DESCRIPTION = counter.Value.ToString();
					input.INPUT_NAME = counter.Key.ToString();
					input.GUID = Guid.NewGuid().ToString();
					string inputName = counter.Key.ToString();
					// The library name is the part of the input name before "("; e.g. "LibA(x)"
					// gives "LibA". An input name without "(" makes IndexOf return -1, Substring
					// throws, and the run ends in the constructor's catch.
					string libraryName = inputName.Substring(0, inputName.IndexOf("("));
					// An input whose library is not in the map keeps the default library id.
					if (key_data[0].inputlibraries_to_id_map.TryGetValue(libraryName, out inputLibraryId))
						input.ID_INPUT_LIBRARY = inputLibraryId;
					input.INPUT_TYPE = 0;
					input.INDEX_IN_BLOB = 0;
					inputId++;
					// A repeated description keeps the id of its first occurrence in the map,
					// though every input still gets its own entry and id in the list.
					if (!key_data[0].counters_to_id_map.ContainsKey(input.INPUT_DESCRIPTION))
						key_data[0].counters_to_id_map.Add(input.INPUT_DESCRIPTION, inputId);
					input.ID_INPUT = inputId;
					input.ID_BLOB_INPUT = 0;
					db_inputs_data.inputs.Add(input);
				}
			}

			SampleTime filesTime = default(SampleTime);
			SampleTime requestedTime = default(SampleTime);
			filesTime.SetSampleTime(files[0].starttime, files[files.Length - 1].endtime);
			requestedTime.SetSampleTime(StartTime, EndTime);
			// If no file overlaps the request, the result is empty and no statistics are computed.
			if (requestedTime.Disjoint(filesTime))
			{
				_SampleIntervals = new SampleTime[0];
				return;
			}

			// Find the first and the last file that belong to the requested interval
			int firstFile, lastFile;
			// When the request covers all the files, every file is used and no search is needed.
			if (requestedTime.Contains(filesTime))
			{
				firstFile = 0;
				lastFile = files.Length - 1;
			}
			else
			{
				firstFile = 0;
				// Picks the first file that ends after the requested start. E.g. files 0:00–1:00
				// and 1:00–2:00 with a request from 1:30: file 0 ends at 1:00, which is not after
				// 1:30, so firstFile = 1.
				if (requestedTime.StartTime.CompareTo(filesTime.StartTime) > 0)
				{
					for (; firstFile < files.Length; firstFile++)
						if (requestedTime.StartTime.CompareTo(files[firstFile].endtime) < 0)
							break;
				}
				lastFile = files.Length - 1;
				// Walks back to the last file that starts before the requested end. With the same
				// files and a request ending at 1:00, file 1 starts at 1:00, which is not before
				// it, so lastFile = 0.
				if (requestedTime.EndTime.CompareTo(files[files.Length - 1].endtime) < 0)
				{
					for (; lastFile >= 0; lastFile--)
						if (requestedTime.EndTime.CompareTo(files[lastFile].starttime) > 0)
							break;
				}
			}

			// Zero or fewer files means the request fell into a gap between files.
			int nfiles = lastFile - firstFile + 1;
			if (nfiles <= 0)
			{
				_SampleIntervals = new SampleTime[0];
				return;
			}

			intervalstart = files[firstFile].starttime;
			// The interval starts at the first chosen file's start, even if the request starts
			// later, but its end is clipped to the requested end.
			if (EndTime > files[lastFile].endtime)
				intervalend = files[lastFile].endtime;
			else
				intervalend = EndTime;

			// Fresh lists and indexes for each run; the numbers are capacity hints only.
			filesamples = new List<filesamples_t>(nfiles);
			modhash = new Dictionary<string, int>(500);
			_Modules = new List<SampleModule>(500);
			prochash = new Dictionary<int, int>(100);
			_Processes = new List<SampleProcess>(100);
			ncores = 0;
			nsamples = 0;

			// The instance is not kept; it is given Directory and DtConfigInfo before any sample
			// file is read.
			new DtScpWifiConfigSetup(Directory, DtConfigInfo);
			if (globalData.Version >= 6.0)
			{
				FgndTimeTdtReader fgndReader = new FgndTimeTdtReader();
				fgndReports = fgndReader.ReadFile(DtConfigInfo);
			}

			SampleScanner sampleScanner = null;
			// The scanner exists only while bScanSamplesForSummary is on; IncorporateSampleFile
			// uses it under the same flag.
			if (globalData.bScanSamplesForSummary)
				sampleScanner = new SampleScanner(Directory + "\\UpldReports", MySysInfo, StartTime, EndTime, "Samples", globalData.messages);

			for (int f = firstFile; f <= lastFile; f++)
			{
				// Raw files are read first so that ComputeInvocations below sees sample intervals
				// from raw files only. Summary files are merged afterwards.
				if (!files[f].is_summary_file)
					IncorporateSampleFile(files[f], aggregate, ref sampleScanner);
			}

			if (globalData.db_loader_enable)
				db_inputs_data.Insert_db_inputs(Directory);

			if (globalData.bScanSamplesForSummary)
				sampleScanner.CloseEventDetector();

			// The first build of _SampleIntervals, from the raw files only, as input to
			// ComputeInvocations.
			nfiles = filesamples.Count;
			_SampleIntervals = new SampleTime[nfiles];
			for (int f = 0; f < nfiles; f++)
			{
				_SampleIntervals[f].pathname = filesamples[f].path;
				_SampleIntervals[f].file_is_summary = filesamples[f].file_is_summary;
				_SampleIntervals[f].SetSampleTime(filesamples[f].starttime, filesamples[f].endtime);
			}

			for (int p = 0; p < _Processes.Count; p++)
				_Processes[p].ComputeInvocations(_SampleIntervals);

			// Summary files bring pre-merged modules, processes and statistics, plus an
			// empty-sample entry in filesamples.
			for (int f = firstFile; f <= lastFile; f++)
			{
				if (files[f].is_summary_file)
					IncorporateSummaryFile(files[f]);
			}

			nfiles = filesamples.Count;
			_SampleIntervals = new SampleTime[nfiles];
			// If every file failed to load, the method returns here with the statistics left at
			// their defaults.
			if (nfiles == 0)
				return;

			// Sorting by start time puts summary and raw entries in time order for the passes
			// below.
			filesamples.Sort(new mycomparer1());
			for (int f = 0; f < nfiles; f++)
			{
				_SampleIntervals[f].pathname = filesamples[f].path;
				_SampleIntervals[f].file_is_summary = filesamples[f].file_is_summary;
				_SampleIntervals[f].SetSampleTime(filesamples[f].starttime, filesamples[f].endtime);
			}

			// Math.Max against 0 simply takes globalData.ncores when no file reported a core
			// count.
			if (ncores == 0)
				ncores = Math.Max(ncores, globalData.ncores);
			globalData.ncores = ncores;

			globalData.addmsg("Info: read " + nfiles.ToString() + " files, " + nsamples.ToString() + " samples, "
				+ ncores.ToString() + " cores, Starttime: " + _SampleIntervals[0].StartTime.ToString()
				+ " Endtime: " + _SampleIntervals[nfiles - 1].EndTime.ToString());

			// Per-day C- and P-state summaries are built only when TDT saving is on; SaveSummaries
			// below writes them.
			if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
				CPSum.ComputeSummaries(filesamples);

			// Bandwidths of disk and network
			CtrData[] rateCtrs = new CtrData[] { new CtrData(ctrDisk), new CtrData(ctrNet) };
			ComputeRateCounters rateCounters = new ComputeRateCounters(filesamples, rateCtrs, 3);
			rateCounters.docompute();
			_Statistics.MergeDisk(rateCtrs[0].divisor, rateCtrs[0].confidence, rateCtrs[0].maxval);
			_Statistics.MergeNet(rateCtrs[1].divisor, rateCtrs[1].confidence, rateCtrs[1].maxval);
			// Adds up the ctrDuration of every sample, counted only in the first rate pass.
			_Statistics.MergeRealTime(rateCounters.RealTime);

			// Process IO rates and busy process samples
			ComputeProcIO procIO = new ComputeProcIO(ctrDisk, ctrNet);
			// The largest per-process read+write rate over all samples, merged as a maximum with
			// any rate from summary files.
			procIO.isamples(filesamples);
			_Statistics.MergeIORate(procIO.MaxIORate);

			// Uses the merged maximum IO rate as the scale for marking each process sample busy or
			// idle.
			MarkProcSamples markProcs = new MarkProcSamples(_Statistics.MaxProcIORate, _Processes, ncores);
			markProcs.isamples(filesamples);

			// Background load from system processes
			double systemTime = 0.0;
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processSystem)
					systemTime += proc.ProcessorTime;
			}
			foreach (SampleProcess proc in _Processes)
			{
				// Processes that were never marked busy or idle by MarkProcSamples become
				// processIgnore.
				if (proc.Nidle == 0 && proc.Nbusy == 0)
					proc.SetProcessType(processType.processIgnore);
			}
			// Load = system time / (real time × cores); e.g. 360 s over 3600 s on 4 cores gives
			// 0.025. MergeLoad keeps the larger of this and any summary-file load, and the next
			// lines cap it at 1.0.
			_Statistics.MergeLoad(systemTime / (_Statistics.RealTime * ncores));
			if (_Statistics.BackgroundLoad > 1.0)
				_Statistics.BackgroundLoad = 1.0;

			// Busy and idle times
			CtrData[] timeCtrs = new CtrData[3];
			rateCtrs.CopyTo(timeCtrs, 0);
			timeCtrs[0].cutoff = BusyCutoff;
			timeCtrs[1].cutoff = BusyCutoff;
			timeCtrs[2].ctr = ctrProc;
			timeCtrs[2].confidence = 3;
			timeCtrs[2].divisor = 100.0;
			timeCtrs[2].cutoff = 0.9 * (1.0 - _Statistics.BackgroundLoad);
			if (timeCtrs[2].cutoff <= 0.0)
				timeCtrs[2].cutoff = 0.01;
			ComputeTimes times = new ComputeTimes(timeCtrs);
			times.isamples(filesamples);
			// The arguments are busy, idle, network, disk, processor, so timeCtrs[1] (network)
			// comes before timeCtrs[0] (disk).
			_Statistics.MergeSampleTimes(times.BusyTime, times.IdleTime, timeCtrs[1].busy, timeCtrs[0].busy, timeCtrs[2].busy);

			string sampleDir = sampleMgr.directory;
			// Without a sample directory no report is written, and all names become UnknownName.
			if (sampleDir == null || !new DirectoryInfo(sampleDir).Exists)
			{
				DtConfigInfo.SetAllFileNamesUnknown();
				return;
			}

			try
			{
				// Refreshes the foreground report before the process summary is saved from what
				// procSmryMgr gathered.
				if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
				{
					if (globalData.Version >= 5.0)
					{
						FgndTimeTdtReader fgndReader = new FgndTimeTdtReader();
						fgndReports = fgndReader.ReadFile(DtConfigInfo);
					}
					procSmryMgr.saveProcessSummary(sampleDir, MySysInfo, fgndReports, DtConfigInfo);
				}

				if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
					CPSum.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, intervalend);

				if (globalData.Version >= 5.0)
				{
					if (DtConfigInfo.SaveV5TdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
					{
						// The Wi‑Fi summary ends at the last Wi‑Fi sample time rather than
						// intervalend; a time past intervalend is only logged.
						DateTime lastSampleTime = wifiSummary.ComputeSummaries(filesamples, DtConfigInfo);
						if (lastSampleTime > intervalend)
							globalData.addmsg("Actual file sample came after interval end" + lastSampleTime + ", " + intervalend);
						wifiSummary.SaveSummaries(DtConfigInfo, MySysInfo, intervalstart, lastSampleTime);
					}
				}

				// Before version 6 the tree report is built, and its start and end times are
				// handed to the user report writer.
				if (globalData.Version < 6.0)
				{
					DateTime reportStart = DateTime.Now;
					new BuildDtreeReport(DtConfigInfo, MySysInfo, filesamples, intervalstart, intervalend, _Processes);
					DateTime reportEnd = DateTime.Now;
					DtreeUserReptWriter userReptWriter = new DtreeUserReptWriter(DtConfigInfo);
					userReptWriter.WriteDtreeUserRept(DtConfigInfo, MySysInfo, reportStart, reportEnd);
				}
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
				globalData.addmsg("   " + e.ToString());
				// Unless the flag is NoGrant, every message gathered so far is written to log.txt
				// in the upload directory. The flag is then set to Request, and that value reaches
				// the caller through IntervalMediumHelper.
				if (DtConfigInfo.SaveDatForUpload != dtConfigInfo.SaveDatForUploadFlag.NoGrant)
				{
					// Save the messages for upload
					StreamWriter logFile = null;
					try
					{
						logFile = File.CreateText(DtConfigInfo.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + "\\log.txt");
						foreach (string msg in globalData.messages)
							logFile.WriteLine(msg);
						logFile.Close();
					}
					catch (Exception e2)
					{
						globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
						globalData.addmsg("   " + e2.ToString());
					}
					finally
					{
						if (logFile != null)
						{
							try
							{
								// Calling Close again on a closed StreamWriter is allowed. This
								// call covers the case where a WriteLine threw before the first
								// Close.
								logFile.Close();
							}
							catch (Exception e3)
							{
								globalData.addmsg("Warning: Top-Level Exception caught in Analyzer:");
								globalData.addmsg("   " + e3.ToString());
							}
						}
					}
					DtConfigInfo.SaveDatForUpload = dtConfigInfo.SaveDatForUploadFlag.Request;
				}
			}
		} // IntervalHelper()

		/// <summary>
		/// CStateData: Class to hold all C, P state data for various dates
		/// </summary>
		public class CStateData : IComparable<CStateData>
		{
            /// <summary>
            /// One record per (date, instance, state): a running sum and count of percentage
            /// samples and a 10-bucket histogram. Only the date part is used, so a record covers
            /// one calendar day.
            /// </summary>
            internal DateTime _Date;
			public DateTime Date { get { return _Date; } }
            internal string _InstanceName;
			public string InstanceName { get { return _InstanceName; } }
			internal cpstateTypes _State;
			public cpstateTypes State { get { return _State; } }
            internal double _Sum;
			public double Sum { get { return _Sum; } }
            internal double[] _HistArr;
			public double [] HistArr { get { return _HistArr; } }
            internal int _HistSz;
            internal int _HistMod;
            internal double _nrSamples;
			public double nrSamples { get { return _nrSamples; } }

			/// <summary>
			/// Orders by date, then instance name, then the state's enum order. CPStateSummary
			/// sorts with this, so the report rows come out grouped by day.
			/// </summary>
			public int CompareTo(CStateData other)
			{
				if (_Date != other.Date)
					return _Date.CompareTo(other.Date);
				else if (_InstanceName != other.InstanceName)
					return _InstanceName.CompareTo(other.InstanceName);
				else if (_State != other.State)
					return _State.CompareTo(other.State);
				else
					return 0; // They are equal
			}

            public CStateData()
            {
                _Date = DateTime.MinValue;
                _InstanceName = "";
                _State = cpstateTypes.cpUnknown;
                _Sum = 0.0;
				_nrSamples = 0.0;
                _HistSz = 10;
                // 100 / 10 = 10, so each histogram bucket covers ten percentage points.
                _HistMod = (100 / _HistSz);
                _HistArr = new double[_HistSz];
                for (int i = 0; i < _HistArr.Length; i++) _HistArr[i] = 0.0;
            }
			public CStateData(DateTime SummaryDate, string Name, cpstateTypes cpType)
            {
				_Date = SummaryDate;
                _InstanceName = Name;
                _State = cpType;
                _Sum = 0.0;
				_nrSamples = 0.0;
                _HistSz = 10;
                _HistMod = (100 / _HistSz);
                _HistArr = new double[_HistSz];
                for (int i = 0; i < _HistArr.Length; i++) _HistArr[i] = 0.0;
            }
			public void AddSample(double val)
			{
				_Sum += val;
				_nrSamples += 1.0;
				// E.g. 37.5 → (int)37.5 = 37 → 37 / 10 = 3, so it counts in bucket 3. Values of
				// 100 or more go to the last bucket, 9, and negative values go to bucket 0.
				int index = (int)val / _HistMod;
				if (val >= 100.0) index = _HistArr.Length-1;
				if (val < 0.0) index = 0;
				if (index < 0 || index >= _HistArr.Length)
					globalData.addmsg("Warning: CState:AddSample: Invalid Hist Index. Ignoring. val=" + val + " index=" + index );
				else
					_HistArr[index] += 1.0;
			}
		} // CStateData


        /// <summary>
        /// P-state histogram for one date and instance: a list of distinct frequency readings, each
        /// with its sample count.
        /// </summary>
        internal class PStateHistNode : System.IComparable<PStateHistNode>
        {
            internal class pstatenode : System.IComparable<pstatenode>
            {
                private double _PState;
                public double PState { get { return _PState; } }
                private double _nrSamples;
                public double nrSamples { get { return _nrSamples; } }

                /// <summary>
                /// Compares by frequency value only, so sorting PNodes puts the readings in
                /// ascending order.
                /// </summary>
                public int CompareTo(pstatenode other)
                {
                    return _PState.CompareTo(other.PState);
                }

                public pstatenode()
                {
                    _PState = 0.0;
                    _nrSamples = 0.0;
                }
                public pstatenode(double p)
                {
                    _PState = p;
                    _nrSamples = 0;
                }
                public void AddSample()
                {
                    _nrSamples += 1.0;
                }
            }

            internal DateTime _Date;
            public DateTime Date { get { return _Date; } }
            internal string _InstanceName;
            public string InstanceName { get { return _InstanceName; } }
            internal Interval.cpstateTypes _State;
            public Interval.cpstateTypes State { get { return _State; } }
            internal List<pstatenode> _PNodes;
            public List<pstatenode> PNodes { get { return _PNodes; } }

            public int CompareTo(PStateHistNode other)
            {
                if (_Date != other.Date)
                    return _Date.CompareTo(other.Date);
                else if (_InstanceName != other.InstanceName)
                    return _InstanceName.CompareTo(other.InstanceName);
                else if (_State != other.State)
                    return _State.CompareTo(other.State);
                else
                    return 0; // They are equal
            }
            public PStateHistNode()
            {
                _Date = DateTime.MinValue;
                _InstanceName = "";
                _State = cpstateTypes.cpUnknown;
                _PNodes = null;
            }
            public PStateHistNode(DateTime pdatetime, string instance, Interval.cpstateTypes cpT)
            {
                // Only cpP is accepted; any other type is logged and throws.
                if (cpT != Interval.cpstateTypes.cpP)  // C, S States not allowed
                {
                    globalData.addmsg("PStateHistNode: Invalid State Type.");
                    throw new Exception("PStateHistNode: Invalid State type.");
                }
                _Date = pdatetime;
                _InstanceName = instance;
                _State = cpT;
                _PNodes = new List<pstatenode>();
            }
            public PStateHistNode(DateTime pdatetime, string instance, double pname)
            {
                pstatenode psn = new pstatenode(pname);
                _Date = pdatetime;
                _InstanceName = instance;
                _PNodes = new List<pstatenode>();
                _PNodes.Add(psn);
            }
            /// <summary>
            /// Samples whose date or instance differ from the node's are logged and dropped.
            /// Otherwise the node with exactly this frequency (double equality) is found or added,
            /// and its count goes up by one.
            /// </summary>
            public void AddSample(DateTime SampleDate, string instance, double pname)
            {
                pstatenode psn;

                if (SampleDate != _Date)
                {
                    globalData.addmsg("Warning: PState:AddSample: Invalid Sample Date. Ignoring.");
                    return;
                }
                if (instance != _InstanceName)
                {
                    globalData.addmsg("Warning: PState:AddSample: Invalid Instance Name. Ignoring.");
                    return;
                }
                if (_PNodes == null) _PNodes = new List<pstatenode>();
                psn = _PNodes.Find(q => (q.PState == pname));
                if (psn == null)
                {
                    psn = new pstatenode(pname);
                    _PNodes.Add(psn);
                }
                psn.AddSample();
            } //AddSample
            /// <summary>
            /// Returns 0 for a frequency never seen on this date and instance.
            /// </summary>
            public double getNrSamples(double pstate_val)
            {
                pstatenode psn = _PNodes.Find(u => (u.PState == pstate_val));
                if (psn == null) return 0.0;
                else return psn.nrSamples;
            }
            /// <summary>
            /// Returns the matching stored frequency, or 0.0 when none exists; SaveSummaries treats
            /// 0.0 as absent.
            /// </summary>
            public double getPStateVal(double pstate_val)
            {
                pstatenode psn = _PNodes.Find(v => (v.PState == pstate_val));
                if (psn == null) return 0.0;
                else return psn.PState;
            }
        } // PStateHistNode



        // One summary described by: ESRV Computed c1, c2, c3 for each instance occuring at same time datetime
        public class c1c2c3samples
        {
            /// <summary>
            /// c1c2c3samples gathers the C1, C2 and C3 readings of one timestamp across instances,
            /// so that C0 can be derived once all three are known. Each c1c2c3internal holds one
            /// instance's three readings.
            /// </summary>
            public class c1c2c3internal
            {
                public string InstanceName;
                public int nrC;
                public double C1val;
                public double C2val;
                public double C3val;

                public c1c2c3internal()
                {
                    InstanceName = "";
                    nrC = 0;
                    // -1.0 marks a state not yet seen. Only the first value per state is kept, and
                    // nrC counts distinct states seen, reaching 3 when the set is complete.
                    C1val = -1.0;
                    C2val = -1.0;
                    C3val = -1.0;
                }
                public c1c2c3internal(string inst)
                {
                    InstanceName = inst;
                    nrC = 0;
                    C1val = -1.0;
                    C2val = -1.0;
                    C3val = -1.0;
                }
                public void AddSample(string inst, cpstateTypes state, double val)
                {
                    if (inst != InstanceName) return;
                    if (state == cpstateTypes.cpC1 && C1val == -1.0)
                    {
                        C1val = val;
                        nrC++;
                    }
                    if (state == cpstateTypes.cpC2 && C2val == -1.0)
                    {
                        C2val = val;
                        nrC++;
                    }
                    if (state == cpstateTypes.cpC3 && C3val == -1.0)
                    {
                        C3val = val;
                        nrC++;
                    }
                }
            } // c1c2c3internal

            /// <summary>
            /// 0 until the first sample fixes SampleDatetime; Clear sets it back to 0.
            /// </summary>
            private int Valid;
            public DateTime SampleDatetime;
            public List<c1c2c3internal> S;


            public c1c2c3samples()
            {
                Valid = 0;
                SampleDatetime = DateTime.MinValue;
                S = new List<c1c2c3internal>();
            }

            /// <summary>
            /// Returns 0 when the timestamp differs from the one being collected, and the sample is
            /// not stored. It returns 1 when the sample is stored but some instance still lacks a
            /// state, and 2 when every instance has all three. E.g. a single instance "0" given C1
            /// and C2 returns 1, and C3 then returns 2.
            /// </summary>
            public int AddCSample(DateTime date, string inst, Interval.cpstateTypes state, double value)
            {
                //timestamp filter
                if (Valid == 1)
                {
                    if (SampleDatetime != date) return 0;
                }

                if (Valid == 0)
                {
                    Valid = 1;
                    SampleDatetime = date;
                }

                //find or add instance node
                c1c2c3internal c = S.Find(cst => (cst.InstanceName == inst));
                if (c == null)
                {
                    c = new c1c2c3internal(inst);
                    S.Add(c);
                }

                c.AddSample(inst, state, value);

                //check if all three are present. if so return 2, else 1
                int allpresent = 1;
                // Only instances already added are checked, so an instance whose C values have not
                // arrived yet does not hold back a 2.
                for (int i = 0; i < S.Count; i++)
                {
                    if (S[i].nrC != 3)
                    {
                        allpresent = 0;
                        break;
                    }
                }

                if (allpresent == 1) return 2; else return 1;
            } //AddCSample

            public void Clear()
            {
                Valid = 0;
                SampleDatetime = DateTime.MinValue;
                if (S != null)
                    S.Clear();
            }

        } // c1c2c3samples

		/// <summary>
		/// Accumulates per-day C-state averages and P-state histograms from every raw sample's
		/// cpstates_ctrvals. It also collects sorted lists of instance names and distinct P values,
		/// which SaveSummaries uses as rows and columns.
		/// </summary>
		public class CPStateSummary
		{
			internal List<CStateData> CData;
			internal List<PStateHistNode> PData;
			internal List<string> C_InstanceNames;
			internal List<double> P_States;
			internal List<string> P_InstanceNames;
			/// <summary>
			/// Must equal CStateData's histogram size (both 10), because the header writes CHistSz
			/// columns while each row writes HistArr.Length values.
			/// </summary>
			internal int CHistSz;

            public CPStateSummary()
			{
				CData = new List<CStateData>();
				PData = new List<PStateHistNode>();
				C_InstanceNames = new List<string>();
				P_States = new List<double>();
				P_InstanceNames = new List<string>();
				CHistSz = 10;
			}

			/// <summary>
			/// ComputeSummaries(: 
			/// Unified iterator(sample_t) to compute C, S, P states
			/// Compute, Sort
			/// </summary>
			internal void ComputeSummaries(List<filesamples_t> filesamples)
			{
				// Summary files are skipped because their entries carry no samples.
				c1c2c3samples S123 = new c1c2c3samples();

				S123.Clear();
				int cntSmryFiles = filesamples.Count;
				for (int F = 0; F < cntSmryFiles; F++)
				{
					if (filesamples[F].file_is_summary == true)
					{
						continue;
					}

					for (int S = 0; S < filesamples[F].samples.Count; S++)
					{
						Sample curSample = filesamples[F].samples[S];
						// Timestamps are seconds from the file start. Dropping the time of day
						// pools all samples of one calendar day into one record.
						DateTime sampleDateTime = filesamples[F].starttime.AddSeconds(curSample.timestamp);
						DateTime summaryDate = sampleDateTime.Date;

						if (curSample.cpstates_ctrvals == null)
							continue;

						foreach(cpstate_ctrSample _cpctr in curSample.cpstates_ctrvals)
						{
							CStateData csd;
							PStateHistNode psh;
							switch (_cpctr.cpType)
							{
								case Interval.cpstateTypes.cpBusy:
								case Interval.cpstateTypes.cpIdle:
								case Interval.cpstateTypes.cpC1:
								case Interval.cpstateTypes.cpC2:
								case Interval.cpstateTypes.cpC3:
									if (CData == null) CData = new List<CStateData>();
									csd = CData.Find(x => ((x.Date == summaryDate) &&
												  (x.InstanceName == _cpctr.cpInstance) &&
												  (x.State == _cpctr.cpType)
									));
									if (csd == null)
									{
										csd = new CStateData(summaryDate, _cpctr.cpInstance, _cpctr.cpType);
										CData.Add(csd);
									}
									csd.AddSample(_cpctr.val);
									if (C_InstanceNames.Contains(_cpctr.cpInstance) == false)
										C_InstanceNames.Add(_cpctr.cpInstance);

									if (_cpctr.cpType == cpstateTypes.cpC1 ||
										_cpctr.cpType == cpstateTypes.cpC2 ||
										_cpctr.cpType == cpstateTypes.cpC3)
									{
										// A result of 0 means the timestamp moved on. The
										// collector is cleared, and the sample that caused it is
										// not re-added, so collecting resumes with the next C
										// sample.
										int res = S123.AddCSample(sampleDateTime, _cpctr.cpInstance, _cpctr.cpType, _cpctr.val);
										if (res == 0)
										{
											S123.Clear();
										}
										else if (res == 2)
										{
											for (int lidx = 0; lidx < S123.S.Count; lidx++)
											{
												// C0 = 100 − (C1 + C2 + C3); e.g. 10 + 20 + 30 gives
												// C0 = 40, stored under cpC0 for that day and
												// instance.
												double _c0 = 100.0 - (S123.S[lidx].C1val + S123.S[lidx].C2val + S123.S[lidx].C3val);
												if (CData == null) CData = new List<CStateData>();
												csd = CData.Find(x => ((x.Date == S123.SampleDatetime.Date) &&
															  (x.InstanceName == S123.S[lidx].InstanceName) &&
															  (x.State == cpstateTypes.cpC0)
												));
												if (csd == null)
												{
													csd = new CStateData(S123.SampleDatetime.Date, S123.S[lidx].InstanceName, cpstateTypes.cpC0);
													CData.Add(csd);
												}
												csd.AddSample(_c0);
												if (C_InstanceNames.Contains(_cpctr.cpInstance) == false)
													C_InstanceNames.Add(_cpctr.cpInstance);
											}
											S123.Clear();
										}
									}
									break;

							   case Interval.cpstateTypes.cpP:
									if (PData == null) PData = new List<PStateHistNode>();
									psh = PData.Find(x => ((x.Date == summaryDate) &&
												  (x.InstanceName == _cpctr.cpInstance) 
									));
									if (psh == null)
									{
										psh = new PStateHistNode(summaryDate, _cpctr.cpInstance, _cpctr.cpType);
										PData.Add(psh);
									}
									// The counter value is the frequency reading, and it is also
									// the histogram key.
									psh.AddSample(summaryDate, _cpctr.cpInstance, _cpctr.val);
									if (P_InstanceNames.Contains(_cpctr.cpInstance) == false)
										P_InstanceNames.Add(_cpctr.cpInstance);
									if (P_States.Contains(_cpctr.val) == false)
										P_States.Add(_cpctr.val);
									break;
								default:
									break;
							}
						} // For through all ctrvals
					}
				} //For all files

				//Sort the arrays
				C_InstanceNames.Sort();
				P_InstanceNames.Sort();
				P_States.Sort();
				CData.Sort();
				PData.Sort();

				for (int i = 0; i < PData.Count; i++)
				{
					PData[i].PNodes.Sort();
				}
			} //ComputeSummaries

			/// <summary>
			/// Save Summaries
			/// </summary>
			public void SaveSummaries(dtConfigInfo DtConfig, dtSysInfo MySysInfo,
				DateTime RequestedIntervalStart, DateTime RequestedIntervalEnd)
			{
				// Appends [VersionDate], [Header], [CStateAverages], [PStateHistograms] and
				// [SStatesEvents] sections to DirName\SCPStatesFileName. When SaveTdtForUpload is
				// Yes, the file is then moved into the upload directory. Errors are logged and
				// never thrown.
				string CFile;
				StreamWriter sw = null;
				int i, j;
				CFile = DtConfig.DirName + @"\" + DtConfig.SCPStatesFileName;

				try
				{

					// Append the C, P, state summaries to the t8x file and move to upload dir.
					sw = new StreamWriter(new FileStream(CFile, FileMode.Append, FileAccess.Write), Encoding.UTF8);

					sw.WriteLine("[VersionDate]");
					sw.WriteLine("{0}", DtConfig.VersionDate.ToString(Interval.AnalyzerStandardDateTimeFormat));

					sw.WriteLine("[Header]");
					sw.WriteLine("{0},{1},{2},{3},{4}",
						"Num", "Model", "MaxClockSpeed", "IntervalStart", "IntervalEnd");
					sw.WriteLine("{0},{1},{2},{3},{4}",
						MySysInfo.SerialNum, MySysInfo.Model, MySysInfo.MaxClockSpeed,
						RequestedIntervalStart.ToString(Interval.AnalyzerStandardDateTimeFormat),
						RequestedIntervalEnd.ToString(Interval.AnalyzerStandardDateTimeFormat));

					sw.WriteLine("[CStateAverages]");
					// Header row: Date, Instance, State, nrSamples, Average, then nrS0 … nrS9 for
					// the histogram buckets.
					sw.Write("{0},{1},{2},{3},{4}", "Date", "Instance", "State", "nrSamples", "Average");
					for (i = 0; i < CHistSz; i++)
						sw.Write(",{0}{1}", "nrS", i);
					sw.WriteLine();
					for (i = 0; i < CData.Count; i++)
					{
						sw.Write("{0},{1},{2},{3},{4}",
							CData[i].Date.ToString("MM/dd/yyyy"),
							CData[i].InstanceName,
							CData[i].State,
							CData[i].nrSamples,
							(CData[i].Sum / CData[i].nrSamples));
						for (j = 0; j < CData[i].HistArr.Length; j++)
							sw.Write(",{0}", CData[i].HistArr[j]);
						sw.WriteLine();
					}

					#region P_State_Summary
					int nbuckets = 30;						// Number of P_State Histogram Buckets for display.
					int MaxClockSpeed;
					double lowbound, highbound;

					// A non-numeric clock speed such as "unknown" makes Convert.ToInt32 throw. The
					// outer catch then leaves the C-state section written but no P or S section.
					MaxClockSpeed = System.Convert.ToInt32(MySysInfo.MaxClockSpeed);

					// With 30 or fewer distinct frequencies, each one is its own column: the
					// header writes "value,value" pairs, and each row writes "value,count".
					if (P_States.Count <= nbuckets)
					{
						// Number of P_State samples less than max allowed buckets, print them all
						sw.WriteLine("[PStateHistograms]");
						sw.Write("{0},{1},{2}", "Date", "Instance", "State");
						for (i = 0; i < P_States.Count; i++)
							sw.Write(",{0},{1}", P_States[i], P_States[i]);
						sw.WriteLine();
						for (i = 0; i < PData.Count; i++)
						{
							sw.Write("{0},{1},{2}", PData[i].Date.ToString("MM/dd/yyyy"),
								PData[i].InstanceName, PData[i].State);
							for (j = 0; j < P_States.Count; j++)
							{
								double val = PData[i].getNrSamples(P_States[j]);
								double v = PData[i].getPStateVal(P_States[j]);
								// v is 0.0 when the node is missing, and the count is then written
								// as 0; a reading that is itself 0 also shows 0.
								if (v != 0.0 && v != P_States[j])
								{
									globalData.addmsg("Warning: P_STATE value mismatch ignoring");	
									val = 0.0; // truly inconcievable, but defend against future changes in the collected data.
								}
								if(v == 0.0) val = 0.0;
								sw.Write(",{0},{1}", P_States[j], val);
							}
							sw.WriteLine();
						}

					}
					else
					{
						// Too many buckets, so optimize to print exactly how many wanted
						// This case is what we'd expect
						// Garbage logged would indicate issues, but not serious ones.
						lowbound = P_States[0];
						highbound = (double)MaxClockSpeed;
						if (highbound > P_States[(P_States.Count - 1)]) highbound = P_States[(P_States.Count - 1)];
						int incl = 0;				// Number of inclusive P_States
						int bucket_sz = 1;			// There will be at least as many buckets as they are, but we can have more
						for (i = 0; i < P_States.Count; i++)
						{
							if (P_States[i] > lowbound && P_States[i] < highbound)
								incl++;
						}
						if (incl > (nbuckets-3))
						{
							bucket_sz = incl / (nbuckets - 3);
						}
 						sw.WriteLine("[PStateHistograms]");
						sw.Write("{0},{1},{2}", "Date", "Instance", "State");
						for (i = 0; i < P_States.Count; i++)		// i is bucket
						{
							if (P_States[i] == lowbound || P_States[i] == highbound)
								sw.Write(",{0},{1}", P_States[i], P_States[i]);
							else if (P_States[i] < highbound)	// No point going higher than highbound. 
							{
								// Column i opens a bucket when (i − 1) is a multiple of bucket_sz;
								// with a width of 2, columns 1, 3, 5 … open buckets. The first
								// value above highbound writes one final column labelled with the
								// maximum and ends the header.
								if (((i-1) % bucket_sz) == 0)
									sw.Write(",{0},{1}", P_States[i], P_States[i]);
							}
							else
							{
								sw.Write(",{0},{1}", P_States[(P_States.Count-1)], P_States[(P_States.Count-1)]);	// Export the top value(Max value, not just the top bucket)
								break;
							}
						}
						sw.WriteLine();
						for (i = 0; i < PData.Count; i++)
						{
							sw.Write("{0},{1},{2}", PData[i].Date.ToString("MM/dd/yyyy"),
															PData[i].InstanceName, PData[i].State);
							// In each row, low_nr adds up the counts of the open bucket and
							// high_nr is its label, the value that opened it. A bucket is written
							// when the next one opens, when highbound is reached, or after the
							// loop. last_bdry stops the same label from being written twice.
							double low_nr = 0.0;
							double high_nr = 0.0;
							double last_bdry = 0.0;
							for (j = 0; j < P_States.Count; j++)
							{
								double val = PData[i].getNrSamples(P_States[j]);
								double v = PData[i].getPStateVal(P_States[j]);
								if (v != 0.0 && v != P_States[j])
								{
									globalData.addmsg("Warning: P_STATE value mismatch ignoring");	
									val = 0.0; // truly inconcievable, but defend against future changes in the collected data.
								}
								if(v == 0.0) val = 0.0;

								if (P_States[j] == lowbound) sw.Write(",{0},{1}", P_States[j], val);
								else if (P_States[j] < highbound)									// Not out of bounds
								{
									if (((j-1) % bucket_sz) == 0)
									{
										if (last_bdry != high_nr)
										{
											sw.Write(",{0},{1}", high_nr, low_nr);
											last_bdry = high_nr;
										}
										low_nr = val;
										high_nr = P_States[j];
									}
									else  low_nr += val;
								}
								else if (P_States[j] == highbound)
								{
									if (last_bdry != high_nr)
									{
										sw.Write(",{0},{1}", high_nr, low_nr);
										last_bdry = high_nr;
									}
									sw.Write(",{0},{1}", P_States[j], val);
								}
								else
								{
									// Above highbound: if the open bucket was already written,
									// counting starts afresh; otherwise the counts keep adding.
									// Either way the label moves to this value.
									if (last_bdry == high_nr) low_nr = val;	// We moved past high										
									else low_nr += val;						// This is the first case>highbound
									high_nr = P_States[j];					// move the high value forward
								}

							} // for j through all P_States
							if (last_bdry != high_nr)
							{
								sw.Write(",{0},{1}", high_nr, low_nr);
							}
							sw.WriteLine();
						} // for all Instances
					} //else P_State
					#endregion P_State_Summary
					// sstates.sdt in DirName is copied line by line under [SStatesEvents]. If the
					// file is missing, only a warning is logged, but the section header has
					// already been written.
					string SStates_TDT = DtConfig.DirName + @"\" + @"sstates.sdt";
					try
					{
						sw.WriteLine("[SStatesEvents]");
						StreamReader myStream = File.OpenText(SStates_TDT);
						if (myStream != null)
						{
							string stemp = "";
							while ((stemp = myStream.ReadLine()) != null)
							{
								sw.WriteLine(stemp);
							}
							myStream.Close();
						}
					}
					catch (Exception e1)
					{
						globalData.addmsg("Warning: Exception while appending S-State summary. Src: <" + CFile + ">; Dst:<" + SStates_TDT + ">: " + e1.Message);
					}
					// sw is closed here and again in finally; closing a closed StreamWriter again
					// does nothing.
					sw.Close();
				}
				catch (Exception e)
				{
					globalData.addmsg("Warning: Exception writing S, C, P States Summary to file: <" + CFile + ">. Exception: <" + e.Message + ">.");
					
				}
				finally
				{
					if (sw != null)
					{
						try
						{
							sw.Close();
						}
						catch (Exception e)
						{
							globalData.addmsg("Warning: Exception in closing S, C, P States Summary file: <" + CFile + ">. Exception: <" + e.Message + ">.");
						}
					}
				}

				// Move the file to Upload dir. But first create the Upload dir if it doesn't exist - Added 050910
				if (DtConfig.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
				{
					try
					{
						DirectoryInfo di = new DirectoryInfo(DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR);
						if (!di.Exists) di.Create();
						// File.Move does not overwrite, so an existing file of that name in the
						// upload directory makes it throw, and that is only logged.
						File.Move(CFile, DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + @"\" + DtConfig.SCPStatesFileName);
					}
					catch (Exception e)
					{
						globalData.addmsg("Warning: Exception copying S, C, P States Summary file: <" + CFile + "> to file: <"
								+ DtConfig.DirName + DtScpWifiConfigSetup.UPLOAD_DIR + @"\" + DtConfig.SCPStatesFileName
								+ ">. Exception: <" + e.Message + ">.");
					}
				}

			} //SaveSummaries()
		} // CPStateSummary
		
		#region ESRV_EventHandler_Section

		/// <summary>
		/// Asks the local collector services to summarize their data: first the system instance, at
		/// the port read from the registry, then each user instance listed as a registry subkey. It
		/// then waits for the expected file types to appear. Failures and timeouts are logged,
		/// never thrown.
		/// </summary>
		public static void ESRVCollectorSummarize(string Directory, dtConfigInfo DTConfigInfo)
		{
			//defect 425316 - Active Share TDT and Today TDT got merged into one TDT.
			if (globalData.Version >= 5.0)
			{
				// If the config has asked for SaveTdtForUpload then TDT parse from XML
				if (DTConfigInfo.SaveV5TdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
				{
					// Summarize the data with MT
					CollectorInterface ci = new CollectorInterface();
					EsrvRegistryReader er = new EsrvRegistryReader();
					CollectorStatusObject cso = new CollectorStatusObject(er);
					cso.cmdArgs = "--device_control SUMMARIZE --address 127.0.0.1 --port " + er.ExtractPort();
					if (!ci.RequestESRVCommand(ref cso))
						globalData.addmsg("Warning: Esrv interface requesting summarize failed. Code=" + cso.exitCode);

					//Now request summarize in all User's instances of esrv running on the system
					CollectorStatusObject ucso = new CollectorStatusObject(er);
					// The same status object is reused for every user port; cmdArgs is rewritten
					// before each request.
					ucso.ports = ci.GetRegistrySubKeys();
					foreach (string port in ucso.ports)
					{
						ucso.cmdArgs = "--device_control SUMMARIZE --address 127.0.0.1 --port " + port;
						if (!ci.RequestESRVCommand(ref ucso))
							globalData.addmsg("Warning: User Esrv interface requesting summarize failed. Code=" + ucso.exitCode);
					}

					// The system instance is waited on for Wi‑Fi, battery and thermal files; from
					// version 6 the four types below are added.
					cso.fileTypes = new List<string>();
					cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_WIFI_FILES);
					cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_BATT_FILES);
					cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_THERM_FILES);

					//V6 and later also wait for disk trace, device use, process and QnR files
					if(globalData.Version >= 6.0)
					{
						cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_DISKTRACE_FILES);
						cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_DEVICEUSE_FILES);
						cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_PROCESS_V6_FILES);
						cso.fileTypes.Add(DtScpWifiConfigSetup.FIND_QNR_FILES);
					}

					//Wait until we have found the requested files
					if (!ci.WaitForProcessFiles(Directory, cso))
						globalData.addmsg("Warning: Analyzer Esrv_Svc interface did not find enough files and timed-out.");

					// User instances are waited on only for foreground files in the user-logs
					// folder under Directory.
					ucso.fileTypes = new List<string>();
					ucso.fileTypes.Add(DtScpWifiConfigSetup.FIND_FGND_FILES);
					if (!ci.WaitForProcessFiles(Directory + DtScpWifiConfigSetup.USERLOGS_DIR, ucso))
						globalData.addmsg("Warning: Analyzer Esrv_User interface did not find enough files and timed-out.");
				}
			}
		}
		#endregion ESRV_EventHandler_Section

		#region Collected_Data_Files

		// Returns the size in MB of the files of one type
		private double GetFileSizeForOneTypeData(string SourceDirectory, string TargetDirectory, string Extension, bool bCheckTime, DateTime StartTime, DateTime EndTime)
		{
			// Adds up file sizes in MB (bytes / 1048576); e.g. three files of 2 MiB give 6.0. With
			// bCheckTime, only files created at or after StartTime count. A failure on one file is
			// logged, and the others still count.
			double totalMB = 0.0;
			double bytesPerMB = 1048576.0;
			try
			{
				string[] files = Directory.GetFiles(SourceDirectory, Extension);
				foreach (string filePath in files)
				{
					try
					{
						// Directory.GetFiles returns paths that begin with SourceDirectory, so
						// cutting its length plus one separator leaves the bare file name.
						string fileName = filePath.Substring(SourceDirectory.Length + 1);
						string sourcePath = Path.Combine(SourceDirectory, fileName);
						if (bCheckTime)
						{
							DateTime created = File.GetCreationTime(sourcePath);
							if (created >= StartTime)
								totalMB += new FileInfo(sourcePath).Length / bytesPerMB;
						}
						else
						{
							totalMB += new FileInfo(sourcePath).Length / bytesPerMB;
						}
					}
					catch (Exception e)
					{
						globalData.addmsg("Warning: Failed on get file size " + filePath + " in GetFileSizeForOneTypeData with msg " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Failed on copy files " + Extension + " in GetFileSizeForOneTypeData with msg " + e.Message);
			}
			return totalMB;
		}

		// Returns the free space in MB of the drive holding the directory
		private double GetDriveFreeSpaceFromPath(string TargetDirectory)
		{
			// Returns the free MB of the ready drive whose name matches the path root, e.g. "C:\",
			// ignoring case. It returns 0 when no drive matches or on error, which makes
			// CopyCollectedData refuse to copy.
			double freeMB = 0.0;
			double bytesPerMB = 1048576.0;
			try
			{
				string root = Path.GetPathRoot(TargetDirectory);
				if (root != null)
				{
					foreach (DriveInfo drive in DriveInfo.GetDrives())
					{
						if (drive.IsReady && string.Equals(drive.Name, root, StringComparison.CurrentCultureIgnoreCase))
						{
							freeMB = drive.TotalFreeSpace / bytesPerMB;
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Failed on getting drive free space in GetDriveFreeSpaceFromPath with msg " + e.Message);
			}
			return freeMB;
		}

		private bool CopyCollectedData(string SourceDirectory, string TargetDirectory, DateTime StartTime, DateTime EndTime)
		{
			double requiredMB = 0.0;
			// The space needed is the sum of the matching files plus a 10 MB margin; e.g. 120 MB
			// needed and 125 MB free gives 125 < 130, so nothing is copied.
			requiredMB += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
			requiredMB += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
			requiredMB += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.da5", true, StartTime, EndTime);
			requiredMB += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "*.td5", true, StartTime, EndTime);
			requiredMB += GetFileSizeForOneTypeData(SourceDirectory, TargetDirectory, "sstates.sdt", false, StartTime, EndTime);

			double freeMB = GetDriveFreeSpaceFromPath(TargetDirectory);
			double marginMB = 10.0;
			if (freeMB < requiredMB + marginMB)
				return false;

			CopyOneTypeData(SourceDirectory, TargetDirectory, "*.dat", true, StartTime, EndTime);
			CopyOneTypeData(SourceDirectory, TargetDirectory, "*.da5", true, StartTime, EndTime);
			CopyOneTypeData(SourceDirectory, TargetDirectory, "*.td5", true, StartTime, EndTime);
			CopyOneTypeData(SourceDirectory, TargetDirectory, "sstates.sdt", false, StartTime, EndTime);

			// The userlogs folder is created in the target only when the source has one. Copying
			// from a missing source is logged inside CopyOneTypeData.
			string userLogs = "userlogs";
			string sourceUserLogs = Path.Combine(SourceDirectory, userLogs);
			string targetUserLogs = Path.Combine(TargetDirectory, userLogs);
			try
			{
				if (Directory.Exists(sourceUserLogs))
				{
					if (!Directory.Exists(targetUserLogs))
						Directory.CreateDirectory(targetUserLogs);
				}
				CopyOneTypeData(sourceUserLogs, targetUserLogs, "*.td5", true, StartTime, EndTime);
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Failed on copy files from UserLogs in CopyCollectedData with msg " + e.Message);
			}
			return true;
		}

		/// <summary>
		/// Copies matching files and overwrites existing ones. With bCheckTime, files last written
		/// before StartTime are left out. Each failure is logged and skipped.
		/// </summary>
		private void CopyOneTypeData(string SourceDirectory, string TargetDirectory, string Extension, bool bCheckTime, DateTime StartTime, DateTime EndTime)
		{
			try
			{
				string[] files = Directory.GetFiles(SourceDirectory, Extension);
				foreach (string filePath in files)
				{
					try
					{
						string fileName = filePath.Substring(SourceDirectory.Length + 1);
						string sourcePath = Path.Combine(SourceDirectory, fileName);
						if (bCheckTime)
						{
							DateTime written = File.GetLastWriteTime(sourcePath);
							if (written >= StartTime)
								File.Copy(sourcePath, Path.Combine(TargetDirectory, fileName), true);
						}
						else
						{
							File.Copy(sourcePath, Path.Combine(TargetDirectory, fileName), true);
						}
					}
					catch (Exception e)
					{
						globalData.addmsg("Warning: Failed on copy file " + filePath + " in CopyOneTypeData with msg " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Failed on copy files " + Extension + " in CopyOneTypeData with msg " + e.Message);
			}
		}

		/// <summary>
		/// Deletes the copied inputs and the target's *.TDT and *.plist files. For version 5 and
		/// earlier, UR*.xml and DT*.xml files are deleted as well.
		/// </summary>
		private void DeleteCollectedData(string TargetDirectory)
		{
			DeleteOneTypeData(TargetDirectory, "*.dat");
			DeleteOneTypeData(TargetDirectory, "*.da5");
			DeleteOneTypeData(TargetDirectory, "*.td5");
			DeleteOneTypeData(TargetDirectory, "sstates.sdt");

			string userLogs = "userlogs";
			string targetUserLogs = Path.Combine(TargetDirectory, userLogs);
			DeleteOneTypeData(targetUserLogs, "*.td5");

			if (globalData.Version <= 5.0)
			{
				DeleteOneTypeData(TargetDirectory, "UR*.xml");
				DeleteOneTypeData(TargetDirectory, "DT*.xml");
			}
			DeleteOneTypeData(TargetDirectory, "*.TDT");
			DeleteOneTypeData(TargetDirectory, "*.plist");
		}

		private void DeleteOneTypeData(string TargetDirectory, string Extension)
		{
			// A missing directory, or a file that cannot be deleted, is logged and skipped.
			try
			{
				string[] files = Directory.GetFiles(TargetDirectory, Extension);
				foreach (string filePath in files)
				{
					try
					{
						string fileName = filePath.Substring(TargetDirectory.Length + 1);
						File.Delete(Path.Combine(TargetDirectory, fileName));
					}
					catch (Exception e)
					{
						globalData.addmsg("Warning: Failed on delte file " + filePath + " in DeleteOneTypeData with msg " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Failed on delete files " + Extension + " in DeleteOneTypeData with msg " + e.Message);
			}
		}

		// Copies the last sample file to the upload directory and returns its number of samples
		private int UploadSamples(List<filesamples_t> filesamples, string uploadDir)
		{
			// Copies only the last file in filesamples into uploadDir, creating it if needed, and
			// returns that file's sample count. The name keeps its leading backslash, so it is
			// simply appended to uploadDir.
			DirectoryInfo di = new DirectoryInfo(uploadDir);
			if (!di.Exists) di.Create();
			int nuploaded = 0;
			int last = filesamples.Count - 1;
			nuploaded += filesamples[last].samples.Count;
			string path = filesamples[last].path;
			string fileName = path.Substring(path.LastIndexOf("\\"));
			File.Copy(path, uploadDir + fileName, true);
			return nuploaded;
		}

		#endregion Collected_Data_Files

		#region Sample_Files

		/// <summary>
		/// Reads a pre-summarized file and merges its modules, processes and statistics into the
		/// interval's lists. It records the file's span as an entry with no samples. A read failure
		/// is logged and the file is skipped.
		/// </summary>
		private void IncorporateSummaryFile(smgr.summary_t file)
		{
			Summarize summary = new Summarize();
			try
			{
				summary.readfile(file.path);
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Exception reading " + file.path + ":");
				globalData.addmsg("   " + e.ToString());
				return;
			}

			filesamples_t fs = new filesamples_t();
			fs.file_is_summary = true;
			fs.samples = new List<Sample>();
			// Empty samples with a frequency of 1 mean the window passes skip this entry entirely.
			fs.pcFrequency = 1;
			// Header times are Windows file times, and FromFileTime converts them to local time.
			fs.starttime = DateTime.FromFileTime(summary.hdr.starttime);
			fs.endtime = DateTime.FromFileTime(summary.hdr.endtime);
			fs.ctrpaths = new string[0];
			fs.samplestrings = new string[0];
			fs.duration = fs.endtime.Subtract(fs.starttime);
			fs.path = file.path;
			filesamples.Add(fs);

			ncores = Math.Max(summary.hdr.ncores, ncores);

			// Merge the modules, remembering their new indices
			int[] modmap = new int[summary.modules.Length];
			for (int m = 0; m < summary.modules.Length; m++)
			{
				SampleModule mod = summary.modules[m];
				string key = mod._FileName.ToLowerInvariant();
				int modidx;
				if (modhash.ContainsKey(key))
					modidx = modhash[key];
				else
				{
					// A module not seen before is taken over as it is and given the next global
					// index.
					mod.modidx = _Modules.Count;
					_Modules.Add(mod);
					modidx = mod.modidx;
					modhash[key] = modidx;
				}
				modmap[m] = modidx;

				// Adds only instances not already present, as judged by
				// SampleModuleInstance.Equals.
				foreach (SampleModuleInstance inst in mod._Instances)
				{
					bool isNew = true;
					foreach (SampleModuleInstance known in _Modules[modidx]._Instances)
					{
						if (known.Equals(inst))
						{
							isNew = false;
							break;
						}
					}
					if (isNew)
						_Modules[modidx]._Instances.Add(inst);
				}
			}

			// Merge the processes
			for (int p = 0; p < summary.procs.Length; p++)
			{
				SampleProcess proc = summary.procs[p];
				// The main-module index is renumbered to the global one before lookup, because
				// prochash is keyed by global module index.
				int modidx = modmap[proc.MainModuleIndex];
				proc.MainModuleIndex = modidx;
				proc.SetMainModule(_Modules);
				int procidx;
				// A process whose main module is already known updates the existing record;
				// otherwise the summary's object is added as a new one.
				if (prochash.ContainsKey(modidx))
				{
					procidx = prochash[modidx];
					_Processes[procidx].updateProc(proc);
				}
				else
				{
					_Processes.Add(proc);
					procidx = _Processes.Count - 1;
					prochash[modidx] = procidx;
				}
				_Processes[procidx].renumberModules(proc._procmodules, modmap);
			}

			_Statistics.Merge(summary.statistics);
		}

		/// <summary>
		/// Turns one counter into a C/P-state entry on the sample. \Processor( paths give busy,
		/// idle or C1–C3 by counter name. \ProcessorPerformance( or \Processor Information( paths
		/// with a frequency counter give cpP. Any other path is ignored silently, and unknown
		/// counter names are logged.
		/// </summary>
		private void create_cpState_CTRSamples(string ctrpath, int idx, Sample s, double dval)
		{
			cpstate_ctrSample cps = new cpstate_ctrSample();
			int start;

			if (ctrpath.Contains("\\Processor("))
			{
				cps.idx = idx;
				if (ctrpath.Contains("\\% Processor Time")) cps.cpType = cpstateTypes.cpBusy;
				else if (ctrpath.Contains("\\% Idle Time")) cps.cpType = cpstateTypes.cpIdle;
				else if (ctrpath.Contains("\\% C1 Time")) cps.cpType = cpstateTypes.cpC1;
				else if (ctrpath.Contains("\\% C2 Time")) cps.cpType = cpstateTypes.cpC2;
				else if (ctrpath.Contains("\\% C3 Time")) cps.cpType = cpstateTypes.cpC3;
				else
				{
					globalData.addmsg("Warning: Ignoring Unknown C State Counter type.");
					return;
				}
				start = ctrpath.IndexOf("\\Processor(");
			}
			else if (ctrpath.Contains("\\ProcessorPerformance(") || ctrpath.Contains("\\Processor Information("))
			{
				cps.idx = idx;
				if (ctrpath.Contains("\\Processor Frequency") || ctrpath.Contains("\\frequency"))
					cps.cpType = cpstateTypes.cpP;
				else
				{
					globalData.addmsg("Warning: Ignoring Unknown P State Counter type.");
					return;
				}
				if (ctrpath.Contains("\\ProcessorPerformance("))
					start = ctrpath.IndexOf("\\ProcessorPerformance(");
				else if (ctrpath.Contains("\\Processor Information("))
					start = ctrpath.IndexOf("\\Processor Information(");
				else
					start = -1;
			}
			else
				return;

			// The instance name is between the parentheses
			if (start < 0)
			{
				globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
				return;
			}
			// The instance is the text between the first "(" and the first ")". E.g.
			// "\Processor(0)\% C1 Time" leaves "Processor(0)\% C1 Time"; "(" is at 9 and ")" at
			// 11, so the instance is "0".
			string counter = ctrpath.Substring(start + 1);
			int open = counter.IndexOf("(");
			if (open < 0)
			{
				globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
				return;
			}
			open++;
			int close = counter.IndexOf(")");
			if (close < 0)
			{
				globalData.addmsg("Warning: Ignoring pcorrupted CPState sample.");
				return;
			}
			cps.cpInstance = counter.Substring(open, close - open);
			if (cps.cpType == cpstateTypes.cpP)
				cps.cpInstance = cps.cpInstance.Replace(',', '_');
			cps.val = dval;
			if (s.cpstates_ctrvals == null)
				s.cpstates_ctrvals = new List<cpstate_ctrSample>();
			s.cpstates_ctrvals.Add(cps);
		}

		private void create_wifiCtr_Samples(smgr s1, string ctrpath, int idx, Sample s, sample_t s_t)
		{
			// Classified on the lowercased path, and only paths containing "wifi" are kept. Paths
			// for connected-AP or scanned-AP properties not listed keep wifiUnknown but are still
			// added.
			wifi_ctrSample ws = new wifi_ctrSample();
			string path = ctrpath.ToLower();
			if (!path.Contains("wifi"))
				return;

			ws.idx = idx;
			ws.wifiType = wifiSampleTypes.wifiUnknown;
			if (path.Contains("wifi_state")) ws.wifiType = wifiSampleTypes.wifiState;
			else if (path.Contains("wifi_errorstr")) ws.wifiType = wifiSampleTypes.wifiError;
			else if (path.Contains("ap\\connected"))
			{
				if (path.Contains("\\bssid")) ws.wifiType = wifiSampleTypes.wifiConnBssid;
				else if (path.Contains("\\linkspeed")) ws.wifiType = wifiSampleTypes.wifiConnLinkSpeed;
				else if (path.Contains("\\level")) ws.wifiType = wifiSampleTypes.wifiConnLevel;
				else if (path.Contains("\\interfaceguid")) ws.wifiType = wifiSampleTypes.wifiConnInterfaceGuid;
				else if (path.Contains("\\interfacenamestr")) ws.wifiType = wifiSampleTypes.wifiConnInterfaceCard;
				else if (path.Contains("\\security")) ws.wifiType = wifiSampleTypes.wifiConnSecurity;
				else if (path.Contains("\\cypheralgo")) ws.wifiType = wifiSampleTypes.wifiConnCypher;
				else if (path.Contains("\\authalgo")) ws.wifiType = wifiSampleTypes.wifiConnAuthentication;
				else if (path.Contains("\\profile")) ws.wifiType = wifiSampleTypes.wifiConnProfile;
			}
			else if (path.Contains("wifi_ap\\scan"))
			{
				if (path.Contains("\\bssid")) ws.wifiType = wifiSampleTypes.wifiApBssid;
				else if (path.Contains("\\frequency")) ws.wifiType = wifiSampleTypes.wifiApFrequency;
				else if (path.Contains("\\level")) ws.wifiType = wifiSampleTypes.wifiApLevel;
			}
			else
			{
				globalData.addmsg("Warning: Ignoring Unknown Wifi Counter State type.");
				return;
			}

			ws.wifiString = null;
			// String samples hold an index into the file's SampleStrings in ival.
			if (s_t.type == sampleTypes.sampleString)
				ws.wifiString = s1.SampleStrings[s_t.ival];

			if (ws.wifiType == wifiSampleTypes.wifiState)
			{
				WifiState state = new WifiState(s1.SampleStrings[s_t.ival].ToLower());
				ws.val = (int)state.state;
			}
			else
			{
				// Numeric Wi‑Fi values take ival, or dval truncated to an int when ival is 0.
				ws.val = (int)s_t.ival;
				if (ws.val == 0 && s_t.dval != 0.0)
					ws.val = (int)s_t.dval;
			}

			if (s.wifi_ctrvals == null)
				s.wifi_ctrvals = new List<wifi_ctrSample>();
			s.wifi_ctrvals.Add(ws);
		}

		private void IncorporateSampleFile(smgr.summary_t file, bool aggregate, ref SampleScanner sampleEventDetector)
		{
			// Reads one raw sample file and appends a filesamples_t with one Sample per header
			// record. Along the way it merges modules and processes into the interval lists.
			// Depending on globalData flags, it also writes DPTF/HOTPROCESS rows, gathers
			// DB-loader rows and feeds the sample scanner. An error while reading, or any later
			// exception, skips the whole file.
			smgr sfile = new smgr();
			try
			{
				sfile.readfile(file.path);
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Exception reading " + file.path + ":");
				globalData.addmsg("   " + e.ToString());
				return;
			}

			// Open the DPTF and HOTPROCESS output files
			if (globalData.bGenerateDPTFAndHOTPROCESS)
			{
				try
				{
					// Names are rebuilt for every raw file from SurSerialNum, or a null-guid
					// constant, and the current time. An existing file of that name is appended to
					// without a new header.
					DateTime now = DateTime.Now;
					string guid = MySysInfo.SurSerialNum;
					if (string.IsNullOrEmpty(guid))
						guid = dptf_hotprocess_constants.DPTF_HOTPROCESS_NULL_GUID_STRING;

					DtConfigInfo.DPTFFileName = dptf_hotprocess_constants.DPTF_FILE_BASE_NAME_STRING + guid + "_"
						+ now.ToString(dptf_hotprocess_constants.DPTF_HOTPROCESS_FILE_NAME_TIMESTAMP_FORMAT_STRING)
						+ dptf_hotprocess_constants.DPTF_FILE_EXTENSION_STRING;
					string dptfPath = DtConfigInfo.DirName + "\\" + DtConfigInfo.DPTFFileName;
					if (!File.Exists(dptfPath))
					{
						DtConfigInfo.dptf_file = new StreamWriter(File.Open(dptfPath, FileMode.CreateNew), Encoding.UTF8);
						DtConfigInfo.dptf_file.WriteLine(dptf_hotprocess_constants.DPTF_FILE_HEADER_STRING);
					}
					else
					{
						DtConfigInfo.dptf_file = new StreamWriter(File.Open(dptfPath, FileMode.Append), Encoding.UTF8);
					}

					DtConfigInfo.HOTPROCESSFileName = dptf_hotprocess_constants.HOTPROCESS_FILE_BASE_NAME_STRING + guid + "_"
						+ now.ToString(dptf_hotprocess_constants.DPTF_HOTPROCESS_FILE_NAME_TIMESTAMP_FORMAT_STRING)
						+ dptf_hotprocess_constants.HOTPROCESS_FILE_EXTENSION_STRING;
					string hotProcPath = DtConfigInfo.DirName + "\\" + DtConfigInfo.HOTPROCESSFileName;
					if (!File.Exists(hotProcPath))
					{
						DtConfigInfo.hot_proc_file = new StreamWriter(File.Open(hotProcPath, FileMode.CreateNew), Encoding.UTF8);
						DtConfigInfo.hot_proc_file.Write(dptf_hotprocess_constants.DPTF_HEADER_TIME_STAMP_STRING);
						// The 17 column names are repeated for process slots 1 to 6, e.g. "Process
						// name_1" … "Process proc peak work set size stats_6", after the timestamp
						// header.
						string[] hotProcessColumns = {
							"Process name", "Process PID", "Process IO read stats", "Process IO write stats",
							"Process IO other stats", "Process proc kernel stats", "Process proc user stats",
							"Process proc page fault stats", "Process proc hard pf stats", "Process disk IO read stats",
							"Process disk IO write stats", "Process TcpIp send stats", "Process TcpIp receive stats",
							"Process UdpIp send stats", "Process UdpIp receive stats", "Process proc work set size stats",
							"Process proc peak work set size stats" };
						for (int n = 1; n <= 6; n++)
						{
							foreach (string column in hotProcessColumns)
								DtConfigInfo.hot_proc_file.Write(", " + column + "_" + n.ToString());
						}
						DtConfigInfo.hot_proc_file.Write("\n");
					}
					else
					{
						DtConfigInfo.hot_proc_file = new StreamWriter(File.Open(hotProcPath, FileMode.Append), Encoding.UTF8);
					}
				}
				catch (Exception e)
				{
					globalData.addmsg("Warning: Exception creating DPTF or HOTPROCESS files :");
					globalData.addmsg("   " + e.ToString());
				}
			}

			try
			{
				if (DtConfigInfo.SavePlistForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
					procSmryMgr.incorporateASampleFile(sfile);

				filesamples_t fs = new filesamples_t();
				fs.file_is_summary = false;
				// The header's sample count is only a capacity hint; the real count is checked
				// after reading.
				fs.samples = new List<Sample>((int)sfile.hdr.nsamples);
				fs.pcFrequency = sfile.hdr.pcFrequency;
				fs.starttime = DateTime.FromFileTime(sfile.hdr.starttime);
				fs.endtime = DateTime.FromFileTime(sfile.hdr.endtime);
				fs.ctrpaths = sfile.Ctrpaths;
				fs.samplestrings = sfile.SampleStrings;
				fs.path = file.path;
				ncores = Math.Max(ncores, sfile.hdr.ncores);

				// Merge the modules of the file
				int[] modmap = new int[sfile.Modules.Length];
				for (int m = 0; m < sfile.Modules.Length; m++)
				{
					modinfo_t modinfo = sfile.Modules[m];
					// The file version is built from dwFileVersionMS together with
					// dwFileVersionLS.
					string fileVersion = utils.cvtversion(modinfo.version.dwFileVersionMS, modinfo.version.dwFileVersionLS);
					string productVersion = utils.cvtversion(modinfo.version.dwProductVersionMS, modinfo.version.dwProductVersionLS);
					DateTime fileTime = DateTime.FromFileTime(modinfo.filetime);
					string key = modinfo.filename.ToLowerInvariant();
					int modidx;
					if (modhash.ContainsKey(key))
						modidx = modhash[key];
					else
					{
						SampleModule mod = new SampleModule();
						mod._Instances = new List<SampleModuleInstance>(5);
						mod._FileName = modinfo.filename;
						mod._Name = modinfo.modname;
						// A case-insensitive ".exe" suffix on the module name marks the module as
						// an executable.
						mod._IsExe = mod._Name.EndsWith(".exe", true, null);
						mod.modidx = _Modules.Count;
						_Modules.Add(mod);
						modidx = mod.modidx;
						modhash[key] = modidx;
					}
					modmap[m] = modidx;

					bool isNew = true;
					foreach (SampleModuleInstance inst in _Modules[modidx]._Instances)
					{
						if (inst.Equals(fileTime, modinfo.filesize, fileVersion, productVersion))
						{
							isNew = false;
							break;
						}
					}
					if (isNew)
					{
						SampleModuleInstance inst = new SampleModuleInstance();
						inst._FileSize = modinfo.filesize;
						inst._FileTime = fileTime;
						inst._FileVersion = fileVersion;
						inst._ProductVersion = productVersion;
						// A new instance records the start of the first file it was seen in.
						inst._TimeSeen = fs.starttime;
						_Modules[modidx]._Instances.Add(inst);
					}
				}

				// Aggregate and merge the processes of the file
				int[] proctrans = new int[sfile.Procs.Length];
				// proctrans starts as the identity map; aggregate_processes then points each
				// folded child at its parent.
				for (int n = 0; n < sfile.Procs.Length; n++)
					proctrans[n] = n;
				aggregate_processes(sfile, proctrans, aggregate);

				int[] procmap = new int[sfile.Procs.Length];
				for (int k = 0; k < sfile.Procs.Length; k++)
				{
					procinfo_t pinfo = sfile.Procs[k];
					if ((pinfo.flags & procBits.bitIdleProc) != 0)
					{
						// The idle process only adds stats[3] + stats[4], each scaled by 1e-07, to
						// ProcessorIdleTime and gets no SampleProcess. For skipped records the
						// procmap entry stays 0.
						_Statistics.MergeProcessorIdleTime(pinfo.stats[3] * 1e-07 + pinfo.stats[4] * 1e-07);
						continue;
					}
					if ((pinfo.flags & procBits.bitDummyProc) != 0)
						continue;
					if (pinfo.type == processType.processIgnore)
						continue;

					int modidx = modmap[pinfo.main_module];
					int procidx;
					SampleProcess proc;
					if (prochash.ContainsKey(modidx))
					{
						procidx = prochash[modidx];
						proc = _Processes[procidx];
					}
					else
					{
						proc = new SampleProcess(_Modules[modidx]);
						_Processes.Add(proc);
						proc.SetProcessType(pinfo.type);
						proc.Algorithm = pinfo.alg;
						procidx = _Processes.Count - 1;
						prochash[modidx] = procidx;
					}
					// Passes the number of files already incorporated, i.e. this file's future
					// position in filesamples.
					proc.updateStats(ref pinfo, filesamples.Count);
					procmap[k] = procidx;
					foreach (pmodinfo_t pmod in pinfo.modules.Values)
						_Processes[procidx].addProcMod(modmap[pmod.module]);
				}

				// Version 6 files index the samples by pid
				Dictionary<int, int> v6IndexMap = new Dictionary<int, int>(sfile.Procs.Length);
				// In version 6 files a process record is found by pid, and here it is mapped to
				// its index in the process list.
				if (sfile.hdr.version >= 6)
				{
					// For older files the entry index already is the record index, and no map is
					// built.
					for (int k = 0; k < sfile.Procs.Length; k++)
						v6IndexMap[sfile.Procs[k].pid] = k;
				}

				// Processes that had an entry in the current record. After the record, their
				// lasttime moves to its time, so the next rate is measured from this record.
				Dictionary<int, int> seenProcs = new Dictionary<int, int>();
				int sampleIdx = 0;
				int sampleCount = 0;
				int lastHotSample = 0;
				long headerCount = 0;
				// Each record starts with a sampleHdr entry. Its index counts the entries
				// including the header, and its ival is the timestamp in performance-counter
				// ticks. E.g. a count of 4 means the header plus three entries, so --count runs
				// three times.
				while (sampleIdx < sfile.Samples.Length)
				{
					Sample sample = new Sample();
					// Entries outside a record are skipped up to the next header, and the count
					// skipped is logged.
					if (sfile.Samples[sampleIdx].type != sampleTypes.sampleHdr)
					{
						int firstSkipped = sampleIdx;
						sampleIdx++;
						while (sampleIdx < sfile.Samples.Length && sfile.Samples[sampleIdx].type != sampleTypes.sampleHdr)
							sampleIdx++;
						globalData.addmsg("File " + file.path + " sample " + firstSkipped.ToString() + " not header; skipped " + (sampleIdx - firstSkipped).ToString());
						if (sampleIdx >= sfile.Samples.Length)
							break;
					}

					uint count = sfile.Samples[sampleIdx].index;
					ulong hdrTime = sfile.Samples[sampleIdx].ival;
					// Seconds since the file start = ticks / frequency; e.g. 30,000,000 ticks at
					// 10,000,000 Hz gives 3.0 s.
					sample.timestamp = (double)hdrTime / (double)fs.pcFrequency;
					sample.ctrvals = new double[3];
					// count is unsigned, so a 0 would wrap on --count. Such a record is skipped up
					// to the next header.
					if (count == 0)
					{
						int firstSkipped = sampleIdx;
						sampleIdx++;
						while (sampleIdx < sfile.Samples.Length && sfile.Samples[sampleIdx].type != sampleTypes.sampleHdr)
							sampleIdx++;
						globalData.addmsg("File " + file.path + " sample " + firstSkipped.ToString() + " bad count; skipped " + (sampleIdx - firstSkipped).ToString());
						continue;
					}

					// Record number starting at 1, used as the sample position in DB rows.
					headerCount++;
					while (--count != 0)
					{
						sampleIdx++;
						sampleTypes stype = sfile.Samples[sampleIdx].type;

						#region DPTF_HOTPROCESS
						if (globalData.bGenerateDPTFAndHOTPROCESS && sfile.filename.Contains(".da5"))
						{
							try
							{
								// A new hot-process row starts when sampleCount has moved on since
								// the last row, or at the first entry of the file. The row's
								// timestamp is written at once, and all six slots are reset to
								// "Missing".
								if (lastHotSample != sampleCount || sampleIdx == 1)
								{
									// New sample: start a new hot process row
									lastHotSample = sampleCount;
									// hdrTime is converted to seconds by dividing by
									// pcFrequency, as elsewhere.
									DateTime rowTime = DateTime.FromFileTime(sfile.hdr.starttime) + TimeSpan.FromSeconds((double)hdrTime / (double)fs.pcFrequency);
									DtConfigInfo.hot_proc_file.Write(rowTime.ToString(AnalyzerStandardDateTimeFormat));
									dptf_hotprocess_globals.hot_process_index = 0;
									for (int n = 0; n < 6; n++)
									{
										dptf_hotprocess_globals.process_blob_type_flag[n] = "Missing";
										dptf_hotprocess_globals.process_name[n] = "Missing";
										dptf_hotprocess_globals.process_pid[n] = "Missing";
										dptf_hotprocess_globals.process_io_read_stats[n] = "Missing";
										dptf_hotprocess_globals.process_io_write_stats[n] = "Missing";
										dptf_hotprocess_globals.process_io_other_stats[n] = "Missing";
										dptf_hotprocess_globals.process_proc_kernel_stats[n] = "Missing";
										dptf_hotprocess_globals.process_proc_user_stats[n] = "Missing";
										dptf_hotprocess_globals.process_proc_page_fault_stats[n] = "Missing";
										dptf_hotprocess_globals.process_proc_hard_pf_stats[n] = "Missing";
										dptf_hotprocess_globals.process_disk_io_read_stats[n] = "Missing";
										dptf_hotprocess_globals.process_disk_io_write_stats[n] = "Missing";
										dptf_hotprocess_globals.process_tcpip_send_stats[n] = "Missing";
										dptf_hotprocess_globals.process_tcpip_receive_stats[n] = "Missing";
										dptf_hotprocess_globals.process_udpip_send_stats[n] = "Missing";
										dptf_hotprocess_globals.process_udpip_receive_stats[n] = "Missing";
										dptf_hotprocess_globals.process_proc_work_set_size_stats[n] = "Missing";
										dptf_hotprocess_globals.process_proc_peak_work_set_size_stats[n] = "Missing";
									}
								}

								string ctrPath = null;
								if (sfile.Samples[sampleIdx].index < fs.ctrpaths.Length)
									ctrPath = fs.ctrpaths[sfile.Samples[sampleIdx].index];

								// Counters whose path starts with the DPTF prefix are written as
								// "time, path, string", with the string taken from samplestrings
								// by ival.
								if (ctrPath != null && ctrPath.Length > 0 && ctrPath.IndexOf(dptf_hotprocess_constants.DPTF_INPUT_NAME_PREFIX_STRING) == 0)
								{
									DateTime dptfTime = DateTime.FromFileTime(sfile.hdr.starttime) + TimeSpan.FromSeconds((double)hdrTime / (double)fs.pcFrequency);
									DtConfigInfo.dptf_file.WriteLine(dptfTime.ToString(AnalyzerStandardDateTimeFormat) + ", "
										+ ctrPath + ", " + fs.samplestrings[sfile.Samples[sampleIdx].ival]);
								}

								if (ctrPath != null)
								{
									ulong ival = sfile.Samples[sampleIdx].ival;
									int hpi = dptf_hotprocess_globals.hot_process_index;
									bool isHotProcessCounter = true;
									// Hot-process counters are matched by their exact path and
									// fill the slot at hot_process_index. The peak working-set
									// counter closes the slot and moves the index on.
									switch (ctrPath)
									{
										case "Process blob type flag":
											dptf_hotprocess_globals.process_blob_type_flag[hpi] = ival.ToString();
											break;
										case "Process name":
											dptf_hotprocess_globals.process_name[hpi] = fs.samplestrings[ival];
											break;
										case "Process PID":
											if (ival == dptf_hotprocess_constants.DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL)
												dptf_hotprocess_globals.process_pid[hpi] = dptf_hotprocess_constants.DPTF_HOTPROCESS_NEGATIVE_ONE_AS_ULL_STRING;
											else
												dptf_hotprocess_globals.process_pid[hpi] = ival.ToString();
											break;
										case "Process IO read stats":
											dptf_hotprocess_globals.process_io_read_stats[hpi] = ival.ToString();
											break;
										case "Process IO write stats":
											dptf_hotprocess_globals.process_io_write_stats[hpi] = ival.ToString();
											break;
										case "Process IO other stats":
											dptf_hotprocess_globals.process_io_other_stats[hpi] = ival.ToString();
											break;
										case "Process proc kernel stats":
											dptf_hotprocess_globals.process_proc_kernel_stats[hpi] = ival.ToString();
											break;
										case "Process proc user stats":
											dptf_hotprocess_globals.process_proc_user_stats[hpi] = ival.ToString();
											break;
										case "Process proc page fault stats":
											dptf_hotprocess_globals.process_proc_page_fault_stats[hpi] = ival.ToString();
											break;
										case "Process proc hard pf stats":
											dptf_hotprocess_globals.process_proc_hard_pf_stats[hpi] = ival.ToString();
											break;
										case "Process disk IO read stats":
											dptf_hotprocess_globals.process_disk_io_read_stats[hpi] = ival.ToString();
											break;
										case "Process disk IO write stats":
											dptf_hotprocess_globals.process_disk_io_write_stats[hpi] = ival.ToString();
											break;
										case "Process TcpIp send stats":
											dptf_hotprocess_globals.process_tcpip_send_stats[hpi] = ival.ToString();
											break;
										case "Process TcpIp receive stats":
											dptf_hotprocess_globals.process_tcpip_receive_stats[hpi] = ival.ToString();
											break;
										case "Process UdpIp send stats":
											dptf_hotprocess_globals.process_udpip_send_stats[hpi] = ival.ToString();
											break;
										case "Process UdpIp receive stats":
											dptf_hotprocess_globals.process_udpip_receive_stats[hpi] = ival.ToString();
											break;
										case "Process proc work set size stats":
											dptf_hotprocess_globals.process_proc_work_set_size_stats[hpi] = ival.ToString();
											break;
										case "Process proc peak work set size stats":
											// Last counter of a process
											dptf_hotprocess_globals.process_proc_peak_work_set_size_stats[hpi] = ival.ToString();
											dptf_hotprocess_globals.hot_process_index++;
											break;
										default:
											isHotProcessCounter = false;
											break;
									}

									// Only when all six slots are filled are the 17 values per
									// slot written and the row ended. The blob type flag is kept
									// but not written.
									if (isHotProcessCounter && dptf_hotprocess_globals.hot_process_index == 6)
									{
										// All six processes are known: write the row
										for (int n = 0; n < 6; n++)
										{
											DtConfigInfo.hot_proc_file.Write(", " + dptf_hotprocess_globals.process_name[n]
												+ ", " + dptf_hotprocess_globals.process_pid[n]
												+ ", " + dptf_hotprocess_globals.process_io_read_stats[n]
												+ ", " + dptf_hotprocess_globals.process_io_write_stats[n]
												+ ", " + dptf_hotprocess_globals.process_io_other_stats[n]
												+ ", " + dptf_hotprocess_globals.process_proc_kernel_stats[n]
												+ ", " + dptf_hotprocess_globals.process_proc_user_stats[n]
												+ ", " + dptf_hotprocess_globals.process_proc_page_fault_stats[n]
												+ ", " + dptf_hotprocess_globals.process_proc_hard_pf_stats[n]
												+ ", " + dptf_hotprocess_globals.process_disk_io_read_stats[n]
												+ ", " + dptf_hotprocess_globals.process_disk_io_write_stats[n]
												+ ", " + dptf_hotprocess_globals.process_tcpip_send_stats[n]
												+ ", " + dptf_hotprocess_globals.process_tcpip_receive_stats[n]
												+ ", " + dptf_hotprocess_globals.process_udpip_send_stats[n]
												+ ", " + dptf_hotprocess_globals.process_udpip_receive_stats[n]
												+ ", " + dptf_hotprocess_globals.process_proc_work_set_size_stats[n]
												+ ", " + dptf_hotprocess_globals.process_proc_peak_work_set_size_stats[n]);
										}
										DtConfigInfo.hot_proc_file.Write("\n");
									}
								}
							}
							catch (Exception e)
							{
								globalData.addmsg("Warning: Exception processing DPTF or HOTPROCESS sample :");
								globalData.addmsg("   " + e.ToString());
							}
						}
						#endregion DPTF_HOTPROCESS

						// For version 6 files every entry's index is translated through the pid
						// map. An index missing from the map throws KeyNotFoundException, and the
						// outer catch drops the whole file.
						int ctrIdx = (int)sfile.Samples[sampleIdx].index;
						if (sfile.hdr.version >= 6)
							ctrIdx = v6IndexMap[ctrIdx];

						#region DB_Loader
						// Integer and process counters become ULL rows (INPUT_TYPE 1), double
						// counters become double rows (4) and strings become string rows (3). Each
						// input's type is set by the first kind of row seen for it. A break inside
						// a case leaves the switch, so that entry gets no row.
						if (globalData.db_loader_enable && sfile.filename.Contains(".da5"))
						{
							string counterName = "";
							int inputId = 0;
							DateTime fileStart = DateTime.FromFileTime(sfile.hdr.starttime);
							TimeSpan elapsed = TimeSpan.FromSeconds((double)hdrTime / (double)fs.pcFrequency);
							DateTime stamp = fileStart + elapsed;
							double elapsedMs = elapsed.TotalMilliseconds;
							switch (stype)
							{
								case sampleTypes.sampleProcIORead:
								case sampleTypes.sampleProcIOWrite:
								case sampleTypes.sampleProcIOOther:
								case sampleTypes.sampleProcKernel:
								case sampleTypes.sampleProcUser:
								case sampleTypes.sampleProcPF:
								case sampleTypes.sampleIntCtr:
								case sampleTypes.sampleIntCtrV6:
								{
									COUNTERS_ULL_TIME_DATA ullData = new COUNTERS_ULL_TIME_DATA();
									ullData.TIME_STAMP_LOCAL = stamp;
									ullData.TIME_STAMP_UTC = TimeZoneInfo.ConvertTimeToUtc(stamp, TimeZoneInfo.Local);
									ullData.TIME_STAMP_IN_ELAPSED_TIME_IN_MS = elapsedMs;
									ullData.TIME_STAMP_IN_SAMPLES = headerCount;
									ullData.MEASUREMENT_TIME_UTC = TimeZoneInfo.ConvertTimeToUtc(stamp, TimeZoneInfo.Local);
									if (sfile.Ctrpaths.Length > ctrIdx)
									{
										counterName = sfile.Ctrpaths[ctrIdx];
										if (key_data.Length > 0)
										{
											inputId = 0;
											if (!key_data[0].counters_to_id_map.TryGetValue(counterName, out inputId))
											{
												globalData.addmsg("Couldn't find id for counter: " + counterName);
												break;
											}
										}
									}
									// inputId stays 0 when key_data is empty or the index is
									// beyond Ctrpaths, and then no row is made.
									if (inputId <= 0)
										break;
									// Indexing inputs[inputId − 1] relies on ids being list
									// positions plus one, as IntervalHelper assigns them.
									if (db_inputs_data.inputs[inputId - 1].INPUT_TYPE == 0)
										db_inputs_data.inputs[inputId - 1].INPUT_TYPE = 1;
									ullData.ID_INPUT = inputId;
									ullData.VALUE = sfile.Samples[sampleIdx].ival;
									db_inputs_data.counters_ull.Add(ullData);
									break;
								}
								case sampleTypes.sampleCtr:
								{
									COUNTERS_DOUBLE_TIME_DATA doubleData = new COUNTERS_DOUBLE_TIME_DATA();
									doubleData.TIME_STAMP_LOCAL = stamp;
									doubleData.TIME_STAMP_UTC = TimeZoneInfo.ConvertTimeToUtc(stamp, TimeZoneInfo.Local);
									doubleData.TIME_STAMP_IN_ELAPSED_TIME_IN_MS = elapsedMs;
									doubleData.TIME_STAMP_IN_SAMPLES = headerCount;
									doubleData.MEASUREMENT_TIME_UTC = TimeZoneInfo.ConvertTimeToUtc(stamp, TimeZoneInfo.Local);
									if (sfile.Ctrpaths.Length > ctrIdx)
									{
										counterName = sfile.Ctrpaths[ctrIdx];
										if (key_data.Length > 0)
										{
											inputId = 0;
											if (!key_data[0].counters_to_id_map.TryGetValue(counterName, out inputId))
											{
												globalData.addmsg("Couldn't find id for counter: " + counterName);
												break;
											}
										}
									}
									if (inputId <= 0)
										break;
									if (db_inputs_data.inputs[inputId - 1].INPUT_TYPE == 0)
										db_inputs_data.inputs[inputId - 1].INPUT_TYPE = 4;
									doubleData.ID_INPUT = inputId;
									doubleData.VALUE = sfile.Samples[sampleIdx].dval;
									db_inputs_data.counters_double.Add(doubleData);
									break;
								}
								case sampleTypes.sampleString:
								{
									COUNTERS_STRING_TIME_DATA stringData = new COUNTERS_STRING_TIME_DATA();
									stringData.TIME_STAMP_LOCAL = stamp;
									stringData.TIME_STAMP_UTC = TimeZoneInfo.ConvertTimeToUtc(stamp, TimeZoneInfo.Local);
									stringData.TIME_STAMP_IN_ELAPSED_TIME_IN_MS = elapsedMs;
									stringData.TIME_STAMP_IN_SAMPLES = headerCount;
									stringData.MEASUREMENT_TIME_UTC = TimeZoneInfo.ConvertTimeToUtc(stamp, TimeZoneInfo.Local);
									if (sfile.Ctrpaths.Length > ctrIdx)
									{
										counterName = sfile.Ctrpaths[ctrIdx];
										if (key_data.Length > 0 && counterName.Length > 0)
										{
											if (!key_data[0].counters_to_id_map.TryGetValue(counterName, out inputId))
												break;
										}
										else
										{
											globalData.addmsg("Couldn't find id for counter: " + counterName);
											break;
										}
									}
									stringData.ID_INPUT = inputId;
									if (inputId <= 0)
										break;
									if (db_inputs_data.inputs[inputId - 1].INPUT_TYPE == 0)
										db_inputs_data.inputs[inputId - 1].INPUT_TYPE = 3;
									// The string is added only when ival is a valid index into
									// SampleStrings.
									if (sfile.SampleStrings.Length > (int)sfile.Samples[sampleIdx].ival)
										stringData.VALUE = sfile.SampleStrings[sfile.Samples[sampleIdx].ival];
									else
										break;
									db_inputs_data.counters_string.Add(stringData);
									break;
								}
							}
						}
						#endregion DB_Loader

						// The scanner gets numeric values with their counter path; string entries
						// are typed but not passed on.
						if (globalData.bScanSamplesForSummary && sfile.filename.Contains(".da5"))
						{
							SampleData scanData = default(SampleData);
							scanData.TimeStamp = DateTime.FromFileTime(sfile.hdr.starttime) + TimeSpan.FromSeconds((double)hdrTime / (double)fs.pcFrequency);
							if (stype == sampleTypes.sampleIntCtr || stype == sampleTypes.sampleIntCtrV6)
							{
								scanData.type = SampleDataType.NUM;
								scanData.dval = sfile.Samples[sampleIdx].ival;
							}
							else if (stype == sampleTypes.sampleCtr)
							{
								scanData.type = SampleDataType.NUM;
								scanData.dval = sfile.Samples[sampleIdx].dval;
							}
							else
							{
								scanData.type = SampleDataType.STRING;
							}
							if (scanData.type == SampleDataType.NUM && ctrIdx < fs.ctrpaths.Length)
							{
								scanData.CounterName = fs.ctrpaths[ctrIdx];
								sampleEventDetector.FeedInSampleLikeDataStreamForHistograms(scanData);
							}
						}

						// Plain counter entries are handled here. Every other type, including the
						// process types and sampleIntCtrV6, takes the process branch below.
						if (stype == sampleTypes.sampleCtr || stype == sampleTypes.sampleIntCtr || stype == sampleTypes.sampleString)
						{
							// Counter sample
							if (ctrIdx >= fs.ctrpaths.Length)
								continue;
							string ctrPath = fs.ctrpaths[ctrIdx];
							// The three totals are stored by exact path in their fixed slots; any
							// other counter is kept in other_ctrvals with its index.
							if (ctrPath.Equals("\\Processor(_Total)\\% Processor Time"))
								sample.ctrvals[ctrProc] = sfile.Samples[sampleIdx].dval;
							else if (ctrPath.Equals("\\PhysicalDisk(_Total)\\Disk Bytes/sec"))
								sample.ctrvals[ctrDisk] = sfile.Samples[sampleIdx].dval;
							else if (ctrPath.Equals("\\Network Interface(*)\\Bytes Total/sec"))
								sample.ctrvals[ctrNet] = sfile.Samples[sampleIdx].dval;
							else
							{
								if (sample.other_ctrvals == null)
									sample.other_ctrvals = new List<ctrSample>();
								ctrSample other;
								other.idx = ctrIdx;
								if (stype == sampleTypes.sampleIntCtr)
									other.dval = sfile.Samples[sampleIdx].ival;
								else
									other.dval = sfile.Samples[sampleIdx].dval;
								sample.other_ctrvals.Add(other);
							}

							// C/P-state and Wi‑Fi entries are extracted only when TDT saving is
							// on. The Wi‑Fi helper keeps only paths containing "wifi".
							if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
								create_cpState_CTRSamples(ctrPath, ctrIdx, sample, sfile.Samples[sampleIdx].dval);
							if (DtConfigInfo.SaveTdtForUpload == dtConfigInfo.SaveForUploadFlag.Yes)
								create_wifiCtr_Samples(sfile, ctrPath, ctrIdx, sample, sfile.Samples[sampleIdx]);
						}
						else
						{
							// Process sample: follow the aggregation to the owning process
							int procKey = ctrIdx;
							// Follows the aggregation chain to its root; e.g. child 7 → parent 3,
							// and 3 maps to itself, so the sample counts for procmap[3]. procKey
							// keeps the original record for the lasttime bookkeeping.
							while (proctrans[ctrIdx] != ctrIdx)
								ctrIdx = proctrans[ctrIdx];
							int procidx = procmap[ctrIdx];
							if (!seenProcs.ContainsKey(procKey))
								seenProcs[procKey] = procidx;

							// Time since this record's previous sample. A zero interval becomes 1
							// s so that the rate divisions below stay finite.
							ulong delta = hdrTime - sfile.Procs[procKey].lasttime;
							double seconds = (double)delta / (double)fs.pcFrequency;
							if (seconds == 0.0)
								seconds = 1.0;

							int found = -1;
							procSample ps = default(procSample);
							if (sample.procs == null)
								sample.procs = new List<procSample>(3);
							// Several records, such as folded children, add into one procSample
							// per process per sample record.
							for (int k = 0; k < sample.procs.Count; k++)
							{
								if (sample.procs[k].procidx == procidx)
								{
									found = k;
									ps = sample.procs[k];
									break;
								}
							}
							if (found == -1)
								ps.procidx = procidx;

							ulong value = sfile.Samples[sampleIdx].ival;
							switch (stype)
							{
								case sampleTypes.sampleProcIORead:
									ps.IORead += value;
									ps.IOReadRate += value / seconds;
									break;
								case sampleTypes.sampleProcIOWrite:
									ps.IOWrite += value;
									ps.IOWriteRate += value / seconds;
									break;
								case sampleTypes.sampleProcIOOther:
									ps.IOOther += value;
									ps.IOOtherRate += value / seconds;
									break;
								case sampleTypes.sampleProcKernel:
									// Kernel and user times are scaled by 1e-07 before they are
									// added, the same factor used for idle time above.
									ps.ProcKernel += value * 1e-07;
									ps.ProcKernelRate += value * 1e-07 / seconds;
									break;
								case sampleTypes.sampleProcUser:
									ps.ProcUser += value * 1e-07;
									ps.ProcUserRate += value * 1e-07 / seconds;
									break;
								case sampleTypes.sampleProcPF:
									ps.ProcPF += value;
									ps.ProcPFRate += value / seconds;
									break;
								// sampleIntCtrV6 entries leave the sums unchanged, but the process
								// still gets a procSample.
								case sampleTypes.sampleIntCtrV6:
									break;
							}

							// procSample is a struct, so the changed copy has to be written back
							// into the list.
							if (found == -1)
								sample.procs.Add(ps);
							else
								sample.procs[found] = ps;
						}
					}

					// lasttime changes only after the whole record, so all entries in one record
					// share the same base time.
					foreach (int procKey in seenProcs.Keys)
						sfile.Procs[procKey].lasttime = hdrTime;
					seenProcs.Clear();
					sampleIdx++;
					fs.samples.Add(sample);
					sampleCount++;
				}

				if (globalData.bGenerateDPTFAndHOTPROCESS)
				{
					try
					{
						DtConfigInfo.dptf_file.Close();
						DtConfigInfo.hot_proc_file.Close();
					}
					catch (Exception e)
					{
						globalData.addmsg("Warning: Exception closing DPTF or HOTPROCESS files :");
						globalData.addmsg("   " + e.ToString());
					}
				}

				// A mismatch with the header's sample count is only logged; the samples that were
				// read are kept.
				if (sampleCount != (long)file.hdr.nsamples)
					globalData.addmsg("File " + file.path + " nsamples was " + sampleCount.ToString() + " should have been " + file.hdr.nsamples.ToString());

				nsamples += sampleCount;

				// Adjust the end time of the file to its last sample
				if (sampleCount > 0)
				{
					DateTime lastSampleTime = fs.starttime.Add(TimeSpan.FromSeconds(fs.samples[sampleCount - 1].timestamp));
					TimeSpan gap = fs.endtime.Subtract(lastSampleTime);
					if (gap.TotalSeconds >= 60.0 || fs.endtime.CompareTo(fs.starttime) < 0)
					{
						globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + lastSampleTime.ToString());
						fs.endtime = lastSampleTime;
					}
				}
				else if (fs.endtime.CompareTo(fs.starttime) < 0)
				{
					DateTime newEnd = fs.starttime;
					globalData.addmsg("File " + file.path + " end time adjusted: was " + fs.endtime.ToString() + " is now " + newEnd.ToString());
					fs.endtime = newEnd;
				}

				fs.duration = fs.endtime.Subtract(fs.starttime);
				filesamples.Add(fs);
			}
			catch (Exception e)
			{
				globalData.addmsg("Warning: Exception Incorporating Sample File " + file.path + ":");
				globalData.addmsg("   " + e.ToString());
			}
		}

		// Classifies the processes and, if asked, folds unknown child processes into their parents
		private void aggregate_processes(smgr s, int[] proctrans, bool aggregate)
		{
			// Sets every record's type, stop_aggregation and algorithm, and counts each parent's
			// children. If aggregate is set, it then folds unknown leaf processes into their
			// parents from the leaves upward.
			for (int p = 0; p < s.Procs.Length; p++)
			{
				if ((s.Procs[p].flags & procBits.bitDummyProc) != 0)
				{
					s.Procs[p].stop_aggregation = true;
					s.Procs[p].type = processType.processUnknown;
					continue;
				}

				// Classification order: a procTable entry for the lowercased main-module name
				// wins. Next, the app flag, the store-app flag (version 6 and later) or a listing
				// in the foreground report make a process an application. A non-user SID then
				// makes it system, and anything left is unknown.
				string modname = s.Modules[s.Procs[p].main_module].modname.ToLowerInvariant();
				if (sysinfo.procTable.ContainsKey(modname))
				{
					procTableEntry entry = sysinfo.procTable[modname];
					s.Procs[p].type = entry.type;
					s.Procs[p].stop_aggregation = entry.stop_aggregation;
					s.Procs[p].alg = processTypeAlgorithm.algorithmTable;
				}
				else if ((s.Procs[p].flags & procBits.bitAppProc) != 0 ||
					(globalData.Version >= 6.0 && (s.Procs[p].flags & procBits.bitStoreAppProc) != 0 ||
					 fgndReports.times != null && fgndReports.times.exe_Dict.ContainsKey(modname)))
				{
					s.Procs[p].type = processType.processApplication;
					s.Procs[p].stop_aggregation = false;
					s.Procs[p].alg = processTypeAlgorithm.algorithmWindow;
				}
				else if (!IsUserSid(s.Procs[p].sid))
				{
					s.Procs[p].type = processType.processSystem;
					s.Procs[p].stop_aggregation = false;
					s.Procs[p].alg = processTypeAlgorithm.algorithmSID;
				}
				else
				{
					s.Procs[p].type = processType.processUnknown;
					s.Procs[p].stop_aggregation = false;
					s.Procs[p].alg = processTypeAlgorithm.algorithmNone;
				}

				// A parent index of 0 means no parent. Counting children lets the loop below find
				// the leaves.
				if (s.Procs[p].parent != 0)
					s.Procs[s.Procs[p].parent].nchildren++;
			}

			if (!aggregate)
				return;

			// Walk up from the leaves until nothing changes
			bool changed = true;
			// Each pass handles the current leaves and lowers their parents' child counts, so
			// parents become leaves in later passes. E.g. for the chain 5 → 2 → 1, pass 1 handles
			// 5, pass 2 handles 2, and pass 3 marks 1, which has no parent, so nothing changes and
			// the loop ends.
			while (changed)
			{
				changed = false;
				for (int p = 0; p < s.Procs.Length; p++)
				{
					if ((s.Procs[p].flags & (procBits.bitIdleProc | procBits.bitDummyProc)) != 0)
						continue;
					if (s.Procs[p].nchildren > 0)
						continue;
					if (s.Procs[p].processed)
						continue;
					s.Procs[p].processed = true;

					int parent = s.Procs[p].parent;
					if (parent == 0)
						continue;
					changed = true;
					s.Procs[parent].nchildren--;

					// Only unknown leaves fold. If the parent allows aggregation, its stats and
					// modules take in the child's, proctrans points to the parent, and the child
					// becomes ignored. A parent that already holds a child's stats carries them
					// upward when it folds in turn. Otherwise the child takes the parent's type if
					// that is application or system.
					if (s.Procs[p].type != processType.processUnknown)
						continue;

					if (!s.Procs[parent].stop_aggregation)
					{
						proctrans[p] = parent;
						for (int k = 0; k < s.Procs[parent].stats.Length; k++)
							s.Procs[parent].stats[k] += s.Procs[p].stats[k];
						s.Procs[p].type = processType.processIgnore;
						foreach (int mod in s.Procs[p].modules.Keys)
						{
							if (!s.Procs[parent].modules.ContainsKey(mod))
								s.Procs[parent].modules.Add(mod, s.Procs[p].modules[mod]);
						}
					}
					else if (s.Procs[parent].type == processType.processApplication || s.Procs[parent].type == processType.processSystem)
						s.Procs[p].type = s.Procs[parent].type;
				}
			}
		}

		private bool IsUserSid(string sid)
		{
			// SIDs starting with "S-1-5-21-" count as user accounts; any other SID leads
			// aggregate_processes to class the process as system.
			return sid.StartsWith("S-1-5-21-");
		}

		#endregion Sample_Files

		#region Results

		public SampleProcess[] MostIntenseProcesses()
		{
			// Applications with at least one busy sample, busiest first.
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processApplication && proc.Nbusy > 0)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByBusyTime));
			return result;
		}

		internal statistics_t Statistics
		{
			get { return _Statistics; }
		}

		public SampleTime[] SampleIntervals
		{
			get { return _SampleIntervals; }
		}

		public SampleProcess[] Processes(ProcessSortType sort)
		{
			// Sorted copy of all processes. Invocations and name sort ascending; IO, processor
			// time and busy time sort descending.
			SampleProcess[] result = new SampleProcess[_Processes.Count];
			mycomparer comparer = new mycomparer(sort);
			_Processes.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, comparer);
			return result;
		}

		public SampleProcess[] ApplicationProcesses()
		{
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processApplication)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByProcessorTime));
			return result;
		}

		public SampleProcess[] BackgroundProcesses()
		{
			// Only system-type processes, highest processor time first.
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processSystem)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByProcessorTime));
			return result;
		}

		public SampleProcess[] UnknownProcesses()
		{
			// Only unknown-type processes, highest processor time first.
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processUnknown)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByProcessorTime));
			return result;
		}

		public SampleProcess[] IntenseProcesses()
		{
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processApplication && proc.Nbusy > 0)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByBusyTime));
			return result;
		}

		public SampleProcess[] AllIntenseProcesses()
		{
			// Every non-system process with a busy sample, including unknown and ignored ones,
			// busiest first.
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType != processType.processSystem && proc.Nbusy > 0)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByBusyTime));
			return result;
		}

		internal SampleProcess[] DtreeProcesses()
		{
			// Busy applications ordered by processor time rather than by busy time.
			List<SampleProcess> list = new List<SampleProcess>(_Processes.Count);
			foreach (SampleProcess proc in _Processes)
			{
				if (proc.ProcessType == processType.processApplication && proc.Nbusy > 0)
					list.Add(proc);
			}
			SampleProcess[] result = new SampleProcess[list.Count];
			list.CopyTo(result, 0);
			Array.Sort<SampleProcess>(result, new mycomparer(ProcessSortType.ByProcessorTime));
			return result;
		}

		public void SystemTimes(out double BusyTime, out double BackgroundTime)
		{
			// BackgroundTime is filled from IdleTime.
			BusyTime = _Statistics.BusyTime;
			BackgroundTime = _Statistics.IdleTime;
		}

		public void BusyTimes(out double NetTime, out double DiskTime, out double ProcTime)
		{
			ProcTime = _Statistics.BusyProc;
			DiskTime = _Statistics.BusyDisk;
			NetTime = _Statistics.BusyNet;
		}

		// Modules whose instances differ between this and the second interval
		public SampleModule[] ChangedModules(Interval SecondInterval)
		{
			// Walks both module lists, sorted by lowercased file name, in step. For a module in
			// both lists the instances are joined, and more than one distinct instance marks it as
			// changed; e.g. a.dll at version 1 here and version 2 there. Modules found only in the
			// second interval count when they have several instances; modules found only here are
			// ignored.
			SampleModule[] result;
			if (changedModules != null)
			{
				result = new SampleModule[changedModules.Count];
				changedModules.CopyTo(result, 0);
				return result;
			}
			changedModules = new List<SampleModule>(10);

			SampleModule[] mine = new SampleModule[_Modules.Count];
			SampleModule[] theirs = new SampleModule[SecondInterval._Modules.Count];
			modcomparer comparer = new modcomparer();
			_Modules.CopyTo(mine, 0);
			SecondInterval._Modules.CopyTo(theirs, 0);
			Array.Sort<SampleModule>(mine, comparer);
			Array.Sort<SampleModule>(theirs, comparer);

			int i = 0;
			int j = 0;
			while (i < mine.Length && j < theirs.Length)
			{
				int cmp = mine[i].FileName.ToLowerInvariant().CompareTo(theirs[j].FileName.ToLowerInvariant());
				if (cmp == 0)
				{
					List<SampleModuleInstance> instances = new List<SampleModuleInstance>(10);
					foreach (SampleModuleInstance inst in mine[i]._Instances)
						instances.Add(inst);
					foreach (SampleModuleInstance other in theirs[j]._Instances)
					{
						bool found = false;
						foreach (SampleModuleInstance inst in instances)
						{
							if (inst.Equals(other))
							{
								found = true;
								break;
							}
						}
						if (!found)
							instances.Add(other);
					}
					if (instances.Count > 1)
					{
						SampleModule changed = new SampleModule();
						changed._FileName = mine[i]._FileName;
						changed._Instances = instances;
						changed._IsExe = mine[i]._IsExe;
						changed._Name = mine[i]._Name;
						changed.modidx = mine[i].modidx;
						changedModules.Add(changed);
					}
					i++;
					j++;
				}
				else if (cmp < 0)
				{
					i++;
				}
				else
				{
					if (theirs[j]._Instances.Count > 1)
						changedModules.Add(theirs[j]);
					j++;
				}
			}
			// Second-interval modules left over after this list ends go through the same
			// several-instances test.
			for (; j < theirs.Length; j++)
			{
				if (theirs[j]._Instances.Count > 1)
					changedModules.Add(theirs[j]);
			}

			result = new SampleModule[changedModules.Count];
			changedModules.CopyTo(result, 0);
			return result;
		}

		// Changed modules used by the given process in the second interval
		public SampleModule[] ChangedModules(Interval SecondInterval, SampleProcess Process)
		{
			// Keeps the changed modules loaded by the process's counterpart in the second
			// interval. The counterpart is found through the main module's file name in modhash
			// and prochash; if there is none, the result is empty.
			if (changedModules == null)
				ChangedModules(SecondInterval);

			string mainName = Process.MainModule.FileName.ToLowerInvariant();
			int procidx = -1;
			if (SecondInterval.modhash.ContainsKey(mainName))
			{
				int modidx = SecondInterval.modhash[mainName];
				if (SecondInterval.prochash.ContainsKey(modidx))
					procidx = SecondInterval.prochash[modidx];
			}

			List<SampleModule> list = new List<SampleModule>(changedModules.Count);
			foreach (SampleModule mod in changedModules)
			{
				bool inProcess = false;
				string name = mod.FileName.ToLowerInvariant();
				if (procidx >= 0 && SecondInterval.modhash.ContainsKey(name))
				{
					int modidx = SecondInterval.modhash[name];
					inProcess = SecondInterval._Processes[procidx].ContainsModule(modidx);
				}
				if (inProcess)
					list.Add(mod);
			}
			SampleModule[] result = new SampleModule[list.Count];
			list.CopyTo(result, 0);
			return result;
		}

		public double MaximumDiskBW
		{
			get { return _Statistics.MaxDiskBandwidth; }
		}

		public double MaximumNetBW
		{
			get { return _Statistics.MaxNetBandwidth; }
		}

		public double DeliveredDiskBW(out int confidence)
		{
			confidence = _Statistics.DiskBandwidthConfidence;
			return _Statistics.DeliveredDiskBandwidth;
		}

		public double DeliveredNetBW(out int confidence)
		{
			confidence = _Statistics.NetBandwidthConfidence;
			return _Statistics.DeliveredNetBandwidth;
		}

		public double BackgroundLoad
		{
			get { return _Statistics.BackgroundLoad; }
		}

		public void SlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc)
		{
			// Net and disk give the relative drop in delivered bandwidth, (this − second) / this;
			// e.g. 100 → 80 gives 0.2. It is 0 when either confidence is below 1 or this bandwidth
			// is 0. Proc works out to (secondLoad − load) / (1 − load); e.g. loads 0.2 and 0.3
			// give 0.1 / 0.8 = 0.125.
			int netConfidence, diskConfidence;
			double secondNet = SecondInterval.DeliveredNetBW(out netConfidence);
			double secondDisk = SecondInterval.DeliveredDiskBW(out diskConfidence);
			double secondLoad = SecondInterval.BackgroundLoad;

			if (_Statistics.NetBandwidthConfidence < 1 || netConfidence < 1 || _Statistics.DeliveredNetBandwidth == 0.0)
				Net = 0.0;
			else
				Net = (_Statistics.DeliveredNetBandwidth - secondNet) / _Statistics.DeliveredNetBandwidth;

			if (_Statistics.DiskBandwidthConfidence < 1 || diskConfidence < 1 || _Statistics.DeliveredDiskBandwidth == 0.0)
				Disk = 0.0;
			else
				Disk = (_Statistics.DeliveredDiskBandwidth - secondDisk) / _Statistics.DeliveredDiskBandwidth;

			Proc = ((1.0 - _Statistics.BackgroundLoad) - (1.0 - secondLoad)) / (1.0 - _Statistics.BackgroundLoad);
		}

		public void AppSlowdownPct(Interval SecondInterval, out double Net, out double Disk, out double Proc, out double All)
		{
			// Replays the second interval's samples with each counter scaled by the ratio of
			// second to this bandwidth or free processor share. It then reports the relative
			// change in busy time per counter and overall; e.g. network busy time 10 s → 12 s
			// gives 0.2.
			int netConfidence, diskConfidence;
			double netRatio, diskRatio, procRatio;
			double secondNet = SecondInterval.DeliveredNetBW(out netConfidence);
			double secondDisk = SecondInterval.DeliveredDiskBW(out diskConfidence);
			double secondLoad = SecondInterval.BackgroundLoad;

			if (_Statistics.NetBandwidthConfidence < 1 || netConfidence < 1 || _Statistics.DeliveredNetBandwidth == 0.0)
				netRatio = 1.0;
			else
				netRatio = secondNet / _Statistics.DeliveredNetBandwidth;

			if (_Statistics.DiskBandwidthConfidence < 1 || diskConfidence < 1 || _Statistics.DeliveredDiskBandwidth == 0.0)
				diskRatio = 1.0;
			else
				diskRatio = secondDisk / _Statistics.DeliveredDiskBandwidth;

			procRatio = (1.0 - secondLoad) / (1.0 - _Statistics.BackgroundLoad);

			// The order is disk, network, processor, so results are read back as ctrs[1] for
			// network, ctrs[0] for disk and ctrs[2] for processor.
			CtrData[] ctrs = new CtrData[] {
				new CtrData(ctrDisk, secondDisk, diskConfidence, diskRatio, BusyCutoff),
				new CtrData(ctrNet, secondNet, netConfidence, netRatio, BusyCutoff),
				new CtrData(ctrProc, 100.0, 3, procRatio, 0.9 * (1.0 - _Statistics.BackgroundLoad)) };
			ComputeNewTimes newTimes = new ComputeNewTimes(ctrs);
			newTimes.isamples(SecondInterval.filesamples);

			double netTime, diskTime, procTime;
			SecondInterval.BusyTimes(out netTime, out diskTime, out procTime);
			double busyTime, backgroundTime;
			SecondInterval.SystemTimes(out busyTime, out backgroundTime);
			double newBusy = newTimes.NewBusy;

			if (netTime == 0.0) Net = 0.0; else Net = (ctrs[1].busy - netTime) / netTime;
			if (diskTime == 0.0) Disk = 0.0; else Disk = (ctrs[0].busy - diskTime) / diskTime;
			if (procTime == 0.0) Proc = 0.0; else Proc = (ctrs[2].busy - procTime) / procTime;
			if (busyTime == 0.0) All = 0.0; else All = (newBusy - busyTime) / busyTime;
		}

		#endregion Results
	} // class Interval

}
