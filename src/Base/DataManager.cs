using System;
using System.IO;
using System.Xml;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// Everything the screens keep: keys, reader configurations, plugin registry, SAM credentials.
    /// </summary>
    public interface IDataManager
    {
        ISamAuthManager SamAuthManager { get; }
        IKeyManager KeyManager { get; }
        IReaderConfigDataManager ReaderConfigDataMan { get; }
        IReaderConfigSetupManager ReaderConfigSetupMan { get; }
    }

    /// <summary>
    /// The data manager over one data folder: KeyDatabase.xml, ReaderConfigs.xml,
    /// SamCredentials.xml and PluginConfig.xml. Missing files read as empty and are created on
    /// the first change, except PluginConfig.xml, which is created empty at once because the
    /// plugin registry of the main code expects it.
    /// </summary>
    public class DataManager : IDataManager
    {
        private readonly IKeyManager _keyManager;
        private readonly IReaderConfigDataManager _readerConfigDataMan;
        private readonly IReaderConfigSetupManager _readerConfigSetupMan;
        private readonly ISamAuthManager _samAuthManager;

        /// <summary>
        /// Also points PluginManager.PLUGIN_CONFIG_FILE_DIRECTORY at the data folder.
        /// </summary>
        public DataManager(string dataFolder, IReaderConfigSetupManager readerConfigSetupMan)
        {
            if (string.IsNullOrEmpty(dataFolder))
                throw new ArgumentException("A data folder is required.", "dataFolder");
            string folder = Path.GetFullPath(dataFolder);
            _keyManager = new KeyDatabase(Path.Combine(folder, "KeyDatabase.xml"));
            _readerConfigDataMan = new ReaderConfigStore(Path.Combine(folder, "ReaderConfigs.xml"));
            _samAuthManager = new SamCredentialStore(Path.Combine(folder, "SamCredentials.xml"));
            _readerConfigSetupMan = readerConfigSetupMan;
            PluginManager.PLUGIN_CONFIG_FILE_DIRECTORY = folder;
            PluginManager.EnsurePluginConfigFile();
        }

        public ISamAuthManager SamAuthManager
        {
            get { return _samAuthManager; }
        }

        public IKeyManager KeyManager
        {
            get { return _keyManager; }
        }

        public IReaderConfigDataManager ReaderConfigDataMan
        {
            get { return _readerConfigDataMan; }
        }

        public IReaderConfigSetupManager ReaderConfigSetupMan
        {
            get { return _readerConfigSetupMan; }
        }
    }

    /// <summary>
    /// The secure-channel keys of the SAMs, by engine ID (case-insensitive), in SamCredentials.xml.
    /// </summary>
    internal class SamCredentialStore : ISamAuthManager
    {
        private readonly string _path;

        internal SamCredentialStore(string path)
        {
            _path = path;
        }

        public string GetSecureChannelKey(string engineId)
        {
            if (string.IsNullOrEmpty(engineId))
                return null;
            XmlDocument doc = XmlStore.Load(_path, "SamCredentials");
            foreach (XmlElement e in XmlStore.Children(doc.DocumentElement, "Sam"))
            {
                if (string.Equals(e.GetAttribute("EngineID"), engineId, StringComparison.OrdinalIgnoreCase))
                {
                    string key = e.GetAttribute("SecureChannelKey").Trim();
                    return key.Length > 0 ? key : null;
                }
            }
            return null;
        }
    }
}
