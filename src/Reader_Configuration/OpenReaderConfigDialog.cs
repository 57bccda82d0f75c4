/*
 * Fills a list box with the names of the given reader configurations and returns the chosen one.
 * The Open button, the Enter key and a double-click all go through btnOk_Click, which stores the
 * selected name before closing. The Open button is enabled only while a name is selected, and
 * Cancel closes without storing anything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// Lists the saved reader configurations by name. On OK, SelectedReaderConfiguration holds the
    /// chosen name; it stays null when the dialog is cancelled or nothing was chosen.
    /// </summary>
    public class OpenReaderConfigDialog : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraEditors.LabelControl lblConfigs;
        private DevExpress.XtraEditors.ListBoxControl listConfigs;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.ComponentModel.IContainer components = null;

        private string _selectedReaderConfiguration;

        public OpenReaderConfigDialog(List<IConfigCard> readerConfigs)
        {
            InitializeComponent();

            // A null list, null entries and entries without a name add nothing, so the list may
            // end up empty.
            if (readerConfigs != null)
            {
                foreach (IConfigCard config in readerConfigs)
                {
                    if (config != null && !string.IsNullOrEmpty(config.Name))
                        listConfigs.Items.Add(config.Name);
                }
            }
            // Selecting the first name lets Enter open it at once; with no names nothing is
            // selected and Open stays disabled.
            if (listConfigs.Items.Count > 0)
                listConfigs.SelectedIndex = 0;
            btnOk.Enabled = listConfigs.SelectedIndex >= 0;
        }

        /// <summary>
        /// The name of the chosen configuration, or null.
        /// </summary>
        public string SelectedReaderConfiguration
        {
            get { return _selectedReaderConfiguration; }
        }

        private void listConfigs_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOk.Enabled = listConfigs.SelectedIndex >= 0;
        }

        /// <summary>
        /// Reuses the Open path so a double-click stores the name the same way, but only when a
        /// name is selected.
        /// </summary>
        private void listConfigs_DoubleClick(object sender, EventArgs e)
        {
            if (listConfigs.SelectedIndex >= 0)
                btnOk_Click(sender, e);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // With nothing selected the dialog stays open and the stored name stays null.
            if (listConfigs.SelectedIndex < 0)
                return;
            _selectedReaderConfiguration = listConfigs.SelectedItem.ToString();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblConfigs = new DevExpress.XtraEditors.LabelControl();
            this.listConfigs = new DevExpress.XtraEditors.ListBoxControl();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.listConfigs)).BeginInit();
            this.SuspendLayout();
            // 
            // lblConfigs
            // 
            this.lblConfigs.Location = new System.Drawing.Point(12, 12);
            this.lblConfigs.Name = "lblConfigs";
            this.lblConfigs.Size = new System.Drawing.Size(296, 16);
            this.lblConfigs.TabIndex = 0;
            this.lblConfigs.Text = "Saved reader configurations:";
            // 
            // listConfigs
            // 
            this.listConfigs.IntegralHeight = false;
            this.listConfigs.Location = new System.Drawing.Point(12, 32);
            this.listConfigs.Name = "listConfigs";
            this.listConfigs.Size = new System.Drawing.Size(296, 180);
            this.listConfigs.TabIndex = 1;
            this.listConfigs.SelectedIndexChanged += new System.EventHandler(this.listConfigs_SelectedIndexChanged);
            this.listConfigs.DoubleClick += new System.EventHandler(this.listConfigs_DoubleClick);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(152, 222);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Open";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(233, 222);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // OpenReaderConfigDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 257);
            this.Controls.Add(this.lblConfigs);
            this.Controls.Add(this.listConfigs);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OpenReaderConfigDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open Reader Configuration";
            ((System.ComponentModel.ISupportInitialize)(this.listConfigs)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
