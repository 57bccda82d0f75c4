using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// Small helpers for the XML files of the data folder. A missing file reads as an empty
    /// document; saving creates the folder when needed.
    /// </summary>
    internal static class XmlStore
    {
        internal static XmlDocument Load(string path, string rootName)
        {
            XmlDocument doc = new XmlDocument();
            if (File.Exists(path))
            {
                doc.Load(path);
                if (doc.DocumentElement == null || doc.DocumentElement.LocalName != rootName)
                    throw new InvalidDataException(path + ": the root element must be <" + rootName + ">.");
            }
            else
            {
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement(rootName));
            }
            return doc;
        }

        internal static void Save(XmlDocument doc, string path)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            doc.Save(path);
        }

        /// <summary>
        /// The child elements with that local name, in document order.
        /// </summary>
        internal static List<XmlElement> Children(XmlNode parent, string name)
        {
            List<XmlElement> result = new List<XmlElement>();
            if (parent == null)
                return result;
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.LocalName == name)
                    result.Add(element);
            }
            return result;
        }

        /// <summary>
        /// The first child element with that local name, created at the end when absent.
        /// </summary>
        internal static XmlElement Child(XmlElement parent, string name)
        {
            List<XmlElement> children = Children(parent, name);
            if (children.Count > 0)
                return children[0];
            XmlElement child = parent.OwnerDocument.CreateElement(name, parent.NamespaceURI);
            parent.AppendChild(child);
            return child;
        }

        internal static int IntAttribute(XmlElement element, string name)
        {
            int value;
            return int.TryParse(element.GetAttribute(name), out value) ? value : 0;
        }

        internal static bool BoolAttribute(XmlElement element, string name)
        {
            string text = element.GetAttribute(name).Trim();
            return text.Length > 0 && XmlConvert.ToBoolean(text.ToLowerInvariant());
        }
    }
}
