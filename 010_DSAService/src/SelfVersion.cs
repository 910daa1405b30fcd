/*
 * Caches the executing assembly's version, and its string form, in static fields that are each
 * filled on first read.
 */
using DSAUtility;
using System.Reflection;
using System;

namespace DSAService
{
    public class SelfVersion
    {
        private static Version _dsaVersion;
        private static string _dsaVersionString;

        public static string DsaVersionString => _dsaVersionString ?? (_dsaVersionString = DsaVersion.ToString());

        public static Version DsaVersion => _dsaVersion ?? (_dsaVersion = Assembly.GetExecutingAssembly().GetName().Version);
    }
}
