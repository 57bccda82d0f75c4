/*
 * Lets the user compare keys on the attached encoder with keys in the database, then apply the
 * differences. Analyze runs SyncEncoder.Analyze on a worker thread while a modal ProgressDialog
 * holds the UI thread. On success it fills four lists and counts, and enables Synchronize.
 * Synchronize runs SyncEncoder.Synchronize the same way and clears the report on success. Both
 * operations share the _progress field, which the encoder's stage events update through Invoke.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using DevExpress.XtraEditors;

namespace ELBETO.UniversalProgrammer.Core
{
    /// <summary>
    /// Form which functions as a controller for the SyncEncoder.
    /// </summary>
    public class SyncEncoderForm : DevExpress.XtraEditors.XtraForm
    {
        // Instance variables
        SyncEncoder _syncEncoder;
        /// <summary>
        /// Replaced by a new dialog for each Analyze or Synchronize click. Worker completion
        /// delegates and both stage handlers all refer to whichever dialog is current.
        /// </summary>
        ProgressDialog _progress;
        /// <summary>
        /// Set when Synchronize is clicked, before its outcome is known, so it reports an attempt
        /// rather than a success.
        /// </summary>
        private bool _syncOccured = false;
        /// <summary>
        /// Null unless the IDataManager constructor was used. Analyze reads _dataManager.KeyManager
        /// on the worker thread, so a null manager fails there.
        /// </summary>
        private Base.IDataManager _dataManager = null;
        #region Forms Stuff
        private DevExpress.XtraEditors.SimpleButton btnSynchronize;
        private DevExpress.XtraEditors.SimpleButton btnAnalyze;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.ListBoxControl listCustomDelete;
        private DevExpress.XtraEditors.ListBoxControl listCustomAdd;
        private DevExpress.XtraEditors.ListBoxControl listElbetoDelete;
        private DevExpress.XtraEditors.LabelControl lblCustomeDelete;
        private DevExpress.XtraEditors.LabelControl lblCustomAdd;
        private DevExpress.XtraEditors.LabelControl lblElbetoDelete;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.LabelControl labelControl8;
        private DevExpress.XtraEditors.LabelControl labelControl9;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.ListBoxControl listCustomToUpload;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl lblCustomUpload;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEncoderForm"/> class.
        /// </summary>
        public SyncEncoderForm()
        {
            // Must run first, because the else branch below touches btnAnalyze, which
            // InitializeComponent creates.
            InitializeComponent();

            // check for null encoder
            if (Base.SamAuthentication.CurrentSam != null)
            {
                // The encoder is bound to the reader name of the SAM that is current at
                // construction. Selecting another SAM later does not change this form's encoder.
                this._syncEncoder = new SyncEncoder(Base.SamAuthentication.CurrentSam.ReaderName);
                // Both events are raised while Analyze or Synchronize runs on a worker thread.
                // That is why their handlers marshal through Invoke.
                _syncEncoder.AnalyzingStageChangedEvent += this._syncEncoder_AnalyzingStageChangedEvent;
                _syncEncoder.SynchronizingEvent += this._syncEncoder_SynchronizingEvent;
            }
            else
            {
                // Without a SAM, _syncEncoder stays null. Disabling Analyze keeps btnAnalyze_Click
                // from dereferencing it.
                this.btnAnalyze.Enabled = false;
                this.btnAnalyze.ToolTip = "No Encoder currently attached or selected";
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEncoderForm"/> class.
        /// </summary>
        public SyncEncoderForm(Base.IDataManager dataManager) : this()
        {
            // The parameterless constructor runs first, so the encoder is wired before the data
            // manager is stored.
            this._dataManager = dataManager;
        }
        #endregion

        #region Get Properties

        /// <summary>
        /// Gets the data manager.
        /// </summary>
        /// <value>The data manager.</value>
        public Base.IDataManager DataManager
        {
            get
            {
                return _dataManager;
            }
        }

        /// <summary>
        /// Gets the flag indicating whether or not Sync has occured.
        /// </summary>
        /// <value>The sync op occured.</value>
        public bool SyncOpOccured
        {
            get
            {
                // Stays true even if Synchronize returned false, since it is set before the worker
                // starts.
                return _syncOccured;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handles the Click event of the btnAnalyze control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnAnalyze_Click(object sender, EventArgs e)
        {
            // The lists are emptied on the UI thread before the worker starts, so results from an
            // earlier run never mix with new ones. The count labels are only overwritten on
            // success.
            listCustomToUpload.Items.Clear();
            listCustomDelete.Items.Clear();
            listCustomAdd.Items.Clear();
            listElbetoDelete.Items.Clear();

            // The analysis runs off the UI thread so that ShowDialog below can keep pumping
            // messages, which the Invoke calls from the worker and the stage handlers need.
            Thread analyzeThread = new Thread(
                delegate()
                {
                    // A true result fills the report. A false result only closes the dialog,
                    // leaving the lists empty and Synchronize unchanged.
                    if (_syncEncoder.Analyze(_dataManager.KeyManager))
                        this.Invoke((MethodInvoker)delegate()
                        {
                            try
                            {
                                // Closing the modal dialog lets ShowDialog in the click handler
                                // return, but only after this delegate finishes, because both run
                                // on the UI thread.
                                _progress.Close();

                                // data for user report
                                btnSynchronize.Enabled = true;
                                // Each count label mirrors the size of the collection listed below
                                // it, so the numbers and list contents come from the same
                                // analysis.
                                lblCustomUpload.Text = _syncEncoder.EncoderCustomToUpload.Count.ToString();
                                lblCustomeDelete.Text = _syncEncoder.DatabaseCustomToDelete.Count.ToString();
                                lblCustomAdd.Text = _syncEncoder.EncoderCustomToAddToDb.Count.ToString();
                                lblElbetoDelete.Text = _syncEncoder.DatabaseElbetoToDelete.Count.ToString();


                                foreach (Base.ICustomKey key in _syncEncoder.EncoderCustomToUpload)
                                {
                                    listCustomToUpload.Items.Add(key.Label);
                                }

                                foreach (Base.ICustomKey key in _syncEncoder.DatabaseCustomToDelete)
                                {
                                    listCustomDelete.Items.Add(key.Label);
                                }

                                foreach (Base.ICustomKey key in _syncEncoder.EncoderCustomToAddToDb)
                                {
                                    // Encoder keys with no label are shown under a placeholder
                                    // resource string. The other lists add Label as it is.
                                    if (String.IsNullOrEmpty(key.Label))
                                    {
                                        listCustomAdd.Items.Add(Properties.Resources.UnknownCustomKey);
                                    }
                                    else
                                    {
                                        listCustomAdd.Items.Add(key.Label);
                                    }
                                }

                                foreach (Base.IKnownKey key in _syncEncoder.DatabaseElbetoToDelete)
                                {
                                    // Known keys are shown as DisplayName and Configuration joined
                                    // by " - ".
                                    listElbetoDelete.Items.Add(key.DisplayName + " - " + key.Configuration);
                                }
                            }
                            //possibility that the user closed out the form by this point in which
                            //case Progress will not exist anymore
                            catch {}
                        });
                    else
                        this.Invoke((MethodInvoker)delegate()
                        {
                            try
                            {
                                _progress.Close();
                            }
                            catch(Exception ex) {
                                // A failure to close the dialog is logged rather than rethrown, so
                                // it does not escape the Invoke call on the worker.
                                Base.Logging.Instance.LogException(this, System.Diagnostics.TraceEventType.Error, ex);
                            }
                                
                        });
                }
                );

            // Assigned before Start, so the worker and the stage handlers reach this dialog rather
            // than one from an earlier run.
            _progress = new ProgressDialog();

            analyzeThread.Start();
            // Blocks this click handler until a completion delegate closes the dialog. Meanwhile
            // its message loop processes the worker's Invoke calls.
            _progress.ShowDialog();
        }

        private void btnSynchronize_Click(object sender, EventArgs e)
        {
            // Disabled at once so the same analysis cannot be applied twice. Only a later
            // successful Analyze enables it again.
            btnSynchronize.Enabled = false;
            _syncOccured = true;

            Thread syncThread = new Thread(
                delegate()
                {
                    Thread.Sleep(50);   // needed to allow Progress form to paint before all the callbacks
                    // The form is passed along with the data manager. A false result keeps the
                    // report, so the user can still see what was pending.
                    if (_syncEncoder.Synchronize(this, DataManager))
                        this.Invoke((MethodInvoker)delegate()
                        {
                            // Close Progress Dialog
                            _progress.Close();

                            // Reset Report Data
                            listCustomToUpload.Items.Clear();
                            // After a successful sync the previous analysis is stale, so every
                            // list is emptied.
                            listCustomDelete.Items.Clear();
                            listCustomAdd.Items.Clear();
                            listElbetoDelete.Items.Clear();

                            // The four counts are zeroed in one chained assignment. A new Analyze
                            // is needed to see any remaining differences.
                            lblCustomUpload.Text = lblCustomeDelete.Text = lblCustomAdd.Text = lblElbetoDelete.Text = "0";
                        });
                    else
                        this.Invoke((MethodInvoker)delegate()
                        {
                            // A failed run closes the progress dialog too, and the report keeps
                            // its lists until the next analysis.
                            _progress.Close();
                        });
                }
                );

            // As in Analyze, the dialog exists before the worker starts, so progress events from
            // Synchronize have a target.
            _progress = new ProgressDialog();

            syncThread.Start();
            _progress.ShowDialog();
        }

        /// <summary>
        /// Handles the SynchronizingEvent event of the _syncEncoder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ELBETO.UniversalProgrammer.Core.SyncEncoder.SynchronizingEventArgs"/> instance containing the event data.</param>
        private void _syncEncoder_SynchronizingEvent(object sender, SyncEncoder.SynchronizingEventArgs e)
        {
            // Events raised before any dialog exists, or after one was closed and disposed, are
            // dropped instead of updating a dead form. The check runs on the raising thread,
            // before Invoke.
            if (_progress != null && !_progress.IsDisposed)
            {
                this.Invoke((MethodInvoker)delegate()
                {
                    // Each stage sets its own message and derives the bar from the item position
                    // within that stage. So the bar restarts for each stage rather than covering
                    // the whole sync.
                    switch (e.Stage)
                    {
                        case SyncEncoder.SynchronizingStage.ImportingCustomKeysToEncoder:

                            _progress.Message = Properties.Resources.UploadingCustomKeysToEncoder;
                            // The percentage is ItemNumber times 100 over TotalItems, truncated by
                            // the uint cast. For item 3 of 8, 300 / 8 gives 37.
                            _progress.PercentComplete = (uint)((e.ItemNumber * 100) / (e.TotalItems));
                            break;

                        case SyncEncoder.SynchronizingStage.RemovingCustomKeys:

                            _progress.Message = Properties.Resources.RemovingCustomKeys;
                            _progress.PercentComplete = (uint)((e.ItemNumber * 100) / (e.TotalItems));
                            break;

                        case SyncEncoder.SynchronizingStage.AddingCustomKeysToDb:

                            _progress.Message = Properties.Resources.AddingCustomKeys;
                            _progress.PercentComplete = (uint)((e.ItemNumber * 100) / (e.TotalItems));
                            break;

                        case SyncEncoder.SynchronizingStage.RemovingElbetoKeys:

                            _progress.Message = Properties.Resources.RemovingElbetoKeys;
                            _progress.PercentComplete = (uint)((e.ItemNumber * 100) / (e.TotalItems));
                            break;

                        // Completion carries no item counts and is pinned to 100.
                        case SyncEncoder.SynchronizingStage.Complete:
                            _progress.Message = Properties.Resources.Complete;
                            _progress.PercentComplete = 100;
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Handles the AnalyzingStageChangedEvent event of the _syncEncoder control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ELBETO.UniversalProgrammer.Core.SyncEncoder.AnalyzingStageChangedEventArgs"/> instance containing the event data.</param>
        private void _syncEncoder_AnalyzingStageChangedEvent(object sender, SyncEncoder.AnalyzingStageChangedEventArgs e)
        {
            // Same guard as the synchronizing handler. Analysis events arriving with no live
            // dialog are ignored.
            if (_progress != null && !_progress.IsDisposed)
            {
                this.Invoke((MethodInvoker)delegate()
                {
                    // Analysis has no per-item counts, so each stage maps to a fixed point on the
                    // bar. The six working stages climb in steps of 15, from 15 to 90, and
                    // Complete sets 100.
                    switch (e.Stage)
                    {
                        case SyncEncoder.AnalyzingStage.ScanDbCustomKeys:
                            _progress.Message = Properties.Resources.ReadingCustomKeysFromDatabase;
                            _progress.PercentComplete = 15;
                            break;

                        case SyncEncoder.AnalyzingStage.ScanDbElbetoKeys:
                            _progress.Message = Properties.Resources.ReadingElbetoKeysFromDatabase;
                            _progress.PercentComplete = 30;
                            break;

                        case SyncEncoder.AnalyzingStage.ReadEncoderCustomKeys:
                            _progress.Message = Properties.Resources.LoadingCustomKeysFromEncoder;
                            _progress.PercentComplete = 45;
                            break;

                        case SyncEncoder.AnalyzingStage.ReadEncoderElbetoKeys:
                            _progress.Message = Properties.Resources.LoadingElbetoKeysFromEncoder;
                            _progress.PercentComplete = 60;
                            break;

                        case SyncEncoder.AnalyzingStage.DiffingCustomKeys:
                            _progress.Message = Properties.Resources.ComparingCustomKeys;
                            _progress.PercentComplete = 75;
                            break;

                        case SyncEncoder.AnalyzingStage.DiffingElbetoKeys:
                            _progress.Message = Properties.Resources.ComparingElbetoKeys;
                            _progress.PercentComplete = 90;
                            break;
                        case SyncEncoder.AnalyzingStage.Complete:
                            _progress.Message = Properties.Resources.Complete;
                            _progress.PercentComplete = 100;
                            break;
                    }
                });
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes the form whether or not a sync ran. Callers can read SyncOpOccured afterwards
            // to decide whether to refresh.
            this.Close();
        }

        #endregion

        #region Dispose and InitializeComponent
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only designer components are disposed here. The encoder and any open progress dialog
            // are not touched.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncEncoderForm));
            this.btnSynchronize = new DevExpress.XtraEditors.SimpleButton();
            this.btnAnalyze = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.listCustomDelete = new DevExpress.XtraEditors.ListBoxControl();
            this.listCustomAdd = new DevExpress.XtraEditors.ListBoxControl();
            this.listElbetoDelete = new DevExpress.XtraEditors.ListBoxControl();
            this.lblCustomeDelete = new DevExpress.XtraEditors.LabelControl();
            this.lblCustomAdd = new DevExpress.XtraEditors.LabelControl();
            this.lblElbetoDelete = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl8 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl9 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.listCustomToUpload = new DevExpress.XtraEditors.ListBoxControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.lblCustomUpload = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.listCustomDelete)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listCustomAdd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listElbetoDelete)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listCustomToUpload)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSynchronize
            // 
            resources.ApplyResources(this.btnSynchronize, "btnSynchronize");
            this.btnSynchronize.Name = "btnSynchronize";
            this.btnSynchronize.Click += new System.EventHandler(this.btnSynchronize_Click);
            // 
            // btnAnalyze
            // 
            resources.ApplyResources(this.btnAnalyze, "btnAnalyze");
            this.btnAnalyze.Name = "btnAnalyze";
            this.btnAnalyze.Click += new System.EventHandler(this.btnAnalyze_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.NoWrap;
            this.labelControl1.Name = "labelControl1";
            // 
            // listCustomDelete
            // 
            resources.ApplyResources(this.listCustomDelete, "listCustomDelete");
            this.listCustomDelete.Name = "listCustomDelete";
            // 
            // listCustomAdd
            // 
            resources.ApplyResources(this.listCustomAdd, "listCustomAdd");
            this.listCustomAdd.Name = "listCustomAdd";
            // 
            // listElbetoDelete
            // 
            resources.ApplyResources(this.listElbetoDelete, "listElbetoDelete");
            this.listElbetoDelete.Name = "listElbetoDelete";
            // 
            // lblCustomeDelete
            // 
            resources.ApplyResources(this.lblCustomeDelete, "lblCustomeDelete");
            this.lblCustomeDelete.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblCustomeDelete.AutoEllipsis = true;
            this.lblCustomeDelete.Name = "lblCustomeDelete";
            // 
            // lblCustomAdd
            // 
            resources.ApplyResources(this.lblCustomAdd, "lblCustomAdd");
            this.lblCustomAdd.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblCustomAdd.AutoEllipsis = true;
            this.lblCustomAdd.Name = "lblCustomAdd";
            // 
            // lblElbetoDelete
            // 
            resources.ApplyResources(this.lblElbetoDelete, "lblElbetoDelete");
            this.lblElbetoDelete.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblElbetoDelete.AutoEllipsis = true;
            this.lblElbetoDelete.Name = "lblElbetoDelete";
            // 
            // labelControl4
            // 
            resources.ApplyResources(this.labelControl4, "labelControl4");
            this.labelControl4.Name = "labelControl4";
            // 
            // labelControl5
            // 
            resources.ApplyResources(this.labelControl5, "labelControl5");
            this.labelControl5.Name = "labelControl5";
            // 
            // labelControl6
            // 
            resources.ApplyResources(this.labelControl6, "labelControl6");
            this.labelControl6.Name = "labelControl6";
            // 
            // labelControl7
            // 
            resources.ApplyResources(this.labelControl7, "labelControl7");
            this.labelControl7.Name = "labelControl7";
            // 
            // labelControl8
            // 
            resources.ApplyResources(this.labelControl8, "labelControl8");
            this.labelControl8.Name = "labelControl8";
            // 
            // labelControl9
            // 
            resources.ApplyResources(this.labelControl9, "labelControl9");
            this.labelControl9.Name = "labelControl9";
            // 
            // labelControl2
            // 
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // listCustomToUpload
            // 
            resources.ApplyResources(this.listCustomToUpload, "listCustomToUpload");
            this.listCustomToUpload.Name = "listCustomToUpload";
            // 
            // labelControl3
            // 
            resources.ApplyResources(this.labelControl3, "labelControl3");
            this.labelControl3.Name = "labelControl3";
            // 
            // lblCustomUpload
            // 
            resources.ApplyResources(this.lblCustomUpload, "labelCustomUpload");
            this.lblCustomUpload.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblCustomUpload.AutoEllipsis = true;
            this.lblCustomUpload.Name = "labelCustomUpload";
            // 
            // SyncEncoderForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelControl3);
            this.Controls.Add(this.lblCustomUpload);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.listCustomToUpload);
            this.Controls.Add(this.labelControl9);
            this.Controls.Add(this.labelControl8);
            this.Controls.Add(this.labelControl7);
            this.Controls.Add(this.labelControl6);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.lblElbetoDelete);
            this.Controls.Add(this.lblCustomAdd);
            this.Controls.Add(this.lblCustomeDelete);
            this.Controls.Add(this.listElbetoDelete);
            this.Controls.Add(this.listCustomAdd);
            this.Controls.Add(this.listCustomDelete);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSynchronize);
            this.Controls.Add(this.btnAnalyze);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "SyncEncoderForm";
            ((System.ComponentModel.ISupportInitialize)(this.listCustomDelete)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listCustomAdd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listElbetoDelete)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listCustomToUpload)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
