using DSAUtility;
using System;
using System.Diagnostics;
using System.IO;

namespace DSACore.Controllers.Computer
{
    /// <summary>
    /// This controller starts the creation of a DirectX report asynchronously.
    /// </summary>
    public class DirectXController : LoggingBaseClass
    {
        private const string DxDiagCommandLine = "dxdiag";
        private const string DxDiagCommandParameters = "/x";
        private const string DxReportName = "DXDiag.xml";
        #region DirectX Version

        /// <summary>
        /// The DirectX version installed on the device.
        /// </summary>
        public string DirectXVersion { get; set; }

        #endregion
        #region DirectX Report

        /// <summary>
        /// Kicks off the dxdiag with the parameters used to produce the DirectX report in XML format.
        /// </summary>
        public void StartDirectXReportAsync()
        {
            TraceMethodStart("", "StartDirectXReportAsync");
            try
            {
                var dxReportPath = DxReportPath();
                FileHelper fileHelper = new FileHelper();
                // An exception is thrown unless the safety check reports the path as safe, whether
                // or not the report exists yet. That exception is caught below, so in that case
                // dxdiag is not started.
                if (fileHelper.IsFileSafe(dxReportPath) != FileHelper.PathSafetyEnum.FileExists)
                {
                    throw new Exception(dxReportPath + " is not safe");
                }
                // The old report is deleted first so that a stale file is not mistaken for a new
                // one while dxdiag is still writing.
                if (File.Exists(dxReportPath))
                {
                    File.Delete(dxReportPath);
                }
                // The method does not wait for dxdiag. The report appears at the path later, so
                // callers must not expect it to exist when this returns.
                Process.Start(DxDiagCommandLine, DxInfoLaunchArguments(dxReportPath));
            }
            catch (Exception ex)
            {
                // All failures are only logged, so the caller gets no signal that the report was
                // not started.
                DsaUtility.Logging.TraceError(ex, GetType(), "", "StartDirectXReportAsync");
            }

            TraceMethodEnd("", "StartDirectXReportAsync");
        }

        /// <summary>
        /// Provides the path to the dxreport.xml file.
        /// </summary>
        /// <returns></returns>
        private static string DxReportPath()
        {
            return Path.Combine(DsaUtility.Logging.LogDirectory, DxReportName);
        }

        /// <summary>
        /// The parameters to provide to the dxdiag executable to output a dxreport.xml to a specific location.
        /// </summary>                                                                                           
        /// <returns></returns>
        private static string DxInfoLaunchArguments(string dxReportPath)
        {
            // The path is quoted so that a log directory containing spaces is passed to dxdiag as
            // one argument.
            return DxDiagCommandParameters + " \"" + dxReportPath + "\"";
        }
        #endregion
    }
}
