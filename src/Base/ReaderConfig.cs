using System;
using System.Collections.Generic;
using System.Xml;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// The registry of reader-configuration plugins (PluginConfig.xml); the main code supplies
    /// the implementation.
    /// </summary>
    public interface IReaderConfigSetupManager
    {
        /// <summary>
        /// Null when no plugin has that full class name.
        /// </summary>
        ReaderConfigPluginInfo Load(string pluginClassName);
        /// <summary>
        /// The plugins by full class name.
        /// </summary>
        SortedList<string, ReaderConfigPluginInfo> ListAll(bool EnabledOnly);
    }

    /// <summary>
    /// A named reader configuration: the plugin that made it and the plugin's saved settings.
    /// </summary>
    public interface IConfigCard
    {
        string Name { get; }
        string FullClassName { get; set; }
        string ConfigData { get; set; }
        /// <summary>
        /// Stores the configuration under its name, replacing one of the same name.
        /// </summary>
        void Save();
    }

    public interface IReaderConfigDataManager
    {
        /// <summary>
        /// Every stored configuration, in file order.
        /// </summary>
        List<IConfigCard> ListAll();
        /// <summary>
        /// Null when no configuration has that name.
        /// </summary>
        IConfigCard LoadReaderConfig(string name);
        /// <summary>
        /// A configuration of that name to fill and Save; nothing is stored before Save.
        /// </summary>
        IConfigCard GenerateConfigCard(string name);
    }

    /// <summary>
    /// The named reader configurations, in ReaderConfigs.xml.
    /// </summary>
    internal class ReaderConfigStore : IReaderConfigDataManager
    {
        private const string ROOT = "ReaderConfigs";
        private static readonly object _sync = new object();
        private readonly string _path;

        internal ReaderConfigStore(string path)
        {
            _path = path;
        }

        public List<IConfigCard> ListAll()
        {
            List<IConfigCard> configs = new List<IConfigCard>();
            XmlDocument doc;
            lock (_sync)
            {
                doc = XmlStore.Load(_path, ROOT);
            }
            foreach (XmlElement e in XmlStore.Children(doc.DocumentElement, "ReaderConfig"))
            {
                List<XmlElement> data = XmlStore.Children(e, "ConfigData");
                configs.Add(new ReaderConfigCard(this, e.GetAttribute("Name"))
                {
                    FullClassName = e.GetAttribute("FullClassName"),
                    ConfigData = data.Count > 0 ? data[0].InnerText : string.Empty
                });
            }
            return configs;
        }

        public IConfigCard LoadReaderConfig(string name)
        {
            foreach (IConfigCard config in ListAll())
            {
                if (config.Name == name)
                    return config;
            }
            return null;
        }

        public IConfigCard GenerateConfigCard(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A reader configuration needs a name.", "name");
            return new ReaderConfigCard(this, name);
        }

        internal void Save(ReaderConfigCard config)
        {
            lock (_sync)
            {
                XmlDocument doc = XmlStore.Load(_path, ROOT);
                XmlElement element = null;
                foreach (XmlElement e in XmlStore.Children(doc.DocumentElement, "ReaderConfig"))
                {
                    if (e.GetAttribute("Name") == config.Name)
                        element = e;
                }
                if (element == null)
                {
                    element = doc.CreateElement("ReaderConfig");
                    doc.DocumentElement.AppendChild(element);
                }
                element.RemoveAll();
                element.SetAttribute("Name", config.Name);
                element.SetAttribute("FullClassName", config.FullClassName ?? string.Empty);
                XmlElement data = doc.CreateElement("ConfigData");
                data.InnerText = config.ConfigData ?? string.Empty;
                element.AppendChild(data);
                XmlStore.Save(doc, _path);
            }
        }
    }

    internal class ReaderConfigCard : IConfigCard
    {
        private readonly ReaderConfigStore _store;

        internal ReaderConfigCard(ReaderConfigStore store, string name)
        {
            _store = store;
            Name = name;
        }

        public string Name { get; private set; }
        public string FullClassName { get; set; }
        public string ConfigData { get; set; }

        public void Save()
        {
            _store.Save(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
