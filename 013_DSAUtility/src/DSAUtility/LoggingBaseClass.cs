using System;
using System.Runtime.CompilerServices;

namespace DSAUtility
{
    /// <summary>
    /// Base of the classes that log the start and end of their methods; the calling method's name
    /// is filled in when none is given.
    /// </summary>
    public class LoggingBaseClass
    {
        protected void TraceMethodStart(string arguments = "", [CallerMemberName] string functionName = "")
        {
            TraceMethodStart(GetType(), arguments, functionName);
        }

        protected void TraceMethodEnd(string result = "", [CallerMemberName] string functionName = "")
        {
            TraceMethodEnd(GetType(), result, functionName);
        }

        public static void TraceMethodStart(Type type, string arguments = "", [CallerMemberName] string functionName = "")
        {
            DsaUtility.Logging.TraceInformation("Start " + arguments, type, "", functionName);
        }

        public static void TraceMethodEnd(Type type, string result = "", [CallerMemberName] string functionName = "")
        {
            DsaUtility.Logging.TraceInformation("End " + result, type, "", functionName);
        }
    }
}
