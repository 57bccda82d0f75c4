using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.PACSFormat;

namespace ELBETO.UniversalProgrammer.Core
{
    /// <summary>
    /// Edits the auto-number ranges of a format parameter: each range is start-end, with
    /// start &lt;= end &lt;= the parameter's maximum, and ranges may not overlap. On OK,
    /// AutoNumberSequences holds the ranges in list order.
    /// </summary>
    public class AutoNumberSequenceForm : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraEditors.LabelControl lblRanges;
        private DevExpress.XtraEditors.ListBoxControl listRanges;
        private DevExpress.XtraEditors.LabelControl lblStart;
        private DevExpress.XtraEditors.TextEdit txtStart;
        private DevExpress.XtraEditors.LabelControl lblEnd;
        private DevExpress.XtraEditors.TextEdit txtEnd;
        private DevExpress.XtraEditors.SimpleButton btnAdd;
        private DevExpress.XtraEditors.SimpleButton btnRemove;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.ComponentModel.IContainer components = null;

        private readonly ulong _maxValue;

        public AutoNumberSequenceForm(ulong maxValue)
        {
            InitializeComponent();
            _maxValue = maxValue;
            lblRanges.Text = string.Format(CultureInfo.InvariantCulture, "Ranges (0 to {0}):", maxValue);
            UpdateButtons();
        }

        public List<AutoNumberSequence> AutoNumberSequences
        {
            get
            {
                List<AutoNumberSequence> sequences = new List<AutoNumberSequence>();
                foreach (object item in listRanges.Items)
                {
                    sequences.Add((AutoNumberSequence)item);
                }
                return sequences;
            }
            set
            {
                listRanges.Items.Clear();
                if (value != null)
                {
                    foreach (AutoNumberSequence sequence in value)
                    {
                        listRanges.Items.Add(sequence);
                    }
                }
                UpdateButtons();
            }
        }

        private void UpdateButtons()
        {
            btnRemove.Enabled = listRanges.SelectedIndex >= 0;
        }

        private void listRanges_SelectedIndexChanged(object sender, EventArgs e)
        {
            AutoNumberSequence selected = listRanges.SelectedItem as AutoNumberSequence;
            if (selected != null)
            {
                txtStart.Text = selected.StartNumber.ToString(CultureInfo.InvariantCulture);
                txtEnd.Text = selected.EndNumber.ToString(CultureInfo.InvariantCulture);
            }
            UpdateButtons();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            ulong start, end;
            if (!ulong.TryParse((txtStart.Text ?? string.Empty).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out start)
                || !ulong.TryParse((txtEnd.Text ?? string.Empty).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out end))
            {
                XtraMessageBox.Show("Start and end must be whole numbers.", this.Text);
                return;
            }
            if (start > end)
            {
                XtraMessageBox.Show("The start of a range may not be greater than its end.", this.Text);
                return;
            }
            if (end > _maxValue)
            {
                XtraMessageBox.Show(string.Format(CultureInfo.InvariantCulture, "The end of a range may not be greater than {0}.", _maxValue), this.Text);
                return;
            }
            foreach (AutoNumberSequence existing in listRanges.Items)
            {
                if (start <= existing.EndNumber && existing.StartNumber <= end)
                {
                    XtraMessageBox.Show(string.Format("The range overlaps {0}.", existing), this.Text);
                    return;
                }
            }

            listRanges.Items.Add(new AutoNumberSequence(start, end));
            txtStart.Text = string.Empty;
            txtEnd.Text = string.Empty;
            UpdateButtons();
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (listRanges.SelectedIndex >= 0)
            {
                listRanges.Items.RemoveAt(listRanges.SelectedIndex);
            }
            UpdateButtons();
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
            this.lblRanges = new DevExpress.XtraEditors.LabelControl();
            this.listRanges = new DevExpress.XtraEditors.ListBoxControl();
            this.lblStart = new DevExpress.XtraEditors.LabelControl();
            this.txtStart = new DevExpress.XtraEditors.TextEdit();
            this.lblEnd = new DevExpress.XtraEditors.LabelControl();
            this.txtEnd = new DevExpress.XtraEditors.TextEdit();
            this.btnAdd = new DevExpress.XtraEditors.SimpleButton();
            this.btnRemove = new DevExpress.XtraEditors.SimpleButton();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.txtStart.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEnd.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.listRanges)).BeginInit();
            this.SuspendLayout();
            // 
            // lblRanges
            // 
            this.lblRanges.Location = new System.Drawing.Point(12, 12);
            this.lblRanges.Name = "lblRanges";
            this.lblRanges.Size = new System.Drawing.Size(336, 16);
            this.lblRanges.TabIndex = 0;
            this.lblRanges.Text = "Ranges:";
            // 
            // listRanges
            // 
            this.listRanges.IntegralHeight = false;
            this.listRanges.Location = new System.Drawing.Point(12, 32);
            this.listRanges.Name = "listRanges";
            this.listRanges.Size = new System.Drawing.Size(336, 130);
            this.listRanges.TabIndex = 1;
            this.listRanges.SelectedIndexChanged += new System.EventHandler(this.listRanges_SelectedIndexChanged);
            // 
            // lblStart
            // 
            this.lblStart.Location = new System.Drawing.Point(12, 175);
            this.lblStart.Name = "lblStart";
            this.lblStart.Size = new System.Drawing.Size(34, 16);
            this.lblStart.TabIndex = 2;
            this.lblStart.Text = "Start:";
            // 
            // txtStart
            // 
            this.txtStart.Location = new System.Drawing.Point(50, 172);
            this.txtStart.Name = "txtStart";
            this.txtStart.Size = new System.Drawing.Size(110, 20);
            this.txtStart.TabIndex = 3;
            // 
            // lblEnd
            // 
            this.lblEnd.Location = new System.Drawing.Point(170, 175);
            this.lblEnd.Name = "lblEnd";
            this.lblEnd.Size = new System.Drawing.Size(28, 16);
            this.lblEnd.TabIndex = 4;
            this.lblEnd.Text = "End:";
            // 
            // txtEnd
            // 
            this.txtEnd.Location = new System.Drawing.Point(202, 172);
            this.txtEnd.Name = "txtEnd";
            this.txtEnd.Size = new System.Drawing.Size(110, 20);
            this.txtEnd.TabIndex = 5;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(12, 202);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(75, 23);
            this.btnAdd.TabIndex = 6;
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(93, 202);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 7;
            this.btnRemove.Text = "Remove";
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(192, 244);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 8;
            this.btnOk.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(273, 244);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // AutoNumberSequenceForm
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(360, 279);
            this.Controls.Add(this.lblRanges);
            this.Controls.Add(this.listRanges);
            this.Controls.Add(this.lblStart);
            this.Controls.Add(this.txtStart);
            this.Controls.Add(this.lblEnd);
            this.Controls.Add(this.txtEnd);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoNumberSequenceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Auto-number Ranges";
            ((System.ComponentModel.ISupportInitialize)(this.txtStart.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtEnd.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.listRanges)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
