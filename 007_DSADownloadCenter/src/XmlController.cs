using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DSADownloadCenter
{
    /// <summary>
    /// Reads and writes the values of XML elements and attributes. An element's value is its
    /// trimmed text.
    /// </summary>
    public class XmlController
    {
        #region Attributes

        /// <summary>
        /// False, and value set to defaultValue, when the attribute is missing.
        /// </summary>
        public bool ReadStringAttribute(XmlNode node, string name, out string value, string defaultValue = null)
        {
            var attribute = node?.Attributes?[name];
            value = attribute?.Value ?? defaultValue;
            return attribute != null;
        }

        /// <summary>
        /// False, and value false, when the attribute is missing or not "true"/"false".
        /// </summary>
        public bool ReadBoolAttribute(XmlNode node, string name, out bool value)
        {
            value = false;
            return ReadStringAttribute(node, name, out var text) && bool.TryParse(text, out value);
        }

        #endregion

        #region Element values

        /// <summary>
        /// False when the node is missing.
        /// </summary>
        public bool ReadStringValue(XmlNode node, out string value)
        {
            value = node?.InnerText.Trim();
            return node != null;
        }

        /// <summary>
        /// An empty element gives null; false when the node is missing or its text no bool.
        /// </summary>
        public bool ReadBoolValue(XmlNode node, out bool? value)
        {
            value = null;
            if (!ReadStringValue(node, out var text))
                return false;
            if (text.Length == 0)
                return true;
            if (!bool.TryParse(text, out var parsed))
                return false;
            value = parsed;
            return true;
        }

        public XmlNode StringValueAsXmlNode(XmlDocument document, string name, string value, bool asCData)
        {
            var element = document.CreateElement(name);
            if (asCData)
                element.AppendChild(document.CreateCDataSection(value ?? ""));
            else
                element.InnerText = value ?? "";
            return element;
        }

        #endregion

        #region Child elements of the download-center documents

        /// <summary>
        /// The text of the child element, or null when it is missing or empty.
        /// </summary>
        internal string ReadChildString(XmlNode parent, string name)
        {
            ReadStringValue(parent[name], out var text);
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>
        /// The value of the child element: a number, bool, date (invariant culture) or enum name
        /// (any case). Null when it is missing or empty; a bad value adds an error.
        /// </summary>
        internal T? ReadChildValue<T>(XmlNode parent, string name, List<string> errors) where T : struct
        {
            var text = ReadChildString(parent, name);
            return text == null ? (T?)null : ParseValue<T>(text, name, errors);
        }

        /// <summary>
        /// The texts of the child elements of the child element (a list), empty when it is missing.
        /// </summary>
        internal List<string> ReadChildStrings(XmlNode parent, string name)
        {
            return parent[name]?.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText.Trim()).ToList() ?? new List<string>();
        }

        internal List<T> ReadChildValues<T>(XmlNode parent, string name, List<string> errors) where T : struct
        {
            return ReadChildStrings(parent, name).Select(text => ParseValue<T>(text, name, errors)).Where(v => v.HasValue).Select(v => v.Value).ToList();
        }

        private static T? ParseValue<T>(string text, string name, List<string> errors) where T : struct
        {
            try
            {
                if (typeof(T).IsEnum)
                    return (T)Enum.Parse(typeof(T), text, true);
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                errors.Add($"{name} has a bad value: {text}");
                return null;
            }
        }

        #endregion
    }
}
