/*
 * Fills an editable drop-down with the names of the given reader configurations and hands back the
 * name to save under. The Save button and the Enter key run btnOk_Click. It takes the typed or
 * chosen text and trims it, then either rejects it with a message or stores it and closes with OK.
 * Cancel closes without storing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// Asks for the name to save a reader configuration under. The existing names are offered in
    /// the drop-down (choosing one saves over it); a new name can be typed. OK needs a non-empty
    /// name.
    /// </summary>
    public class SaveReaderConfigDialog : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraEditors.LabelControl lblName;
        private DevExpress.XtraEditors.ComboBoxEdit ddlName;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.ComponentModel.IContainer components = null;

        private string _saveName;

        public SaveReaderConfigDialog(List<IConfigCard> readerConfigs)
        {
            InitializeComponent();

            if (readerConfigs != null)
            {
                foreach (IConfigCard config in readerConfigs)
                {
                    // The Contains check lists each name once, even when several configurations
                    // share it; null entries and unnamed ones are skipped.
                    if (config != null && !string.IsNullOrEmpty(config.Name) && !ddlName.Properties.Items.Contains(config.Name))
                        ddlName.Properties.Items.Add(config.Name);
                }
            }
        }

        /// <summary>
        /// The name entered or chosen, trimmed; null until the dialog is accepted.
        /// </summary>
        public string ReaderConfigurationSaveName
        {
            get { return _saveName; }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            string name = ddlName.Text;
            // Text normally holds both typed and chosen names; SelectedItem is only a fallback
            // when Text is empty.
            if (string.IsNullOrEmpty(name) && ddlName.SelectedItem != null)
                name = ddlName.SelectedItem.ToString();
            // Trimming means "  Lobby " is saved as "Lobby", and a name of only spaces becomes
            // empty and is rejected below.
            name = (name ?? string.Empty).Trim();

            if (name.Length == 0)
            {
                // The dialog stays open after the message so the user can type a name.
                XtraMessageBox.Show("Please enter a name for the reader configuration.", this.Text);
                return;
            }

            _saveName = name;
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
            this.lblName = new DevExpress.XtraEditors.LabelControl();
            this.ddlName = new DevExpress.XtraEditors.ComboBoxEdit();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.ddlName.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(12, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(296, 16);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Save the reader configuration as:";
            // 
            // ddlName
            // 
            this.ddlName.Location = new System.Drawing.Point(12, 32);
            this.ddlName.Name = "ddlName";
            this.ddlName.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ddlName.Size = new System.Drawing.Size(296, 20);
            this.ddlName.TabIndex = 1;
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(152, 64);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Save";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(233, 64);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // SaveReaderConfigDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 99);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.ddlName);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveReaderConfigDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Reader Configuration";
            ((System.ComponentModel.ISupportInitialize)(this.ddlName.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
