/*
 * Manages reader config plugin entries. Reads come from PluginManager.ListAllPlugins, filtered to
 * ReaderConfigPluginInfo and keyed by full class name. Save and Delete edit PluginConfig.xml in
 * the plugin config directory, matching the plugin name against the Name attribute of
 * ReaderConfigPlugin elements under a Plugins root. Load, Count and DeleteAll each start from a
 * fresh ListAll call.
 */
using System.Collections.Generic;
using ELBETO.UniversalProgrammer.Base;
using System.Diagnostics;

namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public class XmlFileReaderConfigCardSetupMan : IReaderConfigSetupManager
    {
        /// <summary>
        /// Returns null when no plugin has this full class name; the whole list is rebuilt on each
        /// call.
        /// </summary>
        public ReaderConfigPluginInfo Load(string pluginClassName)
        {
            SortedList<string, ReaderConfigPluginInfo> existingPlugins = ListAll();

            if (existingPlugins.ContainsKey(pluginClassName))
            {
                return existingPlugins[pluginClassName];
            }
            else return null;
        }

        /// <summary>
        /// Returns false only when the file cannot be loaded. Otherwise it returns true once
        /// PluginManager.SavePluginInfoToXmlFile returns, and exceptions from the later steps
        /// propagate.
        /// </summary>
        public bool Save(ReaderConfigPluginInfo rdrCnfgPluginInfo)
        {                       
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            try
            {
                xmlDoc.Load(PluginManager.PLUGIN_CONFIG_FILE_DIRECTORY + "PluginConfig.xml");
            }
            catch (System.Exception ex)
            {
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
                return false;
            }

            System.Xml.XmlNode pluginNode = FindExistingPluginNode(xmlDoc, rdrCnfgPluginInfo.PluginName);

            if (pluginNode == null)
            {                
                // New entries are appended as the last child of the document root.
                pluginNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "ReaderConfigPlugin", "http://encoder-tools.example/schema");
                
                xmlDoc.DocumentElement.AppendChild(pluginNode);                
            }
            else
            {
                // RemoveAll clears the existing element's attributes and children, so the saved
                // info replaces the old entry rather than merging with it.
                pluginNode.RemoveAll();
            }

            PluginManager.SavePluginInfoToXmlFile(xmlDoc, pluginNode, rdrCnfgPluginInfo);
            
            return true;
        }

        private System.Xml.XmlNode FindExistingPluginNode(System.Xml.XmlDocument pluginConfigDoc, string pluginName)
        {
            // With any other root name no entry is found, so Save appends a new one and Delete
            // does nothing.
            if (pluginConfigDoc.DocumentElement.Name == "Plugins")
            {
                foreach (System.Xml.XmlNode n in pluginConfigDoc.DocumentElement.ChildNodes)
                {
                    if (n.Name == "ReaderConfigPlugin")
                    {
                        // Elements without a Name attribute are skipped, and the first match in
                        // document order wins.
                        System.Xml.XmlNode name = n.Attributes.GetNamedItem("Name");

                        if (name != null)
                        {
                            if (name.Value == pluginName)
                            {
                                return n;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Writes the file only when an entry was removed; any load, lookup or save exception is
        /// logged and swallowed.
        /// </summary>
        public void Delete(ReaderConfigPluginInfo rdrCnfgPluginInfo)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();

            try
            {
                xmlDoc.Load(PluginManager.PLUGIN_CONFIG_FILE_DIRECTORY + "PluginConfig.xml");
                System.Xml.XmlNode pluginNode = FindExistingPluginNode(xmlDoc, rdrCnfgPluginInfo.PluginName);

                if (pluginNode != null)
                {
                    pluginNode.ParentNode.RemoveChild(pluginNode);
                    xmlDoc.Save(PluginManager.PLUGIN_CONFIG_FILE_DIRECTORY + "PluginConfig.xml");
                }
            }
            catch (System.Exception ex)
            {
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
            }
        }

        public SortedList<string, ReaderConfigPluginInfo> ListAll()
        {
            return ListAll(false);
        }

        public SortedList<string, ReaderConfigPluginInfo> ListAll(bool EnabledOnly)
        {
            SortedList<string, ReaderConfigPluginInfo> readerConfigPlugins = new SortedList<string, ReaderConfigPluginInfo>();

            // Adding to the SortedList throws if two reader config plugins share a full class
            // name.
            foreach (PluginInfo pi in PluginManager.ListAllPlugins(false, true, false))
            {
                if (pi is ReaderConfigPluginInfo)
                {
                    // With EnabledOnly false every reader config plugin is kept; with true, only
                    // enabled ones are kept.
                    if (!EnabledOnly || pi.Enabled)
                    {
                        readerConfigPlugins.Add(pi.FullClassName, pi as ReaderConfigPluginInfo);
                    }
                }
            }

            return readerConfigPlugins;
        }

        public int Count()
        {
            return ListAll().Count;
        }

        public void DeleteAll()
        {
            // ListAll returns a new list, so removing file entries during the loop does not change
            // it; each Delete reloads and saves the file.
            foreach (ReaderConfigPluginInfo pluginInfo in ListAll().Values)
            {
                Delete(pluginInfo);
            }
        }
    }    
}
