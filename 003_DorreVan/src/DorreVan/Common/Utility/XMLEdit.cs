/*
 * Edits or queries an XML file by XPath, and each call loads the whole file. XmlResolver is set to
 * null so external resources are not fetched. RemoveNode and AppendNode save the document back
 * over the same path. XPath is evaluated from the document element.
 */
using System.Xml;
using DorreVan.Common.Utility.Logging;

namespace DorreVan.Common.Utility
{
    public class XMLEdit
    {
        public XMLEdit()
        {
        }

        public void RemoveNode(string xmlFile, string xPath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(xmlFile);

            XmlNode removeNode = xmlDoc.DocumentElement.SelectSingleNode(xPath);

            if (removeNode != null)
            {
                removeNode.ParentNode.RemoveChild(removeNode);
            }

            // The file is rewritten even when no node matched.
            xmlDoc.Save(xmlFile);
        }

        public void AppendNode(string xmlFile, string xPath, string xmlString)
        {
            XmlDocument xmlDocIn = new XmlDocument();
            XmlDocument xmlDocNodeIn = new XmlDocument(); 
            xmlDocIn.XmlResolver = null;
            xmlDocNodeIn.XmlResolver = null;
 
            xmlDocIn.Load(xmlFile);
            xmlDocNodeIn.LoadXml(xmlString);

            XmlNode nodeIn  = xmlDocIn.DocumentElement.SelectSingleNode(xPath);
            XmlNode importNode = xmlDocIn.ImportNode(xmlDocNodeIn.DocumentElement, true);
            // Only the first match receives the imported copy. If nothing matches, nodeIn is null,
            // this call throws, and the file is left unsaved.
            nodeIn.AppendChild(importNode);

            xmlDocIn.Save(xmlFile);
        }

        public bool FindNode(string xmlFile, string xPath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(xmlFile);

            XmlNode findNode = xmlDoc.DocumentElement.SelectSingleNode(xPath);

            if (findNode != null)
            {
                return true;
            }
            return false;
        }
    }
}
