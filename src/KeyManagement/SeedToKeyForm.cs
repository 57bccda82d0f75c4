/*
 * Dialog that turns a typed seed into a key and proposes an unused key name. On load it fills the
 * name box with the first "SeedToKey_N" label the key manager lacks for the encoder's engine.
 * Leaving the seed box pads the seed. Generate stores the computed key in GeneratedKeyKmc and
 * closes with OK.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core.Properties;
using System.Text;

namespace ELBETO.UniversalProgrammer.Core.KeyManagement
{
	public partial class SeedToKeyForm : XtraForm
	{
		public EncoderInfo EncoderInfo { get; set; }

		public IKeyManager KeyManager { get; set; }

		public string KeyName
		{
			get
			{
				return this.keyNameTextBox.Text;
			}
		}

		public string GeneratedKeyKmc { get; internal set; }

		public SeedToKeyForm()
		{
			this.InitializeComponent();
		}

		public SeedToKeyForm(EncoderInfo encoderInfo, IKeyManager keyManager) : this()
		{
			this.EncoderInfo = encoderInfo;
			this.KeyManager = keyManager;
		}

		private void btnGenerateKeys_Click(object sender, EventArgs e)
		{
			string message;
			if (!string.IsNullOrEmpty(this.seedTextBox.Text))
			{
				this.GeneratedKeyKmc = SeedToKeyGenerator.CalculateKey(Application.StartupPath, this.seedTextBox.Text, SeedToKeyType.SEOS, out message);
				base.DialogResult = DialogResult.OK;
				base.Close();
				return;
			}
			XtraMessageBox.Show(this, Resources.PleaseEnterSeed, Resources.MissingSeed);
		}

		private void SeedToKeyForm_Load(object sender, EventArgs e)
		{
			for (int i = 1; i < 65535; i++)
			{
				string keyLabel = "SeedToKey_" + i;
				// With no KeyManager the name stays empty; otherwise EncoderInfo must be set.
				// Numbers run from 1 to 65534.
				if (this.KeyManager != null && this.KeyManager.GetCustomKeyByLabel(this.EncoderInfo.EngineID, keyLabel) == null)
				{
					this.keyNameTextBox.Text = keyLabel;
					return;
				}
			}
		}

		private void seedTextBox_Leave(object sender, EventArgs e)
		{
			if (this.seedTextBox.Text.Length < 32)
			{
				StringBuilder stringBuilder = new StringBuilder();
				// A 4-character seed gets 28 'F's, giving 32, the box's MaxLength.
				stringBuilder.Append('F', 32 - this.seedTextBox.Text.Length);
				this.seedTextBox.Text += stringBuilder.ToString();
			}
		}
	}
}
