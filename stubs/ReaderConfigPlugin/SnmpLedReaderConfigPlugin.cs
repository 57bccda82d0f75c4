// A reader-configuration plugin standing in for the maker's reader plugins: SNMP key configuration and LED colours.
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core.ConfigCard;
using ELBETO.UniversalProgrammer.Core.Reader_Configuration;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;

namespace ELBETO.UniversalProgrammer.ReaderConfigPlugin
{
    public class SnmpLedReaderConfigPlugin : IReaderConfigPlugin
    {
        public const string HIVE_FILE_NAME = "ReaderConfigPlugin.hive";

        private readonly UserControl _control = new UserControl();
        private readonly ComboBoxEdit _snmpConfig = new ComboBoxEdit();
        private readonly ComboBoxEdit _defaultLed = new ComboBoxEdit();
        private readonly ComboBoxEdit _configModeLed = new ComboBoxEdit();
        private string _readerName;

        public SnmpLedReaderConfigPlugin()
        {
            AddRow("SNMP key configuration:", _snmpConfig, 12);
            AddRow("Default LED colour:", _defaultLed, 44);
            AddRow("Config mode LED colour:", _configModeLed, 76);
            foreach (ComboBoxEdit ledCombo in new[] { _defaultLed, _configModeLed })
            {
                ledCombo.Properties.Items.AddRange(Enum.GetNames(typeof(LedColor)));
                ledCombo.SelectedIndex = 0;
            }
        }

        private void AddRow(string caption, ComboBoxEdit combo, int top)
        {
            _control.Controls.Add(new LabelControl { Text = caption, Location = new Point(12, top + 3), Size = new Size(150, 20) });
            combo.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            combo.Location = new Point(170, top);
            combo.Size = new Size(220, 20);
            _control.Controls.Add(combo);
        }

        public Control Control { get { return _control; } }

        public void SetCurrentReader(string readerName)
        {
            _readerName = readerName;
        }

        /// <summary>
        /// Lists the SNMP key configurations that the key database holds for the reader's SAM,
        /// keeping the chosen one when it is still there.
        /// </summary>
        public void InitializePlugin()
        {
            if (_readerName == null)
                return;
            object chosen = _snmpConfig.SelectedItem;
            _snmpConfig.Properties.Items.Clear();
            _snmpConfig.Properties.Items.AddRange(ElitePrepCardGenerator.GetSnmpKeyConfigurations(
                new EncoderInfo(_readerName).EngineID, ReaderConfigPluginManager.Instance.DataManager.KeyManager));
            if (chosen != null && _snmpConfig.Properties.Items.Contains(chosen))
                _snmpConfig.SelectedItem = chosen;
            else if (_snmpConfig.Properties.Items.Count > 0)
                _snmpConfig.SelectedIndex = 0;
        }

        public bool ProgramConfigCard(string readerName, int numberOfCredits)
        {
            if (_snmpConfig.SelectedItem == null)
                return false;
            ConfigCardGenerator generator = new ConfigCardGenerator(readerName, _snmpConfig.SelectedItem.ToString());
            LedColorMap leds = new LedColorMap
            {
                DefaultLedColor = (LedColor)Enum.Parse(typeof(LedColor), _defaultLed.SelectedItem.ToString()),
                ConfigModeLedColor = (LedColor)Enum.Parse(typeof(LedColor), _configModeLed.SelectedItem.ToString())
            };
            generator.ReaderConfigOptions.Add(new ConfigurationItem(leds.ConfigOid, leds.ToString()));
            return generator.GenerateCard(ReaderConfigPluginManager.Instance.DataManager, numberOfCredits) == CardProgrammingResult.Success;
        }

        /// <summary>
        /// Settings as "snmpConfiguration;defaultLed;configModeLed".
        /// </summary>
        public string SaveConfiguration()
        {
            return string.Join(";", _snmpConfig.SelectedItem, _defaultLed.SelectedItem, _configModeLed.SelectedItem);
        }

        public void LoadConfiguration(string configData)
        {
            string[] parts = configData.Split(';');
            if (!_snmpConfig.Properties.Items.Contains(parts[0]))
                _snmpConfig.Properties.Items.Add(parts[0]);
            _snmpConfig.SelectedItem = parts[0];
            _defaultLed.SelectedItem = parts[1];
            _configModeLed.SelectedItem = parts[2];
        }
    }
}
