namespace ELBETO.UniversalProgrammer.Core.KeyManagement
{
	public partial class SeedToKeyForm
	{
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SeedToKeyForm));
			this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
			this.seedTextBox = new DevExpress.XtraEditors.TextEdit();
			this.btnGenerateKeys = new DevExpress.XtraEditors.SimpleButton();
			this.cancelButton = new DevExpress.XtraEditors.SimpleButton();
			this.label4 = new System.Windows.Forms.Label();
			this.keyNameTextBox = new DevExpress.XtraEditors.TextEdit();
			this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
			((System.ComponentModel.ISupportInitialize)this.seedTextBox.Properties).BeginInit();
			((System.ComponentModel.ISupportInitialize)this.keyNameTextBox.Properties).BeginInit();
			base.SuspendLayout();
			resources.ApplyResources(this.labelControl1, "labelControl1");
			this.labelControl1.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl1.Name = "labelControl1";
			resources.ApplyResources(this.seedTextBox, "seedTextBox");
			this.seedTextBox.Name = "seedTextBox";
			this.seedTextBox.Properties.MaxLength = 32;
			this.seedTextBox.Leave += new System.EventHandler(this.seedTextBox_Leave);
			resources.ApplyResources(this.btnGenerateKeys, "btnGenerateKeys");
			this.btnGenerateKeys.Name = "btnGenerateKeys";
			this.btnGenerateKeys.Click += new System.EventHandler(this.btnGenerateKeys_Click);
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			resources.ApplyResources(this.keyNameTextBox, "keyNameTextBox");
			this.keyNameTextBox.Name = "keyNameTextBox";
			resources.ApplyResources(this.labelControl2, "labelControl2");
			this.labelControl2.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("labelControl2.Appearance.ForeColor")));
			this.labelControl2.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this.labelControl2.Name = "labelControl2";
			resources.ApplyResources(this, "$this");
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = this.cancelButton;
			base.Controls.Add(this.labelControl2);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.keyNameTextBox);
			base.Controls.Add(this.cancelButton);
			base.Controls.Add(this.btnGenerateKeys);
			base.Controls.Add(this.seedTextBox);
			base.Controls.Add(this.labelControl1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "SeedToKeyForm";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.SeedToKeyForm_Load);
			((System.ComponentModel.ISupportInitialize)this.seedTextBox.Properties).EndInit();
			((System.ComponentModel.ISupportInitialize)this.keyNameTextBox.Properties).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private DevExpress.XtraEditors.LabelControl labelControl1;

		private DevExpress.XtraEditors.TextEdit seedTextBox;

		private DevExpress.XtraEditors.SimpleButton btnGenerateKeys;

		private DevExpress.XtraEditors.SimpleButton cancelButton;

		private System.Windows.Forms.Label label4;

		private DevExpress.XtraEditors.TextEdit keyNameTextBox;

		private DevExpress.XtraEditors.LabelControl labelControl2;

		private System.ComponentModel.IContainer components = null;
	}
}
