using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using ElbetoGlobal.Asn1.Messaging.Artemis;
using ElbetoGlobal.Asn1.Messaging.Artemis.Support;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using QuaroFen.Smartcard.CardEdge.Artemis.Interpreter;

namespace ELBETO.UniversalProgrammer.Base
{
    /// <summary>
    /// A plugin entry of PluginConfig.xml.
    /// </summary>
    public class PluginInfo
    {
        public string PluginName { get; set; }
        public string FullClassName { get; set; }
        /// <summary>
        /// File name of the plugin assembly, relative to the application folder.
        /// </summary>
        public string AssemblyName { get; set; }
        public bool Enabled { get; set; }

        public override string ToString()
        {
            return PluginName ?? string.Empty;
        }
    }

    /// <summary>
    /// A reader-configuration plugin and the SAM hive files its applets come from.
    /// </summary>
    public class ReaderConfigPluginInfo : PluginInfo
    {
        public ReaderConfigPluginInfo()
        {
            HiveFileNames = new List<string>();
        }

        public List<string> HiveFileNames { get; set; }
    }

    public class ProgressDialogEventArgs : EventArgs
    {
        public ProgressDialogEventArgs(string message, uint percentComplete)
        {
            Message = message;
            PercentComplete = percentComplete;
        }

        public string Message { get; private set; }
        public uint PercentComplete { get; private set; }
    }

    public enum AssemblyUploadResult
    {
        Success,
        AlreadyExists,
        FatalError
    }

    /// <summary>
    /// The plugin registry (PluginConfig.xml) and the SAM applets that plugins need.
    /// </summary>
    public class PluginManager
    {
        private const string READER_CONFIG_PLUGIN = "ReaderConfigPlugin";
        private const string PLUGIN_CONFIG_NAMESPACE = "http://encoder-tools.example/schema";

        private static readonly PluginManager _instance = new PluginManager();
        private static string _pluginConfigFileDirectory = WithSeparator(AppDomain.CurrentDomain.BaseDirectory);

        private PluginManager()
        {
        }

        public static PluginManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The folder of PluginConfig.xml, always ending with a separator. Defaults to the
        /// application folder; DataManager points it at its data folder.
        /// </summary>
        public static string PLUGIN_CONFIG_FILE_DIRECTORY
        {
            get { return _pluginConfigFileDirectory; }
            set { _pluginConfigFileDirectory = WithSeparator(value); }
        }

        public event EventHandler<ProgressDialogEventArgs> PluginUploadProgressNotification;

        /// <summary>
        /// The plugins of PluginConfig.xml in file order: ReaderConfigPlugin entries as
        /// ReaderConfigPluginInfo when readerConfigPlugins is set, other entries as PluginInfo
        /// when otherPlugins is set; with enabledOnly, enabled ones only. A file that cannot be
        /// read gives none (logged).
        /// </summary>
        public static IEnumerable<PluginInfo> ListAllPlugins(bool enabledOnly, bool readerConfigPlugins, bool otherPlugins)
        {
            List<PluginInfo> plugins = new List<PluginInfo>();
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(PLUGIN_CONFIG_FILE_DIRECTORY + "PluginConfig.xml");
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(typeof(PluginManager), TraceEventType.Error, ex);
                return plugins;
            }

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e == null)
                    continue;
                bool isReaderConfig = e.LocalName == READER_CONFIG_PLUGIN;
                if (isReaderConfig ? !readerConfigPlugins : !otherPlugins)
                    continue;

                PluginInfo info = isReaderConfig ? new ReaderConfigPluginInfo() : new PluginInfo();
                info.PluginName = e.GetAttribute("Name");
                info.FullClassName = e.GetAttribute("FullClassName");
                info.AssemblyName = e.GetAttribute("AssemblyName");
                info.Enabled = XmlStore.BoolAttribute(e, "Enabled");
                if (isReaderConfig)
                {
                    foreach (XmlElement hive in XmlStore.Children(e, "HiveFile"))
                        ((ReaderConfigPluginInfo)info).HiveFileNames.Add(hive.InnerText.Trim());
                }
                if (!enabledOnly || info.Enabled)
                    plugins.Add(info);
            }
            return plugins;
        }

        /// <summary>
        /// Writes the plugin into its (empty) node and saves the document as PluginConfig.xml.
        /// </summary>
        public static void SavePluginInfoToXmlFile(XmlDocument doc, XmlNode node, PluginInfo info)
        {
            XmlElement e = (XmlElement)node;
            e.SetAttribute("Name", info.PluginName ?? string.Empty);
            e.SetAttribute("FullClassName", info.FullClassName ?? string.Empty);
            e.SetAttribute("AssemblyName", info.AssemblyName ?? string.Empty);
            e.SetAttribute("Enabled", XmlConvert.ToString(info.Enabled));

            ReaderConfigPluginInfo readerConfigInfo = info as ReaderConfigPluginInfo;
            if (readerConfigInfo != null && readerConfigInfo.HiveFileNames != null)
            {
                foreach (string hiveFileName in readerConfigInfo.HiveFileNames)
                {
                    XmlElement hive = doc.CreateElement("HiveFile", e.NamespaceURI);
                    hive.InnerText = hiveFileName;
                    e.AppendChild(hive);
                }
            }
            XmlStore.Save(doc, PLUGIN_CONFIG_FILE_DIRECTORY + "PluginConfig.xml");
        }

        /// <summary>
        /// Installs the applet on the reader's SAM. AlreadyExists when the SAM holds an applet of
        /// that name; FatalError on any other failure (logged).
        /// </summary>
        public AssemblyUploadResult UploadSamAppletAssembly(string readerName, AssemblyInfo assembly)
        {
            string name = assembly == null ? "?" : assembly.Name + " " + assembly.Version;
            try
            {
                OnProgress("Uploading " + name + " to the SAM...", 0u);
                using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(readerName))
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    sam.UploadAssembly(assembly);
                }
                OnProgress("Uploaded " + name + ".", 100u);
                return AssemblyUploadResult.Success;
            }
            catch (ArtemisMessageException ex) when (ex.ErrorCode == ErrorCode.EnumType.AssemblyAlreadyExists)
            {
                Logging.Instance.LogEvent(this, TraceEventType.Warning, "The SAM of {0} already holds {1}.", readerName, name);
                return AssemblyUploadResult.AlreadyExists;
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
                return AssemblyUploadResult.FatalError;
            }
        }

        /// <summary>
        /// Removes every non-essential applet from the reader's SAM; errors reach the caller.
        /// </summary>
        public void ClearAllNonEssentialAssembliesFromSam(string readerName)
        {
            OnProgress("Removing applets from the SAM...", 0u);
            using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(readerName))
            using (ArtemisSam sam = dispatcher.GetArtemisSam())
            {
                sam.ClearNonEssentialAssemblies();
            }
            OnProgress("Applets removed from the SAM.", 100u);
        }

        /// <summary>
        /// Writes an empty registry (root Plugins) when PluginConfig.xml is missing.
        /// </summary>
        internal static void EnsurePluginConfigFile()
        {
            string path = PLUGIN_CONFIG_FILE_DIRECTORY + "PluginConfig.xml";
            try
            {
                if (File.Exists(path))
                    return;
                XmlDocument doc = new XmlDocument();
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                doc.AppendChild(doc.CreateElement("Plugins", PLUGIN_CONFIG_NAMESPACE));
                XmlStore.Save(doc, path);
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(typeof(PluginManager), TraceEventType.Error, ex);
            }
        }

        private void OnProgress(string message, uint percent)
        {
            EventHandler<ProgressDialogEventArgs> handler = PluginUploadProgressNotification;
            if (handler != null)
                handler(this, new ProgressDialogEventArgs(message, percent));
        }

        private static string WithSeparator(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return string.Empty;
            char last = folder[folder.Length - 1];
            return last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}
