/*
 * A modal dialog that builds one new custom key from a label, a length and generated key material.
 * The constructor fills the length list and puts a free label in the text box. The check box swaps
 * the label stem for as long as the user has not edited the label. OK accepts the trimmed label
 * only if it is non-empty and unused (ignoring case) and a length is chosen. It then fills Key,
 * sets DialogResult to OK and closes, so the caller reads Key after ShowDialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.Sam
{
    /// <summary>
    /// Creates a new custom key: a label that no key in customKeys uses, a length among the allowed
    /// ones (fixed when RestrictKeyLength is set) and random key material. The caller gives it its
    /// OID. On OK, Key holds the new key.
    /// </summary>
    public class KeyCreateForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// The lengths always offered; the constructor adds a default outside them and sorts the
        /// list.
        /// </summary>
        private static readonly int[] KEY_LENGTHS = new int[] { 8, 16, 24, 32 };

        private DevExpress.XtraEditors.LabelControl lblKeyLabel;
        private DevExpress.XtraEditors.TextEdit txtKeyLabel;
        private DevExpress.XtraEditors.LabelControl lblKeyLength;
        private DevExpress.XtraEditors.ComboBoxEdit ddlKeyLength;
        private System.Windows.Forms.CheckBox chkSeosADFOid;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.ComponentModel.IContainer components = null;

        private readonly EncoderInfo _encoder;
        private readonly List<Key> _customKeys;
        /// <summary>
        /// The label the form last filled in; the check-box handler compares the text box with it
        /// to tell whether the user has typed a label of their own.
        /// </summary>
        private string _suggestedLabel;
        private Key _key;

        /// <param name="encoder">The encoder the key is for (gives the key's engine ID).</param>
        /// <param name="customKeys">Existing keys: the label must differ from theirs.</param>
        /// <param name="defaultKeyLength">The length selected at first (16 when null).</param>
        /// <param name="minimumOidLength">The shortest OID the slot takes; the OID that KeySetForm
        /// gives the key is always longer.</param>
        public KeyCreateForm(EncoderInfo encoder, List<Key> customKeys, int? defaultKeyLength, int minimumOidLength)
        {
            InitializeComponent();

            _encoder = encoder;
            _customKeys = customKeys ?? new List<Key>();

            List<int> lengths = new List<int>(KEY_LENGTHS);
            // Null, zero or a negative default falls back to 16; a default of 20, for example,
            // gives the list 8, 16, 20, 24, 32 with index 2 selected.
            int selectedLength = defaultKeyLength.HasValue && defaultKeyLength.Value > 0 ? defaultKeyLength.Value : 16;
            if (!lengths.Contains(selectedLength))
            {
                lengths.Add(selectedLength);
                lengths.Sort();
            }
            foreach (int length in lengths)
            {
                ddlKeyLength.Properties.Items.Add(length);
            }
            // By this point selectedLength is always in the list, so the index is never -1.
            ddlKeyLength.SelectedIndex = lengths.IndexOf(selectedLength);

            // The check box starts unchecked, so the first suggestion uses the "Custom Key" stem.
            _suggestedLabel = FirstFreeLabel("Custom Key");
            txtKeyLabel.Text = _suggestedLabel;
        }

        /// <summary>
        /// True fixes the key length to the default one.
        /// </summary>
        public bool RestrictKeyLength
        {
            // This only disables the list; the selection stays the one the constructor made.
            set { ddlKeyLength.Enabled = !value; }
        }

        public bool ShowSeosADFOidCheckBox
        {
            set { chkSeosADFOid.Visible = value; }
        }

        /// <summary>
        /// Marks the new key as the SEOS ADF OID of the key set (the suggested label follows).
        /// </summary>
        public bool CheckSeosADFOidCheckBox
        {
            set { chkSeosADFOid.Checked = value; }
        }

        /// <summary>
        /// The key created on OK; null before.
        /// </summary>
        public Key Key
        {
            get { return _key; }
        }

        private string FirstFreeLabel(string stem)
        {
            // The loop stops at the first number with no matching label: with "Custom Key 1" and
            // "custom key 2" taken, it returns "Custom Key 3".
            for (int i = 1; ; i++)
            {
                string label = stem + " " + i;
                if (!LabelInUse(label))
                    return label;
            }
        }

        private bool LabelInUse(string label)
        {
            foreach (Key key in _customKeys)
            {
                // Null entries are skipped, and the comparison ignores case, so "CUSTOM KEY 1"
                // blocks "Custom Key 1".
                if (key != null && string.Equals(key.KeyLabel, label, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private void chkSeosADFOid_CheckedChanged(object sender, EventArgs e)
        {
            // Only a label the user has not changed follows the check box.
            if (txtKeyLabel.Text == _suggestedLabel)
            {
                _suggestedLabel = FirstFreeLabel(chkSeosADFOid.Checked ? "SEOS ADF OID" : "Custom Key");
                txtKeyLabel.Text = _suggestedLabel;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The label is trimmed before both checks and before it is stored, so " Custom Key 1 "
            // collides with "Custom Key 1".
            string label = (txtKeyLabel.Text ?? string.Empty).Trim();
            if (label.Length == 0)
            {
                XtraMessageBox.Show("Please enter a label for the new key.", this.Text);
                return;
            }
            if (LabelInUse(label))
            {
                XtraMessageBox.Show("A key with that label already exists, please choose another.", this.Text);
                return;
            }
            if (ddlKeyLength.SelectedIndex < 0)
            {
                XtraMessageBox.Show("Please choose a key length.", this.Text);
                return;
            }

            // SelectedItem holds one of the ints the constructor added, boxed, and Convert.ToInt32
            // unboxes it.
            int keyLength = Convert.ToInt32(ddlKeyLength.SelectedItem);
            // The key material is keyLength bytes from Helper.GenerateRandomBytes, written as hex
            // by Helper.ByteArrayToHexString; EngineID stays null when no encoder was given.
            _key = new Key()
            {
                KeyLabel = label,
                KeyLength = keyLength,
                EngineID = _encoder != null ? _encoder.EngineID : null,
                SnmpExportMessage = Helper.ByteArrayToHexString(Helper.GenerateRandomBytes(keyLength))
            };

            // Key is set only on this path, so after Cancel it stays null.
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
            this.lblKeyLabel = new DevExpress.XtraEditors.LabelControl();
            this.txtKeyLabel = new DevExpress.XtraEditors.TextEdit();
            this.lblKeyLength = new DevExpress.XtraEditors.LabelControl();
            this.ddlKeyLength = new DevExpress.XtraEditors.ComboBoxEdit();
            this.chkSeosADFOid = new System.Windows.Forms.CheckBox();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.txtKeyLabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlKeyLength.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lblKeyLabel
            // 
            this.lblKeyLabel.Location = new System.Drawing.Point(12, 15);
            this.lblKeyLabel.Name = "lblKeyLabel";
            this.lblKeyLabel.Size = new System.Drawing.Size(80, 16);
            this.lblKeyLabel.TabIndex = 0;
            this.lblKeyLabel.Text = "Key label:";
            // 
            // txtKeyLabel
            // 
            this.txtKeyLabel.Location = new System.Drawing.Point(98, 12);
            this.txtKeyLabel.Name = "txtKeyLabel";
            this.txtKeyLabel.Size = new System.Drawing.Size(210, 20);
            this.txtKeyLabel.TabIndex = 1;
            // 
            // lblKeyLength
            // 
            this.lblKeyLength.Location = new System.Drawing.Point(12, 43);
            this.lblKeyLength.Name = "lblKeyLength";
            this.lblKeyLength.Size = new System.Drawing.Size(80, 16);
            this.lblKeyLength.TabIndex = 2;
            this.lblKeyLength.Text = "Key length:";
            // 
            // ddlKeyLength
            // 
            this.ddlKeyLength.Location = new System.Drawing.Point(98, 40);
            this.ddlKeyLength.Name = "ddlKeyLength";
            this.ddlKeyLength.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.ddlKeyLength.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ddlKeyLength.Size = new System.Drawing.Size(80, 20);
            this.ddlKeyLength.TabIndex = 3;
            // 
            // chkSeosADFOid
            // 
            this.chkSeosADFOid.Location = new System.Drawing.Point(98, 68);
            this.chkSeosADFOid.Name = "chkSeosADFOid";
            this.chkSeosADFOid.Size = new System.Drawing.Size(210, 20);
            this.chkSeosADFOid.TabIndex = 4;
            this.chkSeosADFOid.Text = "SEOS ADF OID";
            this.chkSeosADFOid.Visible = false;
            this.chkSeosADFOid.CheckedChanged += new System.EventHandler(this.chkSeosADFOid_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(152, 100);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(233, 100);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            // 
            // KeyCreateForm
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 135);
            this.Controls.Add(this.lblKeyLabel);
            this.Controls.Add(this.txtKeyLabel);
            this.Controls.Add(this.lblKeyLength);
            this.Controls.Add(this.ddlKeyLength);
            this.Controls.Add(this.chkSeosADFOid);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "KeyCreateForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create New Key";
            ((System.ComponentModel.ISupportInitialize)(this.txtKeyLabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlKeyLength.Properties)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
