/*
 * Renders a SystemInventory as an HTML report by filling a template file's date and node markers
 * and writing the result to a file, by default in the log directory. GenerateReport dispatches on
 * output type to GenerateHtmlReport. That method loads the template, builds the node markup
 * recursively with GenerateNodeHtml, and checks the target path before writing. Failures are
 * logged and reported as false rather than thrown.
 */
using System;
using System.IO;
using System.Text;
using DSACore.Models;
using DSAUtility;
using SymbolicLinkSupport;

namespace DSACore.Controllers
{
    public class SystemReportController : LoggingBaseClass
    {
        private const string SCAN_DATE_TIME_MARKER = "###SCAN_DATE_TIME###";
        private const string SCAN_NODES_MARKER = "###NODES###";

        private string _reportFilePath;
        private string _templateFilePath;

        /// <summary>
        /// Built on first access and cached, so later reads return the same path even if the log
        /// directory changes afterwards.
        /// </summary>
        public string ReportFilePath
        {
            get
            {
                return _reportFilePath ??
                       (_reportFilePath = Path.Combine(DsaUtility.Logging.LogDirectory, "Detailed-System-Report.html"));
            }
        }

        private string TemplateFilePath
        {
            get
            {
                // Resolved against the application base directory, so the template must sit beside
                // the executable.
                return _templateFilePath ??
                       (_templateFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemReportTemplate.html"));
            }
        }

        public bool GenerateReport(SystemInventory systemInventory)
        {
            return GenerateReport(SystemReportOutputType.Html, systemInventory, ReportFilePath, TemplateFilePath);
        }

        public bool GenerateReport(SystemReportOutputType type, SystemInventory systemInventory, string reportFileName, string templateFileName)
        {
            var success = false;

            // Only Html is handled; any other type falls through and returns false.
            switch (type)
            {
                case SystemReportOutputType.Html:
                    success = GenerateHtmlReport(systemInventory, reportFileName, templateFileName);
                    break;
            }

            return success;
        }

        private bool GenerateHtmlReport(SystemInventory systemInventory, string reportFileName, string templateFileName)
        {
            TraceMethodStart($"reportFileName: {reportFileName}, templateFileName: {templateFileName}");

            if (LoadReportTemplate(templateFileName, out var reportTemplate))
            {
                try
                {
                    // Uses local time and the current culture's short date and time formats.
                    reportTemplate = reportTemplate.Replace(SCAN_DATE_TIME_MARKER, $"{DateTime.Now.ToShortDateString()} {DateTime.Now.ToShortTimeString()}");

                    //Populate system report

                    // Process all nodes 
                    var nodeStringBuilder = new StringBuilder();
                    // The root node itself is not rendered; each of its direct children becomes
                    // its own section at level 0.
                    foreach (var child in systemInventory.RootNode.Children)
                    {
                        GenerateNodeHtml(child, 0, nodeStringBuilder);
                    }

                    reportTemplate = reportTemplate.Replace(SCAN_NODES_MARKER, nodeStringBuilder.ToString());

                    var fileHelper = new FileHelper();
                    // The write only goes ahead when the helper reports the path as safe, whether or
                    // not the report exists yet.
                    if (fileHelper.IsFileSafe(reportFileName) != FileHelper.PathSafetyEnum.safeAndExists) return false;

                    // simple check for symlink or hardlinks
                    if (File.Exists(reportFileName))
                    {
                        var fileInfo = new FileInfo(reportFileName);
                        var hasHardLinks = FileHelper.HasHardLinks(reportFileName);

                        // If the existing report is a symbolic link or has hard links, the method
                        // returns false without writing.
                        if (fileInfo.IsSymbolicLink() || hasHardLinks)
                        {
                            TraceMethodEnd($"{false}");
                            return false;
                        }
                    }

                    File.WriteAllText(reportFileName, reportTemplate);

                    TraceMethodEnd($"{true}");
                    return true;
                }
                catch (Exception e)
                {
                    DsaUtility.Logging.TraceError(e, GetType());
                }
            }

            TraceMethodEnd($"{false}");
            return false;
        }

        private static void GenerateNodeHtml(SystemInventoryNode node, int level, StringBuilder nodeStringBuilder)
        {
            // Level 0 opens a section with a heading and a table, and deeper levels become rows
            // whose header class carries the depth. For example, child A at level 0 with child B
            // and grandchild C gives one section for A, holding rows classed level1 for B and
            // level2 for C.
            if (level == 0)
            {
                nodeStringBuilder.AppendLine("<section>");
                nodeStringBuilder.AppendLine($"<h3>{node.Name}</h3>");
                nodeStringBuilder.AppendLine("<table>");
                nodeStringBuilder.AppendLine("<tbody>");
            }
            else
            {
                nodeStringBuilder.AppendLine("<tr>");

                // Name-only nodes span both columns and get the extra device class; other nodes
                // put their value in a second cell.
                if (node.NameOnly)
                {
                    nodeStringBuilder.AppendLine($"<th class=\"level{level} device\" colspan=\"2\">{node.Name}</th>");
                }
                else
                {
                    nodeStringBuilder.AppendLine($"<th class=\"level{level}\">{node.Name}</th>");
                    nodeStringBuilder.AppendLine($"<td>{node.Value}</td>");
                }

                nodeStringBuilder.AppendLine("</tr>");
            }

            // Process all child nodes
            foreach (var child in node.Children)
            {
                GenerateNodeHtml(child, level + 1, nodeStringBuilder);
            }

            // The table is closed only after all descendants are added, so every row lands inside
            // its level-0 section.
            if (level == 0)
            {
                nodeStringBuilder.AppendLine("</tbody>");
                nodeStringBuilder.AppendLine("</table>");
                nodeStringBuilder.AppendLine("</section>");
                nodeStringBuilder.AppendLine();
            }
        }

        private bool LoadReportTemplate(string templateFileName, out string template)
        {
            TraceMethodStart($"templateFileName: {templateFileName}");

            // On any read failure the out value stays empty and false is returned, so the caller
            // skips the report.
            template = string.Empty;
            var success = false;

            try
            {
                template = File.ReadAllText(templateFileName);

                success = true;
            }
            catch (Exception e)
            {
                DsaUtility.Logging.TraceError(e, GetType());
            }
            
            TraceMethodEnd($"{success}");
            return success;
        }
    }
}
