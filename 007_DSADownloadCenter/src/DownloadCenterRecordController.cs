/*
 * Builds one DownloadCenterRecord from a record element, reading each child through XmlController.
 * XmlController gives null for a missing or empty child and adds a message to the shared errors
 * list when a value fails to parse. Every child of Files becomes one file. Parse failures are
 * found by the growth of the error count, so one list can collect messages for many records.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DSADownloadCenter
{
    /// <summary>
    /// Reads download-center records, one element each:
    /// &lt;Record&gt;&lt;RecordId/&gt;&lt;Name/&gt;&lt;Version/&gt;&lt;ReleaseDate/&gt;&lt;FileDate/&gt;&lt;Details/&gt;&lt;ExtendedDetails/&gt;
    /// &lt;Files&gt;&lt;File&gt;&lt;Name/&gt;&lt;Url/&gt;&lt;Size/&gt;&lt;Hash/&gt;&lt;OSes&gt;&lt;OS&gt;88002&lt;/OS&gt;&lt;/OSes&gt;&lt;/File&gt;&lt;/Files&gt;&lt;/Record&gt;
    /// </summary>
    public class DownloadCenterRecordController
    {
        private readonly XmlController _xml = new XmlController();

        /// <summary>
        /// Null, with the reasons added to errors, when the node has no RecordId or a bad value.
        /// </summary>
        public DownloadCenterRecord ReadDownloadCenterRecordFromXml(XmlNode node, List<string> errors)
        {
            // Messages already in the list come from earlier calls, so only messages added after
            // this count reject this record.
            var errorCount = errors.Count;
            // A RecordId that fails to parse adds its own error and also reaches the branch below,
            // which gives two messages.
            var recordId = node is XmlElement ? _xml.ReadChildValue<int>(node, "RecordId", errors) : null;
            if (recordId == null)
            {
                errors.Add($"No RecordId in {node?.OuterXml}");
                return null;
            }

            var record = new DownloadCenterRecord
            {
                RecordId = recordId.Value,
                Name = _xml.ReadChildString(node, "Name"),
                Version = _xml.ReadChildString(node, "Version"),
                ReleaseDate = _xml.ReadChildValue<DateTime>(node, "ReleaseDate", errors),
                FileDate = _xml.ReadChildValue<DateTime>(node, "FileDate", errors),
                Details = _xml.ReadChildString(node, "Details"),
                ExtendedDetails = _xml.ReadChildString(node, "ExtendedDetails")
            };
            // Every child element of Files counts as a file, whatever its name. A missing Size
            // becomes 0, and an OS id that fails to parse is left out of OSes but still adds an
            // error.
            foreach (XmlNode fileNode in node.SelectNodes("Files/*"))
            {
                record.Files.Add(new DownloadCenterFile
                {
                    Name = _xml.ReadChildString(fileNode, "Name"),
                    Url = _xml.ReadChildString(fileNode, "Url"),
                    Size = _xml.ReadChildValue<long>(fileNode, "Size", errors) ?? 0,
                    Hash = _xml.ReadChildString(fileNode, "Hash"),
                    OSes = _xml.ReadChildValues<DownloadCenterTypes.OperatingSystem>(fileNode, "OSes", errors)
                });
            }

            // A bad date, size or OS anywhere drops the whole record; for example, FileDate "soon"
            // adds one error and the result is null.
            return errors.Count == errorCount ? record : null;
        }
    }
}
