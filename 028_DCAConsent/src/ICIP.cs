/*
 * Records a consent choice and a machine GUID in the 64-bit view of HKEY_LOCAL_MACHINE, starts an
 * external service executable to install or uninstall it, and logs through SvcLogger.
 * RegistryManager uses two routes. The managed RegistryKey helpers (GetKeyValue, SetKeyValue,
 * DeleteKey) handle the consent and run values. The direct Advapi32 wrappers (GetValue, SetValue)
 * handle the GUID and the NUC marker. SetConsent writes the run entry before the consent DWORD,
 * and GetConsent maps that DWORD back to CONSENT_STATUS. Registry and service helpers report
 * failures through the static Program.Logger, which is an SvcLogger whose destination was fixed
 * when it was constructed.
 */
namespace DCAConsent {
    
    
    /// <summary>
    /// GetConsent returns Accepted for a stored 1 and NotAccepted for a stored 0. It returns
    /// NotSetOrInvalid for any other number, a missing value, a value of another type, or any read
    /// failure.
    /// </summary>
    public enum CONSENT_STATUS {
        
        Accepted,
        
        NotAccepted,
        
        NotSetOrInvalid,
    }
}
namespace DCAConsent {
    using System;
    using System.Text;
    using System.Diagnostics;
    using System.Threading;
    using System.Globalization;
    using System.IO;
    
    
    /// <summary>
    /// Which constructor runs decides the single destination (file, event log or console), stored
    /// in LogType and used by Log and Clear. File and event log writes are serialized on Lock.
    /// Every write failure is caught and dropped, so logging never throws to callers.
    /// </summary>
    public class SvcLogger {
        
        private string logFileNameString;
        
        public string LogFileNameString {
            get {
                return this.logFileNameString;
            }
            private set {
                this.logFileNameString = value;
            }
        }
        /// <summary>
        /// Compared in bytes against the log file's length when the file constructor runs. A file
        /// longer than 200000 bytes is deleted and started again.
        /// </summary>
        public readonly int MaxTextLength = 200000;
        /// <summary>
        /// Shared by file appends, file deletion, event log writes and event log clearing, so a
        /// clear cannot interleave with a write on the same instance.
        /// </summary>
        private readonly object Lock = new object();
        private const int LogTypeEventLog = 1;
        private const int LogTypeLogFile = 2;
        private const int LogTypeConsole = 3;
        private string LogFilePath = null;
        private string LogFileName = null;
        private EventLog EventLogger = null;
        private string EntryName = null;
        private const string DefaultLogName = "SURV8_ICIP.log";
        private int LogType = 0;
        
        /// <summary>
        /// The path fields are set only when the directory exists and entryname is non-empty.
        /// Otherwise LogFileName stays null, each later AddToLogFile throws inside its own try, and
        /// file logging does nothing. The start line is written before the size check. For a
        /// 250000-byte file, "logger start." is appended, the size exceeds 200000, the file is
        /// deleted, and "logger re-start." begins the new file.
        /// </summary>
        public SvcLogger(string logfilepath, string entryname, string logFileName = DefaultLogName) {
            LogType = LogTypeLogFile;
            LogFileNameString = logFileName;
            try {
                if (System.IO.Directory.Exists(logfilepath) && !string.IsNullOrEmpty(entryname)) {
                    LogFilePath = logfilepath;
                    LogFileName = Path.Combine(LogFilePath, LogFileNameString);
                    EntryName = entryname;
                    AddToLogFile(ConstructFullMsg(LogLevel.INFO, entryname, "logger start."));
                    if (File.Exists(LogFileName)) {
                        long fileSize = new System.IO.FileInfo(LogFileName).Length;
                        if (fileSize > MaxTextLength) {
                            // log file is getting too big. delete and start a new one
                            ClearLogFile();
                            AddToLogFile(ConstructFullMsg(LogLevel.INFO, entryname, "logger re-start."));
                        }
                    }
                }
            }
            catch (Exception) {
                // Resetting both fields after an exception leaves the logger in the same silent
                // state as a missing directory.
                LogFilePath = null;
                LogFileName = null;
            }
        }
        /// <summary>
        /// EventLogger and EntryName are assigned only after the test write succeeds. If that write
        /// throws, both stay null and AddToEventLogger skips every later write.
        /// </summary>
        public SvcLogger(EventLog eventlog, string entryname) {
            LogType = LogTypeEventLog;
            if (eventlog != null && !string.IsNullOrEmpty(entryname)) {
                try {
                    // test logging
                    eventlog.WriteEntry(ConstructFullMsg(LogLevel.INFO, entryname, "logger start."));
                    EventLogger = eventlog;
                    EntryName = entryname;
                }
                catch (Exception) {
                }
            }
        }
        /// <summary>
        /// Console mode keeps no handle, so the only state set here is EntryName. An empty name
        /// still selects console output, with an empty name segment in each line.
        /// </summary>
        public SvcLogger (string entryname) {
            LogType = LogTypeConsole;
            if (!string.IsNullOrEmpty(entryname)) {
                try {
                    EntryName = entryname;
                    Console.WriteLine(ConstructFullMsg(LogLevel.INFO, entryname, "logger start."));
                }
                catch (Exception) {
                }
            }
        }
        
        /// <summary>
        /// A finalizer runs on the finalizer thread at a time the runtime chooses, so the "logger
        /// end." line may appear late or after other objects are gone.
        /// </summary>
        ~SvcLogger() {
            Log(LogLevel.INFO, "logger end.");
        }
        
        /// <summary>
        /// Produces a line like "&lt;timestamp&gt;,WARNING:Main:disk full". The timestamp is
        /// month/day/year with a 24-hour time, formatted with the invariant culture so it doesn't
        /// change with the machine's locale.
        /// </summary>
        private string ConstructFullMsg(LogLevel loglevel, string entryname, string text) {
            return (DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "," + loglevel.ToString() + ":" + entryname + ":" + text);
        }
        
        /// <summary>
        /// AddToEventLogger maps DEBUG and INFO both to Information, WARNING to Warning and ERROR
        /// to Error. Any value outside the enum also becomes Information.
        /// </summary>
        public enum LogLevel {
            
            DEBUG = 1,
            
            INFO = 2,
            
            WARNING = 3,
            
            ERROR = 4,
        }
        
        public enum AtlErrorCodes {
            
            NO_OUTPUT_DATA_TO_REPORT = 1,
            
            ERROR_READING_INPUT_DATA = 2,
            
            ERROR_IN_PROCESSING = 3,
            
            OTHER_EXCEPTION = 4,
        }
        
        /// <summary>
        /// The line is built with the EntryName present at call time. If a constructor rejected its
        /// inputs, EntryName is null and string concatenation turns it into an empty segment.
        /// </summary>
        public void Log(LogLevel loglevel, string text) {
            String s = ConstructFullMsg(loglevel, EntryName, text);
            // Every constructor sets one of the three log types, so some branch always applies.
            switch (LogType) {
                case LogTypeEventLog:
                    AddToEventLogger(loglevel, s);
                    break;
                case LogTypeLogFile:
                    AddToLogFile(s);
                    break;
                case LogTypeConsole:
                    AddToConsole(s);
                    break;
            }
        }
        
        /// <summary>
        /// Clearing the event log removes every entry in that log, not only this logger's. Clearing
        /// a file deletes it, and the next append recreates it. Console mode has nothing to clear.
        /// </summary>
        public void Clear() {
            switch (LogType) {
                case LogTypeEventLog:
                    ClearEventLogger();
                    break;
                case LogTypeLogFile:
                    ClearLogFile();
                    break;
                case LogTypeConsole:
                    break;
            }
        }
        
        private void AddToEventLogger(LogLevel loglevel, string text) {
            EventLogEntryType type;
            switch (loglevel) {
                case LogLevel.DEBUG:
                    type = EventLogEntryType.Information;
                    break;
                case LogLevel.INFO:
                    type = EventLogEntryType.Information;
                    break;
                case LogLevel.ERROR:
                    type = EventLogEntryType.Error;
                    break;
                case LogLevel.WARNING:
                    type = EventLogEntryType.Warning;
                    break;
                default:
                    type = EventLogEntryType.Information;
                    break;
            }
            // A null EventLogger means the event log constructor's test write failed or its inputs
            // were rejected, so nothing is written.
            if (EventLogger != null) {
                lock (Lock) {
                    try {
                        EventLogger.WriteEntry(EntryName + text, type);
                    }
                    catch (Exception) {
                    }
                }
            }
        }
        
        private void AddToLogFile(string text) {
            lock (Lock) {
                try {
                    // FileMode.Append creates the file when missing and positions at its end. Each
                    // call opens, writes one line and closes, so no handle stays open between log
                    // calls.
                    using (FileStream fileStream = new FileStream(LogFileName, FileMode.Append, FileAccess.Write)) {
                        using (System.IO.TextWriter tw = new System.IO.StreamWriter(fileStream)) {
                            tw.WriteLine(text);
                        }
                        fileStream.Flush();
                    }
                }
                catch (Exception) {
                }
            }
        }
        
        private void AddToConsole(string text) {
            Console.WriteLine(text);
        }
        
        private void ClearEventLogger() {
            lock (Lock) {
                try {
                    if (EventLogger != null) EventLogger.Clear();
                }
                catch (Exception) {
                }
            }
        }
        
        /// <summary>
        /// File.Delete does nothing when the file doesn't exist, so clearing twice is harmless. The
        /// null check covers a file constructor that rejected its path.
        /// </summary>
        private void ClearLogFile() {
            lock (Lock) {
                try {
                    if (LogFileName != null) File.Delete(LogFileName);
                }
                catch (Exception) {
                }
            }
        }
    }
}
namespace DCAConsent.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            // The manager is created on first access and reused afterwards, with no locking around
            // the creation.
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DCAConsent.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            // While this stays null, ResourceManager lookups use the current thread's UI culture.
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        /// GetObject returns null for a name it can't find, and the cast passes null through. A
        /// resource of another type would throw InvalidCastException here.
        /// </summary>
        internal static System.Drawing.Bitmap border {
            get {
                object obj = ResourceManager.GetObject("border", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap install {
            get {
                object obj = ResourceManager.GetObject("install", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap logo {
            get {
                object obj = ResourceManager.GetObject("logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
namespace DCAConsent.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.3.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the single shared instance so that reads and writes of settings
        /// through Default are thread-safe.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
namespace DCAConsent {
    using System;
    
    
    public class ServiceManager {
        /// <summary>
        /// Static and never reset, so the count accumulates across every process started by
        /// SetService in this application.
        /// </summary>
        private static int numOutputLines = 0;
        
        private static readonly int MinuteInMilliSeconds = 60000;
        
        /// <summary>
        /// Counts only non-empty lines. Null data marks the end of the stream and empty lines are
        /// skipped.
        /// </summary>
        private static void OutputHandler(object sendingProcess, System.Diagnostics.DataReceivedEventArgs outLine) {
            if (!String.IsNullOrEmpty(outLine.Data)) {
                numOutputLines++;
            }
        }
        
        /// <summary>
        /// Starts the service executable from the default install folder with /install when active
        /// is true and /uninstall otherwise. It doesn't wait for that process to exit. Start
        /// failures are logged, and the method returns true in both cases, so callers can't use the
        /// result to detect failure.
        /// </summary>
        public static bool SetService (bool active) {
            try {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo = new System.Diagnostics.ProcessStartInfo(Intel.DCA.Config.Folders.DefaultInstallPathStr + "\\SurSvc.exe");
                process.StartInfo.Arguments = (active ? "/install" : "/uninstall");

                // UseShellExecute must be false for CreateNoWindow to take effect, so the
                // executable runs without a console window.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.RedirectStandardOutput = false;
                process.OutputDataReceived += OutputHandler;
                process.Start();
            }
            catch (Exception e) {
                Program.Logger.Log(SvcLogger.LogLevel.ERROR, ("Failed on SetService with " + e.Message));
                Program.Logger.Log(SvcLogger.LogLevel.ERROR, ("Trace: " + e.StackTrace));
            }
            return true;
        }
        
        public ServiceManager() {
        }
    }
}
namespace DCAConsent {
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using System.Text;
    using System.Diagnostics;
    using System.Threading;
    using System.Globalization;
    using System.IO;
    using Microsoft.Win32;
    using System.Linq;
    
    
    /// <summary>
    /// Holds key paths that the static constructor builds once, plus two registry access routes.
    /// Every default hive and view targets 64-bit HKEY_LOCAL_MACHINE, so callers need write rights
    /// there for most operations.
    /// </summary>
    internal class RegistryManager {
        
        private static string DEFAULT_SUR_REGISTRY;
        
        private static string NUC_REGISTRY;
        
        private static string CUSTOMIZATION_NAME;
        
        private static string CONSENT_REGISTRY;
        
        private static string ICIP_RUN_REGISTRY;
        
        private static string GUID_REGISTRY_KEY_NAME;
        
        /// <summary>
        /// Predefined root handle passed to each Advapi32 call in GetValue and SetValue.
        /// </summary>
        public static UIntPtr HKEY_LOCAL_MACHINE;
        
        private static string CONSENT_REGISTRY_KEY_NAME;
        
        private static string RUN_REGISTRY_KEY_NAME;
        
        /// <summary>
        /// Passed as dwOptions to RegCreateKeyEx. SetValue uses NonVolatile so the key persists
        /// across restarts.
        /// </summary>
        [Flags]
        public enum RegOption : int {
            NonVolatile = 0,
            Volatile = 1,
            CreateLink = 2,
            BackupRestore = 4,
            OpenLink = 8,
        }
        
        /// <summary>
        /// Mirrors the Win32 SECURITY_ATTRIBUTES layout. SetValue sets nLength to the marshalled
        /// size and leaves the descriptor null, so default security applies.
        /// </summary>
        public struct SECURITY_ATTRIBUTES {
            
            public int nLength;
            
            public System.IntPtr lpSecurityDescriptor;
            
            public bool bInheritHandle;
        }
        
        /// <summary>
        /// Receives whether RegCreateKeyEx created the key or opened an existing one. SetValue
        /// doesn't act on it.
        /// </summary>
        public enum RegResult {
            CreatedNewKey = 1,
            OpenedExistingKey = 2,
        }
        
        /// <summary>
        /// Access mask bits for RegCreateKeyEx. WOW64_64Key selects the 64-bit registry view even
        /// from a 32-bit process, which matches the Registry64 default of the managed helpers.
        /// </summary>
        [Flags]
        public enum RegSAM {
            QueryValue = 1,
            SetValue = 2,
            CreateSubKey = 4,
            EnumerateSubKeys = 8,
            Notify = 16,
            CreateLink = 32,
            WOW64_32Key = 512,
            WOW64_64Key = 256,
            WOW64_Res = 768,
            Read = 131097,
            Write = 131078,
            Execute = 131097,
            AllAccess = 983103,
        }
        
        /// <summary>
        /// Runs once before first use of the type. The NUC path includes the external custom
        /// install string, and CUSTOMIZATION_NAME comes from the entry assembly's informational
        /// version attribute.
        /// </summary>
        static RegistryManager() {
            RegistryManager.DEFAULT_SUR_REGISTRY = "SOFTWARE\\Intel\\SUR";
            RegistryManager.NUC_REGISTRY = RegistryManager.DEFAULT_SUR_REGISTRY + "\\Installers\\ESRV_SVC_" + Intel.DCA.Config.ID.CUSTOM_INSTALL_STRING + "\\TAG\\NUC";
            RegistryManager.CONSENT_REGISTRY = RegistryManager.DEFAULT_SUR_REGISTRY + "\\ICIP";
            RegistryManager.ICIP_RUN_REGISTRY = RegistryManager.DEFAULT_SUR_REGISTRY + "\\ICIP_RUN";
            RegistryManager.GUID_REGISTRY_KEY_NAME = "GUID";
            RegistryManager.CUSTOMIZATION_NAME = (System.Attribute.GetCustomAttribute(System.Reflection.Assembly.GetEntryAssembly(), typeof(System.Reflection.AssemblyInformationalVersionAttribute)) as System.Reflection.AssemblyInformationalVersionAttribute).InformationalVersion;
            RegistryManager.CONSENT_REGISTRY_KEY_NAME = "Consent";
            RegistryManager.RUN_REGISTRY_KEY_NAME = "run";
            // The Win32 predefined value for HKEY_LOCAL_MACHINE, used as the parent handle for the
            // native calls.
            RegistryManager.HKEY_LOCAL_MACHINE = new System.UIntPtr(0x80000002u);
        }
        
        /// <summary>
        /// Each native registry call returns a Win32 status code. The wrappers treat 0 as success
        /// and any other value as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("Advapi32.dll", EntryPoint="RegOpenKeyEx", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, int ulOptions, int samDesired, out UIntPtr hkResult);
        [System.Runtime.InteropServices.DllImportAttribute("Advapi32.dll", EntryPoint="RegQueryValueExW", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
        private static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, int lpReserved, out uint lpType, System.Text.StringBuilder lpData, ref uint lpcbData);
        [System.Runtime.InteropServices.DllImportAttribute("Advapi32.dll", EntryPoint="RegCloseKey", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
        private static extern uint RegCloseKey(UIntPtr hKey);
        [System.Runtime.InteropServices.DllImportAttribute("Advapi32.dll", EntryPoint="RegCreateKeyEx", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
        private static extern int RegCreateKeyEx(UIntPtr hKey, string lpSubKey, int Reserved, string lpClass, RegistryManager.RegOption dwOptions, RegistryManager.RegSAM samDesired, ref RegistryManager.SECURITY_ATTRIBUTES lpSecurityAttributes, out UIntPtr phkResult, out RegistryManager.RegResult lpdwDisposition);
        [System.Runtime.InteropServices.DllImportAttribute("advapi32.dll", EntryPoint="RegSetValueEx", CharSet=System.Runtime.InteropServices.CharSet.Unicode, SetLastError=true)]
        private static extern uint RegSetValueEx(UIntPtr hKey, string lpValueName, int Reserved, Microsoft.Win32.RegistryValueKind dwType, System.IntPtr lpData, int cbData);
        
        /// <summary>
        /// GetValue returns null on any open or query failure, and default(string) is null. A
        /// missing key or missing Release value therefore gives false, while any readable value,
        /// even an empty string, gives true.
        /// </summary>
        public static bool IsNUC () {
            try {
                return (!(GetValue(NUC_REGISTRY, "Release") == default(string)));
            }
            catch (Exception) {
            }
            return false;
        }
        
        public static CONSENT_STATUS GetConsent() {
            Int32 consent;
            try {
                // The unboxing cast throws when the value is missing (null) or isn't a DWORD. The
                // catch turns both cases into NotSetOrInvalid with a warning. GetKeyValue opens
                // through CreateSubKey, so reading can also create an empty ICIP key.
                consent = (int)GetKeyValue(CONSENT_REGISTRY, CONSENT_REGISTRY_KEY_NAME);
                Program.Logger.Log(SvcLogger.LogLevel.INFO, "Got Consent: \"" + consent + "\"");
                // A readable number other than 0 or 1, such as 2, is logged and then falls through
                // to NotSetOrInvalid.
                if (consent == 1) {
                    return CONSENT_STATUS.Accepted;
                }
                else if (consent == 0) {
                    return CONSENT_STATUS.NotAccepted;
                }
            }
            catch (Exception e) {
                Program.Logger.Log(SvcLogger.LogLevel.WARNING, "Couldn't get Consent: " + e.Message);
            }
            return CONSENT_STATUS.NotSetOrInvalid;
        }
        
        /// <summary>
        /// Returns the stored GUID when it parses to something other than Guid.Empty. Otherwise it
        /// generates a new one and, when set is true, stores it. With set false, a fresh GUID is
        /// returned but not saved, so later calls can return different values. If an exception
        /// occurs before any assignment, the result is an empty string.
        /// </summary>
        public static string GetOrSetGUID (Boolean set = true) {
            Guid theguid = Guid.Empty;
            string theGuidStr = string.Empty;
            bool regenerate = true;
            // check first if guid is in the registry
            try {
                string rguid = GetValue(DEFAULT_SUR_REGISTRY, GUID_REGISTRY_KEY_NAME);
                if (!string.IsNullOrEmpty(rguid)) {
                    // The bool result is ignored. TryParseGuid leaves Guid.Empty on a parse
                    // failure, so the Empty check below catches both unparseable and empty stored
                    // values.
                    TryParseGuid(rguid, out theguid);
                    if (theguid != Guid.Empty) {
                        theGuidStr = theguid.ToString("N");
                        regenerate = false;
                    }
                }
                // check if guid not in the registry or if it isnt valid
                if (regenerate) {
                    int tryoptions = 5, count = 0;
                    // Bounded at five attempts. The loop stops as soon as NewGuid yields a
                    // non-empty value.
                    while (theguid == Guid.Empty && count < tryoptions) {
                        theguid = Guid.NewGuid();
                        ++count;
                    }
                    theGuidStr = theguid.ToString("N");
                    // SetGUID logs its own failures, so a GUID that couldn't be stored is still
                    // returned to the caller.
                    if (set) SetGUID(theGuidStr);
                }
            }
            catch (Exception e) {
                Program.Logger.Log(SvcLogger.LogLevel.WARNING, "Couldn't get GUID: " + e.Message);
            }
            return theGuidStr.Replace("-", "").ToLower();
        }
        
        /// <summary>
        /// Stored as a string value through the native SetValue. A nonzero status becomes an
        /// exception, which is caught at once and logged as a warning, so callers never see a
        /// failure.
        /// </summary>
        public static void SetGUID(string guidStr) {
            try {
                uint eval = SetValue(DEFAULT_SUR_REGISTRY, GUID_REGISTRY_KEY_NAME, guidStr);
                if (eval != 0) {
                    throw new Exception("GUID was not written to registry succesfully");
                }
            }
            catch (Exception e) {
                Program.Logger.Log(SvcLogger.LogLevel.WARNING, "Couldn't get GUID: " + e.Message);
            }
        }
        
        /// <summary>
        /// The Guid constructor accepts the usual textual forms, with or without hyphens or braces.
        /// A null or malformed string throws, and that becomes a false result with Guid.Empty.
        /// </summary>
        public static bool TryParseGuid (string s, out Guid guid) {
            try {
                guid = new Guid(s);
                return true;
            }
            catch  {
                guid = Guid.Empty;
                return false;
            }
        }
        
        /// <summary>
        /// Reads a string value through the native API and returns null when opening the key or
        /// querying the value fails. The handle is closed on both the success and exception paths.
        /// </summary>
        public static string GetValue(string keyPath, string valueName) {
            StringBuilder data = null;
            uint result = 0;
            UIntPtr keyHandle = UIntPtr.Zero;
            try {
                // The access mask 0x0101 equals RegSAM.QueryValue (1) plus RegSAM.WOW64_64Key
                // (256), giving read-only query access in the 64-bit view.
                Int32 retVal = RegOpenKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, 0x0101, out keyHandle);
                if (retVal != 0) {
                    result = 1;
                }
                else {
                    UInt32 datasize = 1024;
                    data = new StringBuilder((Int32) datasize);
                    UInt32 type = 1;
                    // A value larger than the buffer makes the query return a nonzero status,
                    // which becomes a null result rather than a truncated string.
                    if (0 != RegQueryValueEx(keyHandle, valueName, 0, out type, data, ref datasize)) result = 1;
                }
                RegCloseKey(keyHandle);
            }
            catch (Exception e) {
                Program.Logger.Log(SvcLogger.LogLevel.ERROR, "Couldn't get value: " + e.Message);
                RegCloseKey(keyHandle);
            }
            if (result != 0) {
                data = null;
            }
            if (data != null) return data.ToString(); else return null;
        }
        
        /// <summary>
        /// Writes the run entry first and then the consent DWORD. True sets ICIP_RUN\run to DWORD
        /// 1, and false deletes the whole ICIP_RUN key. Exceptions from DeleteKey and SetKeyValue
        /// propagate to the caller, so a failed run step prevents the consent write.
        /// </summary>
        public static bool SetConsent (bool consent) {
            // A null informational version throws MissingFieldException before any registry
            // change.
            if (CUSTOMIZATION_NAME == null) { 
                CUSTOMIZATION_NAME = Intel.DCA.Config.ID.CUSTOM_INSTALL_STRING;
                throw new MissingFieldException("Distribuion name couldn't be found in the AssemblyInfo");
            }
            Int32 consentVal = consent ? 1 : 0;
            Program.Logger.Log(SvcLogger.LogLevel.INFO, "Setting consent to \"" + consentVal + "\"");
            if (consentVal == 1) {
                SetKeyValue(ICIP_RUN_REGISTRY, RUN_REGISTRY_KEY_NAME, 1, RegistryValueKind.DWord);
            }
            else {
                DeleteKey(DEFAULT_SUR_REGISTRY, ICIP_RUN_REGISTRY);
            }
            return SetKeyValue(CONSENT_REGISTRY, CONSENT_REGISTRY_KEY_NAME, consentVal, RegistryValueKind.DWord);
        }
        
        /// <summary>
        /// Opens the chosen hive and view, then opens subKey through CreateSubKey (creating it if
        /// absent), then deletes it. Because subKey is resolved from the hive root, callers pass a
        /// full path such as ICIP_RUN_REGISTRY. DeleteSubKey throws when the key has child keys,
        /// and every exception is rethrown.
        /// </summary>
        public static void DeleteKey(string Key, string subKey, RegistryHive Hive = RegistryHive.LocalMachine, RegistryView RegView = RegistryView.Registry64) {
            try {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(Hive, RegView)) {
                    using (var theKey = hklm.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
                        if (theKey != null) {
                            hklm.DeleteSubKey(subKey);
                        }
                    }
                }
            }
            catch (Exception) {
                throw;
            }
        }
        
        /// <summary>
        /// Because CreateSubKey opens or creates the key, a missing key yields an empty new key,
        /// and GetValue then returns null for the absent value. Exceptions such as access denied
        /// are rethrown rather than turned into null.
        /// </summary>
        public static Object GetKeyValue(string Key, string KeyName, RegistryHive Hive = RegistryHive.LocalMachine, RegistryView RegView = RegistryView.Registry64) {
            Object retval = null;
            try {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(Hive, RegView)) {
                    using (var theKey = hklm.CreateSubKey(Key, RegistryKeyPermissionCheck.ReadSubTree)) {
                        if (theKey != null) {
                            retval = theKey.GetValue(KeyName);
                        }
                        else retval = null;
                    }
                }
            }
            catch (Exception) {
                retval = null;
                throw;
            }
            return retval;
        }
        /// <summary>
        /// Opens or creates the key with write access and stores the value with the given kind.
        /// False is returned only when CreateSubKey yields null. Every exception is rethrown, so
        /// callers see errors as exceptions rather than false.
        /// </summary>
        public static Boolean SetKeyValue(string Key, string KeyName, Object KeyValue, RegistryValueKind kind = RegistryValueKind.String, RegistryHive Hive = RegistryHive.LocalMachine, RegistryView RegView = RegistryView.Registry64) {
            Boolean retval = true;
            try {
                RegistryKey hklm = RegistryKey.OpenBaseKey(Hive, RegView);
                using (var theKey = hklm.CreateSubKey(Key, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
                    if (theKey != null) {
                        theKey.SetValue(KeyName, KeyValue, kind);
                    }
                    else {
                        return false; 
                    }
                }
            }
            catch (Exception) {
                retval = false;
                throw;
            }
            return retval;
        }
        /// <summary>
        /// Creates or opens the key in the 64-bit view and writes the string as raw bytes through
        /// RegSetValueEx. It returns 0 on success and 1 when the create or set call reports a
        /// nonzero status.
        /// </summary>
        public static uint SetValue (string keyPath, string valueName, string Data, RegistryValueKind kind = RegistryValueKind.String) {
            SvcLogger lg = Program.Logger;
            uint result = 0;
            UIntPtr keyHandle = UIntPtr.Zero;
            try {
                SECURITY_ATTRIBUTES lpsa = new SECURITY_ATTRIBUTES();
                lpsa.nLength = Marshal.SizeOf(lpsa);
                lpsa.bInheritHandle = true;
                RegResult lpdwDisposition = RegResult.OpenedExistingKey;
                Int32 retVal = RegCreateKeyEx(HKEY_LOCAL_MACHINE, keyPath, 0, "", RegOption.NonVolatile, RegSAM.Write | RegSAM.WOW64_64Key,
                                              ref lpsa, out keyHandle, out lpdwDisposition);
                if (retVal != 0) {
                    result = 1;
                }
                else {
                    // The byte count includes the terminating null character. For "abc" with a
                    // 2-byte system char size, (3 + 1) * 2 = 8 bytes.
                    Int32 datasize = (Data.Length + 1) * Marshal.SystemDefaultCharSize;
                    // StringToHGlobalAuto uses the same system character size as the length above.
                    // The unmanaged copy is freed right after RegSetValueEx.
                    IntPtr memory = Marshal.StringToHGlobalAuto(Data);
                    if (0 != RegSetValueEx(keyHandle, valueName, 0, kind, memory, datasize)) {
                        result = 1;
                    }
                    Marshal.FreeHGlobal(memory);
                }
                RegCloseKey(keyHandle);
            }
            catch (Exception e) {
                lg.Log(SvcLogger.LogLevel.ERROR, "Couldn't get value: " + e.Message);
                RegCloseKey(keyHandle);
            }
            return result;
        }
    }
}
