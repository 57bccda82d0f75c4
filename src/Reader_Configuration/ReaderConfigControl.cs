/*
 * Hosts one reader-configuration plugin at a time: the user picks an encoder (reader) and a
 * plugin, and the plugin's own control is placed in the scrollable area while a docked side panel
 * shows the engine ID and credit counters. Selecting a plugin runs LoadPluginToForm and then
 * VerifySamForCurrentPluginIsGoodToGo, which uploads the plugin's SAM applet DLLs on a worker
 * thread while a modal progress dialog blocks the UI thread until that thread closes it.
 * _currentReaderPlugin, _pluginInfo and _techSwitchProgressDlg are shared across these paths, and
 * _techSwitchProgressDlg is touched from both threads through Invoke. Saving and opening
 * configurations go through DataManager.ReaderConfigDataMan, keyed by the plugin type's full class
 * name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraBars.Docking;
using ELBETO.UniversalProgrammer.Base;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using QuaroFen.Smartcard.CardEdge.Artemis.Interpreter;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using System.Diagnostics;
using DevExpress.XtraEditors;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// The encoder combo's change handler is attached only between ControlSelected and
    /// ControlDeselected, so those two calls must stay paired or the handler runs once per extra
    /// attach.
    /// </summary>
    public class ReaderConfigControl : UserControl, IUniversalEncoderControl
    {
        /// <summary>
        /// Created and shown modally on the UI thread by StartBusy; StopBusy closes it from
        /// whichever thread finishes the work.
        /// </summary>
        protected BusyDialog _busyDialog;
        /// <summary>
        /// Set by VerifySamIsGoodToGo before the upload thread starts; that thread routes progress
        /// text to it and, in its finally block, closes it on the UI thread and sets it back to
        /// null.
        /// </summary>
        protected ProgressDialog _techSwitchProgressDlg;


        /// <summary>
        /// Set true for the duration of the operation run by ThreadBusyOp and cleared in its
        /// finally block; volatile so the worker thread's writes are seen by other threads.
        /// </summary>
        protected volatile bool _samCommInProgress = false;
        /// <summary>
        /// Null until LoadPluginToForm gets a plugin; CreateConfigCard and SaveReaderConfig check
        /// for null before using it.
        /// </summary>
        protected IReaderConfigPlugin _currentReaderPlugin;
        /// <summary>
        /// Refilled by BindForm; OpenReaderConfig checks a saved config's FullClassName against its
        /// keys before loading the plugin.
        /// </summary>
        protected SortedList<string, ReaderConfigPluginInfo> _pluginInfo;

        private XtraScrollableControl xtraScrollableControl1;
        private DockManager dockManager1;
        private DockPanel dockPanel1;
        private ControlContainer dockPanel1_Container;
        private TextEdit txtEngineID;
        private LabelControl labelControl2;
        private LabelControl labelControl1;
        private ComboBoxEdit ddlSelectedEncoder;
        private LabelControl labelControl3;
        private ComboBoxEdit ddlPluginList;
        private TextEdit txtRemainingCredits;
        private LabelControl labelControl4;
        private LabelControl labelControl5;
        private SpinEdit spinCreditsToTransfer;
        private TextEdit txtCreditsOnCard;
        private LabelControl labelControl6;

        /// <summary>
        /// One-shot flag read by NotifySamCommComplete, which clears it before firing
        /// ConnectionsSuspendedNotification.
        /// </summary>
        protected volatile bool _notifyWhenSamCommComplete = false;
        protected EventHandler ConnectionsSuspendedNotification = null;

        private System.ComponentModel.IContainer components = null;

        
        /// <summary>
        /// InitializeComponent must run first so the combo exists before PopulateEncoderList fills
        /// it; the subscription is on a singleton, so install issues raised by the manager reach
        /// this control's message box.
        /// </summary>
        public ReaderConfigControl()
        {
            InitializeComponent();
            PopulateEncoderList();
            ReaderConfigPluginManager.Instance.PluginInstallIssueEvent += Instance_PluginInstallIssueEvent;
        }

        /// <summary>
        /// Every data access in this control goes through the plugin manager singleton's data
        /// manager.
        /// </summary>
        public IDataManager DataManager
        {
            get { return ReaderConfigPluginManager.Instance.DataManager; }
        }

        public string SelectedEncoder
        {
            // The list is refilled first so a reader that appeared since the last fill can be
            // chosen; an unknown value leaves the first reader selected by PopulateEncoderList.
            set
            {
                PopulateEncoderList();
                if (ddlSelectedEncoder.Properties.Items.Contains(value))
                {
                    ddlSelectedEncoder.SelectedItem = value;
                }
            }
            get
            {
                // Returns null when the list is empty and nothing is selected; callers treat null
                // as "no encoder".
                return ddlSelectedEncoder.SelectedIndex >= 0 ? ddlSelectedEncoder.SelectedItem.ToString() : null;
            }

        }


        /// <summary>
        /// Replaces the items with the readers UEReaderManager reports now and selects the first,
        /// so a non-empty list always ends with a selection.
        /// </summary>
        private void PopulateEncoderList()
        {
            ddlSelectedEncoder.Properties.Items.Clear();
            List<string>Encoders = UEReaderManager.GetAvailableReaders();
            ddlSelectedEncoder.Properties.Items.AddRange(Encoders);
            if (ddlSelectedEncoder.Properties.Items.Count > 0)
                ddlSelectedEncoder.SelectedIndex = 0;
        }
        
        /// <summary>
        /// Order matters: the combo is synced to the current SAM's reader before the change handler
        /// is attached, so this sync does not call SetCurrentReader; then the plugin list is
        /// rebuilt and the current plugin initialized and checked against the SAM.
        /// </summary>
        public void ControlSelected()
        {
            try
            {
                if (TitleBarUpdate != null)
                {
                    TitleBarUpdate(this, new UpdateEvent(Properties.Resources.ReaderConfigTitle));
                }

                if (SamAuthentication.CurrentSam != null)
                    this.ddlSelectedEncoder.SelectedItem = SamAuthentication.CurrentSam.ReaderName;

                ddlSelectedEncoder.SelectedIndexChanged += new EventHandler(ddlSelectedEncoder_SelectedIndexChanged);
                BindForm();
                // BindForm may already have loaded a plugin through
                // ddlPluginList_SelectedIndexChanged; this initializes whichever plugin is current
                // at this point.
                if(_currentReaderPlugin!=null)
                _currentReaderPlugin.InitializePlugin();

                VerifySamForCurrentPluginIsGoodToGo();

            }
            catch (Exception ex)
            {
                // Failures are only logged; no status message is raised.
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
            }

        }

        /// <summary>
        /// Switches the SAM reader first so SetEngineID reads the ID of the newly selected SAM,
        /// then makes sure that SAM holds the applets the selected plugin needs.
        /// </summary>
        private void ddlSelectedEncoder_SelectedIndexChanged(object sender, EventArgs e)
        {
            SamAuthentication.SetCurrentReader(DataManager.SamAuthManager, ddlSelectedEncoder.SelectedItem.ToString());
            SetEngineID();
            VerifySamForCurrentPluginIsGoodToGo();
        }

        /// <summary>
        /// Detaching stops encoder changes made while another control is active from switching the
        /// SAM reader.
        /// </summary>
        public void ControlDeselected()
        {
            ddlSelectedEncoder.SelectedIndexChanged -= ddlSelectedEncoder_SelectedIndexChanged;
        }

        /// <summary>
        /// Calls back at once on the caller's thread without waiting for anything; a null callback
        /// is ignored.
        /// </summary>
        public void SuspendSamConnections(EventHandler connectionsSuspendedNotification)
        {
            if (connectionsSuspendedNotification != null)
            {
                connectionsSuspendedNotification(this, EventArgs.Empty);
            }
        }

        public void ResumeSamConnections()
        {

        }

        public void Shutdown()
        {

        }

        /// <summary>
        /// The control is its own technology control, so the host places this instance directly.
        /// </summary>
        public Control TechnologyControl
        {
            get { return this; }
        }

        public event EventHandler<UpdateEvent> StatusUpdate;

        public event EventHandler<UpdateEvent> TitleBarUpdate;

        /// <summary>
        /// Keeps the current selection by value across the refill. Example: items [A, B] with B
        /// selected, new list [B, C] gives B selected again; with nothing selected before, the
        /// first item is chosen.
        /// </summary>
        public void UpdateAvailableReaderList(List<string> Encoders)
        {

            string selectedEncoder = this.SelectedEncoder;

            ddlSelectedEncoder.Properties.Items.Clear();
            ddlSelectedEncoder.Properties.Items.AddRange(Encoders);
            if (ddlSelectedEncoder.Properties.Items.Count > 0)
            {
                if (selectedEncoder == null)
                    ddlSelectedEncoder.SelectedIndex = 0;
                else
                    ddlSelectedEncoder.SelectedItem = selectedEncoder;

            }

        }

        /// <summary>
        /// OK sets Override so the plugin manager goes ahead despite the reported issue; Cancel
        /// leaves Override unchanged.
        /// </summary>
        private void Instance_PluginInstallIssueEvent(object sender, ReaderConfigPluginManager.PluginInstallIssueEventArgs e)
        {

            if (XtraMessageBox.Show(e.IssueMessage, "", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
            {
                e.Override = true;
            }

        }


        /// <summary>
        /// Needs both a loaded plugin and a selected encoder; otherwise only a status message is
        /// raised and nothing touches the card.
        /// </summary>
        public void CreateConfigCard()
        {
            if (_currentReaderPlugin == null)
            {
                OnStatusUpdate(Properties.Resources.NoReaderPluginSelected);
            }
            else if (string.IsNullOrEmpty(this.SelectedEncoder))
            {
                OnStatusUpdate(Properties.Resources.NoEncoderSelected);
            }
            else
            {
                try
                {
                    //verify if CSC, keystorage keys are arrived at the expected tech, if not do the tech switch
                    VerifySamForCurrentPluginIsGoodToGo();

                    OnStatusUpdate("");

                    // The spin editor is limited to 1..999 in InitializeComponent; Convert.ToInt32
                    // turns its decimal value into the credit count handed to the plugin.
                    if (_currentReaderPlugin.ProgramConfigCard(this.SelectedEncoder, Convert.ToInt32(spinCreditsToTransfer.Value)))
                    {
                        OnStatusUpdate(Properties.Resources.ConfigCardProgrammingComplete);
                    }
                    else
                    {
                        OnStatusUpdate(Properties.Resources.ConfigCardProgrammingError);
                    }

                    // Runs after both a true and a false result, but not after an exception,
                    // because it sits inside the try.
                    SetRemainingCredits();
                }
                catch (Exception ex)
                {
                    Logging.Instance.LogEvent(this, TraceEventType.Error, "Error trying to program config card.");
                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                    OnStatusUpdate(Properties.Resources.ConfigCardProgrammingError);

                }
                // This is DESFire PACS plugin mandatory counter need to be returned(or have a property for checking reader supports mandatory counter) DESFire requires a mandatory counter for plugin loading . When loading DESFire plugin "200" is pre-populated.
                if ((!(_currentReaderPlugin is IReaderConfigPluginExt)) || (_currentReaderPlugin as IReaderConfigPluginExt).CredentialCounterRequired)
                {
                    ScanCardForCredits();
                }

            }

        }

        /// <summary>
        /// Lists the saved configurations, lets the user pick one and, if its plugin is installed,
        /// loads that plugin and feeds it the saved data.
        /// </summary>
        public void OpenReaderConfig()
        {
            try
            {
                List<IConfigCard> readerConfigs = DataManager.ReaderConfigDataMan.ListAll();
                using (OpenReaderConfigDialog dlg = new OpenReaderConfigDialog(readerConfigs))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        if (dlg.SelectedReaderConfiguration != null)
                        {
                            IConfigCard config = DataManager.ReaderConfigDataMan.LoadReaderConfig(dlg.SelectedReaderConfiguration);
                            // A config whose plugin class is not among the loaded plugin infos is
                            // refused with a message box and nothing is loaded.
                            if (_pluginInfo.ContainsKey(config.FullClassName))
                            {
                                // The plugin must be loaded first so LoadConfiguration goes to the
                                // newly hosted instance rather than the previous one.
                                LoadPluginToForm(config.FullClassName);


                                _currentReaderPlugin.LoadConfiguration(config.ConfigData);


                                //make sure it's set in drop down.
                                this.SetPluginDropDownDisplayName(config.FullClassName);

                                OnStatusUpdate(Properties.Resources.ReaderConfigurationLoaded);
                            }
                            else
                            {
                                // Reports by the saved configuration's name, not the class name.
                                XtraMessageBox.Show(string.Format("Plugin required to open \"{0}\" is not installed, or has been disabled.", dlg.SelectedReaderConfiguration));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
                OnStatusUpdate(Properties.Resources.ErrorOpeningReaderConfig);
            }

        }

        /// <summary>
        /// Without a loaded plugin there is nothing to serialize, so only a status message is
        /// raised.
        /// </summary>
        public void SaveReaderConfig()
        {
            if (_currentReaderPlugin == null)
            {
                OnStatusUpdate(Properties.Resources.UnableToSaveReaderConfig);
            }
            else
            {
                try
                {
                    List<IConfigCard> readerConfigurations = DataManager.ReaderConfigDataMan.ListAll();

                    using (SaveReaderConfigDialog dlg = new SaveReaderConfigDialog(readerConfigurations))
                    {

                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            IConfigCard config = DataManager.ReaderConfigDataMan.GenerateConfigCard(dlg.ReaderConfigurationSaveName);
                            // The runtime type's full name is what OpenReaderConfig matches
                            // against _pluginInfo, so renaming the plugin class stops saved
                            // configs from reopening.
                            config.FullClassName = _currentReaderPlugin.GetType().FullName;
                            config.ConfigData = _currentReaderPlugin.SaveConfiguration();
                            config.Save();


                            OnStatusUpdate(Properties.Resources.ReaderConfigurationSaved);

                        }
                    }

                }
                catch (Exception ex)
                {

                    Logging.Instance.LogException(this, TraceEventType.Error, ex);
                    OnStatusUpdate(Properties.Resources.ErrorSavingReaderConfig);

                }
            }
        }

        /// <summary>
        /// Reads the credit counter from the card on the selected encoder using the current SAM's
        /// secure channel key; on any failure, including no current SAM, the error is logged and
        /// the field keeps its old text.
        /// </summary>
        public void ScanCardForCredits()
        {
            try
            {
                int creditCounter = ConfigCard.ConfigCardGenerator.ScanCardForCredits(this.SelectedEncoder, SamAuthentication.CurrentSam.GetSecureChannelKey());
                txtCreditsOnCard.Text = creditCounter.ToString();
            }
            catch (Exception ex)
            {
                Logging.Instance.LogEvent(this, TraceEventType.Error, "Error trying to scan card for credits.");
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
            }
        }

        #region Misc functions

        /// <summary>
        /// Rebuilds the plugin list and side-panel values by running BindForm again.
        /// </summary>
        public void ReloadPlugins()
        {
            BindForm();
        }

        /// <summary>
        /// Refreshes the engine ID, rebuilds the plugin drop-down while keeping the user's plugin
        /// choice, then refreshes remaining credits.
        /// </summary>
        private void BindForm()
        {
            SetEngineID();

            ReaderConfigPluginInfo prevSelected = new ReaderConfigPluginInfo();  //check which type of plugin is selected
            bool isPreviouslySelectedSet = false;
            // The selection must be captured before the items are cleared, because clearing loses
            // it.
            if (ddlPluginList.SelectedIndex >= 0)
            {
                prevSelected = (ReaderConfigPluginInfo)ddlPluginList.SelectedItem;   //Store previously selected..becaue it gets nulled out below
                isPreviouslySelectedSet = true;

            }

            _pluginInfo = DataManager.ReaderConfigSetupMan.ListAll(true);
            ddlPluginList.Properties.Items.Clear();
            ddlPluginList.Properties.Items.AddRange(_pluginInfo.Values.ToArray());            //Clear items and refill the plugin selection dropdown list


            if (ddlPluginList.Properties.Items.Count > 0)
            {

                // Example: plugin X was selected and the new list is [W, X, Y]; X is found by
                // class name and reselected, whereas with no earlier selection W at index 0 is
                // chosen. If X is gone, the lookup matches nothing.
                if (isPreviouslySelectedSet) 
                {
                    SetPluginDropDownDisplayName(prevSelected.FullClassName);   //if plugin is set then call SetPluginDropDownDisplayName to show the selected
                }
                else
                {
                    ddlPluginList.SelectedIndex = 0;                            //else reset to default zero index
                }
            }

            // Exceptions from the counter query are not caught in BindForm; they reach its caller.
            SetRemainingCredits();
        }


        /// <summary>
        /// Sets the plugin drop down list to the proper plugin by DLL name.
        /// Args: desiredFullClassName - The full class name for the DLL.
        /// </summary>
        /// <param name="desiredFullClassName"></param>
        private void SetPluginDropDownDisplayName(string desiredFullClassName)
        {
            // Linear search where the first match wins; setting SelectedIndex raises
            // ddlPluginList_SelectedIndexChanged when the index changes, which loads that plugin.
            for(int i=0; i < ddlPluginList.Properties.Items.Count; i++)
            {
                if(((ReaderConfigPluginInfo)ddlPluginList.Properties.Items[i]).FullClassName == desiredFullClassName)
                {
                    ddlPluginList.SelectedIndex = i;
                    break;
                }
            }
        }

        /// <summary>
        /// With no current SAM the field keeps whatever it showed before.
        /// </summary>
        private void SetEngineID()
        {
            if (SamAuthentication.CurrentSam != null)
                txtEngineID.Text = SamAuthentication.CurrentSam.EngineID;


        }

        /// <summary>
        /// Both an encoder and a current SAM are needed; otherwise the field is left unchanged.
        /// Exceptions are not caught here, so callers such as CreateConfigCard and ControlSelected
        /// handle them.
        /// </summary>
        public void SetRemainingCredits()
        {
            if (SelectedEncoder != null && SamAuthentication.CurrentSam != null)
            {
                int remainingCredits;
                ConfigCard.ConfigCardGenerator.GetCredentialCounters(SelectedEncoder, SamAuthentication.CurrentSam.GetSecureChannelKey(), out remainingCredits);
                txtRemainingCredits.Text = remainingCredits.ToString();
            }
        }

        private void ddlPluginList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index -1 means no selection, so no plugin is loaded.
            if (ddlPluginList.SelectedIndex >= 0)
            {
                LoadPluginToForm(((ReaderConfigPluginInfo)ddlPluginList.SelectedItem).FullClassName);
            }

        }

        /// <summary>
        /// A null result from GetPlugin clears _currentReaderPlugin but leaves the hosted controls
        /// as they were.
        /// </summary>
        private void LoadPluginToForm(string PluginName)
        {
            try
            {
                _currentReaderPlugin = ReaderConfigPluginManager.Instance.GetPlugin(PluginName);


                if (_currentReaderPlugin != null)
                {
                    // The previous plugin's control is removed before the new one is added, so
                    // only one plugin control is hosted at a time.
                    xtraScrollableControl1.Controls.Clear();
                    xtraScrollableControl1.Controls.Add(_currentReaderPlugin.Control);
                    _currentReaderPlugin.Control.Dock = DockStyle.Fill;


                    // The reader is passed on only when one is selected; InitializePlugin then
                    // runs with whatever reader the plugin was given.
                    if(this.SelectedEncoder != null)
                        _currentReaderPlugin.SetCurrentReader(this.SelectedEncoder);
          
                       
                    _currentReaderPlugin.InitializePlugin();

                    //Need to update the SAM to use the correct credentials (If needed)
                    VerifySamForCurrentPluginIsGoodToGo();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged only, with no status message.
                Logging.Instance.LogException(this, TraceEventType.Error, ex);


            }
        }


        /// <summary>
        /// Raised synchronously on the calling thread; with no subscribers the message is dropped.
        /// </summary>
        private void OnStatusUpdate(string Message)
        {
            if (StatusUpdate != null)
                StatusUpdate(this, new UpdateEvent(Message));
        }
        #endregion

		
        #region Applet Loading

        /// <summary>
        /// Verifies if the SAM has the correct applets installed as per the Current Plugin Selected.
        /// </summary>
        /// <returns></returns>
        public bool VerifySamForCurrentPluginIsGoodToGo()
        {
            // Uses the drop-down's selection, not _currentReaderPlugin, to decide which applets
            // the SAM needs.
            if (ddlPluginList.SelectedItem != null)
            {   
                return VerifySamIsGoodToGo(this.ParentForm, this.SelectedEncoder, ddlPluginList.SelectedItem as ReaderConfigPluginInfo);
            }
            return false;
        }

        /// <summary>
        /// Looks up the plugin info by class name through the setup manager and checks it against
        /// the selected encoder.
        /// </summary>
        public bool VerifySamIsGoodToGo(string pluginDllClassName)
        {
            return VerifySamIsGoodToGo(this.ParentForm, SelectedEncoder, DataManager.ReaderConfigSetupMan.Load(pluginDllClassName));
        }

        /// <summary>
        /// Calls InstallAppletThread in a thread to show progress prompt.
        /// </summary>
        /// <param name="parentForm"></param>
        /// <param name="encoderName"></param>
        /// <param name="pluginInfo"></param>
        /// <returns></returns>
        public bool VerifySamIsGoodToGo( Form parentForm, string encoderName, ReaderConfigPluginInfo pluginInfo)
        {
            // A true result means the upload thread finished and the dialog closed; the success
            // flag from InstallAppletDllsToSam is not passed back here.
            try
            {
                // Missing plugin info or encoder returns false without showing any dialog.
                if (pluginInfo != null && !string.IsNullOrEmpty(encoderName))
                {
                    // The local and the field refer to the same dialog; using disposes it after
                    // ShowDialog returns, which happens when the worker thread closes it.
                    using (ProgressDialog dlg = _techSwitchProgressDlg = new ProgressDialog(Properties.Resources.InstallingPluginPackage))
                    {
                        // Cancel is turned off so the user cannot dismiss the dialog while DLLs
                        // are still being written to the SAM.
                        _techSwitchProgressDlg.AllowCancel = false;

                        _techSwitchProgressDlg.Text = Properties.Resources.LoadingReaderConfigApplet;
                        // The thread starts before ShowDialog so the modal loop can process the
                        // worker's Invoke calls for progress text and closing.
                        Thread installAppletThread = new Thread(InstallAppletThread);
                        installAppletThread.Name = "SAM Dll Uploading Thread";
                        installAppletThread.Start(new AppletInstallInfo(pluginInfo, encoderName, parentForm));

                        _techSwitchProgressDlg.ShowDialog(parentForm);
                    }
                    return true;
                }

            }
            catch(Exception ex)
            {
                Logging.Instance.LogEvent(this, TraceEventType.Error, "Issue verifying SAM is loaded with correct applets for reader configuration");
                Logging.Instance.LogException(this, TraceEventType.Error, ex);
            }
            return false;
        }
        
        /// <summary>
        /// Installs a Dll onto the SAM.
        /// Args: ReaderName - The SAM to install the Dll on.
        ///       AppletDllFilePaths - The fully qualified paths to the DLLs
        ///           WARNING: The paths must be in the order for which the applets need to be installed.
        ///       allowRecur - pass true to clear the non-essential assemblies off the SAM and retry once when an assembly already exists
        /// </summary>
        /// <param name="ReaderName"></param>
        /// <param name="AppletDllFilePaths"></param>
        /// <param name="allowRecur"></param>
        public bool InstallAppletDllsToSam(string ReaderName, string[] AppletDllFilePaths, bool allowRecur)
        {
            if (AppletDllFilePaths != null && AppletDllFilePaths.Length > 0)
            {
                AssemblyUploadResult result = AssemblyUploadResult.Success;

                //Add the required applets
                foreach (string file in AppletDllFilePaths)
                {
                    Version dllVersion;
                    if (ReaderConfigPluginManager.Instance.AppletDllExistOnSam(ReaderName, file, out dllVersion) == false)
                    {
                        //We need to add or update the existing Dll
                        AssemblyConfigReader parser = new AssemblyConfigReader();
                        List<AssemblyInfo> assemblies = parser.Parse(file);
                        // Only assemblies[0] is uploaded; an empty parse result throws here, which
                        // InstallAppletThread catches.
                        result = PluginManager.Instance.UploadSamAppletAssembly(ReaderName, assemblies[0]);
                        if (AssemblyUploadResult.AlreadyExists == result)
                        {
                            // try clearing the assemblies off the sam and re-uploading
                            if (allowRecur)
                            {
                                // Progress text is updated before clearing so the dialog shows the
                                // removal step; the call runs on the worker thread and is
                                // marshalled by the handler.
                                ChangeAppletDllUploadProgressDialogMessage(this, new ProgressDialogEventArgs(Properties.Resources.RemovingAppletDllsFromSAM, 0u));
                                PluginManager.Instance.ClearAllNonEssentialAssembliesFromSam(ReaderName);

                                //Retry after clearing assemblies with allowRecur == false so we don't end up in a loop
                                return InstallAppletDllsToSam(ReaderName, AppletDllFilePaths, false);
                            }
                            return false;
                        }
                        else if (AssemblyUploadResult.FatalError == result)
                        {
                            //If there's a fatal error then we need to stop everything, otherwise we're just going to keep trying to fail
                            return false;
                        }
                    }
                }
                return result == AssemblyUploadResult.Success;
            }
            return false;

        }

        /// <summary>
        /// Does the Download Dlls to Sam in a Thread, because the SAM Dlls; LASER Card will ping back the SAM to handle UI, the 'worker' needs to free 
        /// to create a new thread to handle the request for UI
        /// </summary>
        /// <param name="installInfoObj"></param>
        private void InstallAppletThread(object installInfoObj)
        {
            AppletInstallInfo installInfo = installInfoObj as AppletInstallInfo;

            // Any failure here is logged, and the finally block still closes the dialog so the UI
            // thread is released.
            try
            {
                // Subscribed before the upload so its progress reaches the dialog; removed in
                // finally so handlers do not pile up across runs.
                PluginManager.Instance.PluginUploadProgressNotification += new EventHandler<ProgressDialogEventArgs>(ChangeAppletDllUploadProgressDialogMessage);
                List<string> dlls = ReaderConfigPluginManager.FindSamHiveFiles(installInfo.PluginInfo.HiveFileNames);
                InstallAppletDllsToSam(installInfo.EncoderName, dlls.ToArray(), true);
            }
            catch (Exception ex)
            {
                Logging.Instance.LogEvent(typeof(ReaderConfigPluginManager), TraceEventType.Error, "Issue trying to load SAM with correct applets for reader configuration");
                Logging.Instance.LogException(typeof(ReaderConfigPluginManager), TraceEventType.Error, ex);
            }
            finally
            {
                PluginManager.Instance.PluginUploadProgressNotification -= ChangeAppletDllUploadProgressDialogMessage;


                // Invoke blocks until the UI thread runs the delegate; this works because that
                // thread is inside the progress dialog's modal loop.
                if (installInfo.ParentForm != null && installInfo.ParentForm.IsHandleCreated && !installInfo.ParentForm.IsDisposed)
                {
                    installInfo.ParentForm.Invoke(new MethodInvoker(()=>
                        {
                            if (_techSwitchProgressDlg != null)
                            {
                                // Closing ends ShowDialog in VerifySamIsGoodToGo; clearing the
                                // field stops further progress messages from targeting a closed
                                // dialog.
                                _techSwitchProgressDlg.Close();
                                _techSwitchProgressDlg = null;
                            }

                        }));
                }


            }
        }

        /// <summary>
        /// Called on the upload thread both from the plugin manager's event and directly by
        /// InstallAppletDllsToSam; messages arriving before the dialog's handle exists or after it
        /// is disposed are dropped.
        /// </summary>
        private void ChangeAppletDllUploadProgressDialogMessage(object sender, ProgressDialogEventArgs e)
        {
            if (_techSwitchProgressDlg != null && _techSwitchProgressDlg.IsHandleCreated && !_techSwitchProgressDlg.IsDisposed)
            {
                _techSwitchProgressDlg.Invoke(new MethodInvoker(() =>
                {
                    _techSwitchProgressDlg.Message = e.Message;
                }));
            }

        }
        #endregion Applet Loading

        #region Busy Control
        /// <summary>
        /// Size is set before visibility; both changes can raise the dock panel handlers below,
        /// which forward the new state through DockPanelSelectedEventChanged.
        /// </summary>
        public void LoadDockPanel(DockVisibility visibility, Size size)
        {
            dockPanel1.Size = size;
            dockPanel1.Visibility = visibility;
        }

        /// <summary>
        /// Marshals itself onto the UI thread; ShowDialog then blocks that thread until StopBusy
        /// closes the dialog.
        /// </summary>
        private void StartBusy()
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                delegate
                {
                    StartBusy();
                }));
            }
            else
            {
                _busyDialog = new BusyDialog();
                _busyDialog.ShowDialog();
            }
        }

        /// <summary>
        /// Marshals itself onto the UI thread and closes the busy dialog only if one exists and is
        /// not disposed.
        /// </summary>
        private void StopBusy()
        {
            if (InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                    delegate
                    {
                        StopBusy();
                    }));
            }
            else
            {
                if (_busyDialog != null && !_busyDialog.IsDisposed)
                {
                    _busyDialog.Close();
                }
            }
        }

        /// <summary>
        /// Runs op on a background thread while the calling thread shows the busy dialog. The
        /// worker closes the dialog when op returns, then always clears _samCommInProgress and
        /// calls NotifySamCommComplete.
        /// </summary>
        private void ThreadBusyOp(ThreadStart op)
        {
            Thread opThread = new Thread(delegate()
            {
                try
                {

                    _samCommInProgress = true;
                    op();
                    StopBusy();
                }
                finally
                {

                    _samCommInProgress = false;
                    NotifySamCommComplete();
                }
            });
            // Background thread, so it does not keep the process alive on exit.
            opThread.IsBackground = true;
            opThread.Start();
            // Called after Start; the modal loop it opens lets the worker's StopBusy Invoke run on
            // the UI thread.
            StartBusy();
        }

        /// <summary>
        /// Fires ConnectionsSuspendedNotification at most once per request, because the flag is
        /// cleared before the callback runs.
        /// </summary>
        private void NotifySamCommComplete()
        {
            if (_notifyWhenSamCommComplete)
            {
                _notifyWhenSamCommComplete = false;
                if (ConnectionsSuspendedNotification != null)
                {
                    ConnectionsSuspendedNotification(this, EventArgs.Empty);
                }
            }
        }
        #endregion

        #region DockPanel Change Code

        /// <summary>
        /// Raised whenever the dock panel's visibility or its container's size changes, carrying
        /// the panel's current size and visibility.
        /// </summary>
        public event EventHandler<DockPanelPropertiesEventArgs> DockPanelSelectedEventChanged;

        

        /// <summary>
        /// Visibility travels as the DockVisibility value's string form.
        /// </summary>
        public class DockPanelPropertiesEventArgs : EventArgs
        {
            public string Visibility { get; set; }
            public Size Size { get; set; }

            public DockPanelPropertiesEventArgs(Size size, string visibility)
            {
                Visibility = visibility;
                Size = size;
            }
        }

        /// <summary>
        /// Sends the panel's size together with the new visibility.
        /// </summary>
        private void dockPanel1_VisibilityChanged(object sender, VisibilityChangedEventArgs e)
        {
            if (DockPanelSelectedEventChanged != null)
            {
                DockPanelSelectedEventChanged(this, new DockPanelPropertiesEventArgs(dockPanel1.Size, dockPanel1.Visibility.ToString()));
            }
        }

        /// <summary>
        /// Sends the same payload as the visibility handler, so subscribers get a full snapshot
        /// either way.
        /// </summary>
        private void dockPanel1_Container_SizeChanged(object sender, EventArgs e)
        {
            if (DockPanelSelectedEventChanged != null)
            {
                DockPanelSelectedEventChanged(this, new DockPanelPropertiesEventArgs(dockPanel1.Size, dockPanel1.Visibility.ToString()));
            }

        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// components owns dockManager1, which was created with it; the child controls are disposed
        /// by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The plugin drop-down's change handler is wired here for the control's lifetime, unlike
        /// the encoder handler attached in ControlSelected; the spin editor's 1..999 range is also
        /// set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReaderConfigControl));
            this.xtraScrollableControl1 = new DevExpress.XtraEditors.XtraScrollableControl();
            this.dockManager1 = new DevExpress.XtraBars.Docking.DockManager(this.components);
            this.dockPanel1 = new DevExpress.XtraBars.Docking.DockPanel();
            this.dockPanel1_Container = new DevExpress.XtraBars.Docking.ControlContainer();
            this.txtCreditsOnCard = new DevExpress.XtraEditors.TextEdit();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.spinCreditsToTransfer = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.txtRemainingCredits = new DevExpress.XtraEditors.TextEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.ddlPluginList = new DevExpress.XtraEditors.ComboBoxEdit();
            this.txtEngineID = new DevExpress.XtraEditors.TextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.ddlSelectedEncoder = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).BeginInit();
            this.dockPanel1.SuspendLayout();
            this.dockPanel1_Container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtCreditsOnCard.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinCreditsToTransfer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtRemainingCredits.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlPluginList.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEngineID.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlSelectedEncoder.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // xtraScrollableControl1
            // 
            resources.ApplyResources(this.xtraScrollableControl1, "xtraScrollableControl1");
            this.xtraScrollableControl1.Name = "xtraScrollableControl1";
            // 
            // dockManager1
            // 
            this.dockManager1.Form = this;
            this.dockManager1.RootPanels.AddRange(new DevExpress.XtraBars.Docking.DockPanel[] {
            this.dockPanel1});
            this.dockManager1.TopZIndexControls.AddRange(new string[] {
            "DevExpress.XtraBars.BarDockControl",
            "DevExpress.XtraBars.StandaloneBarDockControl",
            "System.Windows.Forms.StatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonStatusBar",
            "DevExpress.XtraBars.Ribbon.RibbonControl"});
            // 
            // dockPanel1
            // 
            this.dockPanel1.Controls.Add(this.dockPanel1_Container);
            this.dockPanel1.Dock = DevExpress.XtraBars.Docking.DockingStyle.Right;
            this.dockPanel1.ID = new System.Guid("eef4d18f-2b9b-46e2-a699-138d261f29f2");
            resources.ApplyResources(this.dockPanel1, "dockPanel1");
            this.dockPanel1.Name = "dockPanel1";
            this.dockPanel1.Options.ShowCloseButton = false;
            this.dockPanel1.OriginalSize = new System.Drawing.Size(200, 200);
            this.dockPanel1.VisibilityChanged += new DevExpress.XtraBars.Docking.VisibilityChangedEventHandler(this.dockPanel1_VisibilityChanged);
            // 
            // dockPanel1_Container
            // 
            this.dockPanel1_Container.Controls.Add(this.txtCreditsOnCard);
            this.dockPanel1_Container.Controls.Add(this.labelControl6);
            this.dockPanel1_Container.Controls.Add(this.spinCreditsToTransfer);
            this.dockPanel1_Container.Controls.Add(this.labelControl5);
            this.dockPanel1_Container.Controls.Add(this.txtRemainingCredits);
            this.dockPanel1_Container.Controls.Add(this.labelControl4);
            this.dockPanel1_Container.Controls.Add(this.labelControl3);
            this.dockPanel1_Container.Controls.Add(this.ddlPluginList);
            this.dockPanel1_Container.Controls.Add(this.txtEngineID);
            this.dockPanel1_Container.Controls.Add(this.labelControl2);
            this.dockPanel1_Container.Controls.Add(this.labelControl1);
            this.dockPanel1_Container.Controls.Add(this.ddlSelectedEncoder);
            resources.ApplyResources(this.dockPanel1_Container, "dockPanel1_Container");
            this.dockPanel1_Container.Name = "dockPanel1_Container";
            this.dockPanel1_Container.SizeChanged += new System.EventHandler(this.dockPanel1_Container_SizeChanged);
            // 
            // txtCreditsOnCard
            // 
            resources.ApplyResources(this.txtCreditsOnCard, "txtCreditsOnCard");
            this.txtCreditsOnCard.Name = "txtCreditsOnCard";
            this.txtCreditsOnCard.Properties.Appearance.Options.UseTextOptions = true;
            this.txtCreditsOnCard.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.txtCreditsOnCard.Properties.ReadOnly = true;
            // 
            // labelControl6
            // 
            resources.ApplyResources(this.labelControl6, "labelControl6");
            this.labelControl6.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.labelControl6.Name = "labelControl6";
            // 
            // spinCreditsToTransfer
            // 
            resources.ApplyResources(this.spinCreditsToTransfer, "spinCreditsToTransfer");
            this.spinCreditsToTransfer.Name = "spinCreditsToTransfer";
            this.spinCreditsToTransfer.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.spinCreditsToTransfer.Properties.Mask.EditMask = resources.GetString("spinCreditsToTransfer.Properties.Mask.EditMask");
            this.spinCreditsToTransfer.Properties.MaxValue = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.spinCreditsToTransfer.Properties.MinValue = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // labelControl5
            // 
            resources.ApplyResources(this.labelControl5, "labelControl5");
            this.labelControl5.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.labelControl5.Name = "labelControl5";
            // 
            // txtRemainingCredits
            // 
            resources.ApplyResources(this.txtRemainingCredits, "txtRemainingCredits");
            this.txtRemainingCredits.Name = "txtRemainingCredits";
            this.txtRemainingCredits.Properties.Appearance.Options.UseTextOptions = true;
            this.txtRemainingCredits.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.txtRemainingCredits.Properties.ReadOnly = true;
            // 
            // labelControl4
            // 
            resources.ApplyResources(this.labelControl4, "labelControl4");
            this.labelControl4.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.labelControl4.Name = "labelControl4";
            // 
            // labelControl3
            // 
            resources.ApplyResources(this.labelControl3, "labelControl3");
            this.labelControl3.Name = "labelControl3";
            // 
            // ddlPluginList
            // 
            resources.ApplyResources(this.ddlPluginList, "ddlPluginList");
            this.ddlPluginList.Name = "ddlPluginList";
            this.ddlPluginList.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("ddlPluginList.Properties.Buttons"))))});
            this.ddlPluginList.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ddlPluginList.SelectedIndexChanged += new System.EventHandler(this.ddlPluginList_SelectedIndexChanged);
            // 
            // txtEngineID
            // 
            resources.ApplyResources(this.txtEngineID, "txtEngineID");
            this.txtEngineID.Name = "txtEngineID";
            this.txtEngineID.Properties.ReadOnly = true;
            // 
            // labelControl2
            // 
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // 
            // ddlSelectedEncoder
            // 
            resources.ApplyResources(this.ddlSelectedEncoder, "ddlSelectedEncoder");
            this.ddlSelectedEncoder.Name = "ddlSelectedEncoder";
            this.ddlSelectedEncoder.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("ddlSelectedEncoder.Properties.Buttons"))))});
            this.ddlSelectedEncoder.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            // 
            // ReaderConfigControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.xtraScrollableControl1);
            this.Controls.Add(this.dockPanel1);
            this.Name = "ReaderConfigControl";
            ((System.ComponentModel.ISupportInitialize)(this.dockManager1)).EndInit();
            this.dockPanel1.ResumeLayout(false);
            this.dockPanel1_Container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtCreditsOnCard.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinCreditsToTransfer.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtRemainingCredits.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlPluginList.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEngineID.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlSelectedEncoder.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
