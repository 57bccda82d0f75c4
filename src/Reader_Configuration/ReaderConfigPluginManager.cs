using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ELBETO.UniversalProgrammer.Base;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using QuaroFen.Smartcard.CardEdge.Artemis.Interpreter;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// Creates the reader-configuration plugins registered in PluginConfig.xml and checks their SAM
    /// applets (hive files). The caller sets DataManager before the first use.
    /// </summary>
    public class ReaderConfigPluginManager
    {
        /// <summary>
        /// Raised when installing a plugin's applets meets an issue the user may override, e.g. the
        /// SAM holds another version of a hive applet than the plugin ships.
        /// </summary>
        public class PluginInstallIssueEventArgs : EventArgs
        {
            public PluginInstallIssueEventArgs(string issueMessage)
            {
                IssueMessage = issueMessage;
            }

            public string IssueMessage { get; private set; }

            /// <summary>
            /// Set by a handler to go ahead anyway (the applet on the SAM is replaced).
            /// </summary>
            public bool Override { get; set; }
        }

        private static readonly ReaderConfigPluginManager _instance = new ReaderConfigPluginManager();

        private readonly Dictionary<string, IReaderConfigPlugin> _plugins = new Dictionary<string, IReaderConfigPlugin>();
        private readonly object _lock = new object();

        private ReaderConfigPluginManager()
        {
        }

        public static ReaderConfigPluginManager Instance
        {
            get { return _instance; }
        }

        public IDataManager DataManager { get; set; }

        public event EventHandler<PluginInstallIssueEventArgs> PluginInstallIssueEvent;

        /// <summary>
        /// Returns the plugin whose class has this full name, creating it on first use from the
        /// assembly that its PluginConfig.xml entry names (relative to the application's base
        /// directory). Later calls return the same instance. Null when it cannot be created.
        /// </summary>
        public IReaderConfigPlugin GetPlugin(string fullClassName)
        {
            if (string.IsNullOrEmpty(fullClassName))
                return null;

            lock (_lock)
            {
                IReaderConfigPlugin plugin;
                if (_plugins.TryGetValue(fullClassName, out plugin))
                    return plugin;

                try
                {
                    ReaderConfigPluginInfo info = DataManager.ReaderConfigSetupMan.Load(fullClassName);
                    if (info == null || string.IsNullOrEmpty(info.AssemblyName))
                    {
                        Logging.Instance.LogEvent(this, TraceEventType.Error, "No plugin registered for class {0}.", fullClassName);
                        return null;
                    }

                    Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, info.AssemblyName));
                    Type type = assembly.GetType(fullClassName, true);
                    plugin = Activator.CreateInstance(type) as IReaderConfigPlugin;
                    if (plugin == null)
                    {
                        Logging.Instance.LogEvent(this, TraceEventType.Error, "Class {0} in {1} is not a reader configuration plugin.", fullClassName, info.AssemblyName);
                        return null;
                    }

                    _plugins.Add(fullClassName, plugin);
                    return plugin;
                }
                catch (Exception ex)
                {
                    Logging.Instance.LogEvent(this, TraceEventType.Error, "Unable to load reader configuration plugin {0}.", fullClassName);
                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Tells whether the applet of a hive file (its first assembly) is on the reader's SAM;
        /// version gets the hive file's version. When the SAM holds another version of it,
        /// PluginInstallIssueEvent is raised: with Override set the result is false, so the caller
        /// replaces it; otherwise true and the SAM's version stays.
        /// </summary>
        public bool AppletDllExistOnSam(string readerName, string dllPath, out Version version)
        {
            List<AssemblyInfo> hive = new AssemblyConfigReader().Parse(dllPath);
            if (hive == null || hive.Count == 0)
                throw new InvalidDataException("The hive file " + dllPath + " names no applet.");
            AssemblyInfo applet = hive[0];
            version = applet.Version;

            List<AssemblyInfo> onSam;
            using (IUniversalEncoderDispatcher dispatcher = DispatcherFactory.BuildDispatcher(readerName))
            {
                using (ArtemisSam sam = dispatcher.GetArtemisSam())
                {
                    onSam = sam.ListAssemblies();
                }
            }

            foreach (AssemblyInfo installed in onSam)
            {
                if (!string.Equals(installed.Name, applet.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                if (installed.Version == applet.Version)
                    return true;

                PluginInstallIssueEventArgs issue = new PluginInstallIssueEventArgs(string.Format(
                    "The SAM of \"{0}\" holds version {1} of the applet \"{2}\"; the plugin ships version {3}.\nPress OK to replace it with version {3}, or Cancel to keep version {1}.",
                    readerName, installed.Version, applet.Name, applet.Version));
                OnPluginInstallIssue(issue);
                return !issue.Override;
            }
            return false;
        }

        /// <summary>
        /// The full paths of the hive files found in the application's base directory, in the
        /// given order. Missing files are logged and left out.
        /// </summary>
        public static List<string> FindSamHiveFiles(List<string> hiveFileNames)
        {
            List<string> paths = new List<string>();
            if (hiveFileNames == null)
                return paths;

            foreach (string fileName in hiveFileNames)
            {
                if (string.IsNullOrEmpty(fileName))
                    continue;
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
                if (File.Exists(path))
                    paths.Add(path);
                else
                    Logging.Instance.LogEvent(typeof(ReaderConfigPluginManager), TraceEventType.Warning, "SAM hive file not found: {0}", path);
            }
            return paths;
        }

        /// <summary>
        /// Applet installs run on a worker thread. A handler on a control is run on that control's
        /// thread (so it can show a message box); handlers of disposed controls are skipped.
        /// </summary>
        private void OnPluginInstallIssue(PluginInstallIssueEventArgs e)
        {
            EventHandler<PluginInstallIssueEventArgs> handlers = PluginInstallIssueEvent;
            if (handlers == null)
                return;

            foreach (EventHandler<PluginInstallIssueEventArgs> handler in handlers.GetInvocationList())
            {
                Control control = handler.Target as Control;
                if (control != null && control.IsDisposed)
                    continue;

                ISynchronizeInvoke target = handler.Target as ISynchronizeInvoke;
                if (target != null && target.InvokeRequired)
                    target.Invoke(handler, new object[] { this, e });
                else
                    handler(this, e);
            }
        }
    }
}
