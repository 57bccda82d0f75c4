using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.PACSFormat;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core;
using ELBETO.UniversalProgrammer.Core.ConfigCard;
using ELBETO.UniversalProgrammer.Core.KeyManagement;
using ELBETO.UniversalProgrammer.Core.Reader_Configuration;
using ELBETO.UniversalProgrammer.Core.SAM;
using ELBETO.UniversalProgrammer.ReaderConfigPlugin;

namespace ELBETO.UniversalProgrammer.Example
{
    /// <summary>
    /// Does the main window's part for one job: builds the data manager over the data folder,
    /// registers the reader-configuration plugin, selects the first reader and opens the screen.
    /// </summary>
    public static class Program
    {
        public const string JOBS = "readerconfig, sync, seedtokey, keyset, format, textentry, upgrade";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: ELBETO.UniversalProgrammer.Example.exe JOB   (JOB: " + JOBS + ")");
                return 2;
            }
            Application.EnableVisualStyles();
            IDataManager dataManager = Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            string reader = SamAuthentication.CurrentSam.ReaderName;
            switch (args[0])
            {
                case "readerconfig":
                    Application.Run(new ReaderConfigHostForm(new ReaderConfigControl()));
                    break;
                case "sync":
                    using (SyncEncoderForm form = new SyncEncoderForm(dataManager))
                    {
                        form.ShowDialog();
                        Console.WriteLine("Synchronized: " + form.SyncOpOccured);
                    }
                    break;
                case "seedtokey":
                    using (SeedToKeyForm form = new SeedToKeyForm(new EncoderInfo(reader), dataManager.KeyManager))
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                            Console.WriteLine(form.KeyName + ": " + form.GeneratedKeyKmc);
                    }
                    break;
                case "keyset":
                    RunKeySet(dataManager, reader);
                    break;
                case "format":
                    RunFormat();
                    break;
                case "textentry":
                    using (TextEntryForm form = new TextEntryForm())
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                            Console.WriteLine(form.TextEntry);
                    }
                    break;
                case "upgrade":
                    Application.Run(new SoftwareUpgradeRequiredDialog());
                    break;
                default:
                    Console.WriteLine("Unknown job " + args[0] + "; one of " + JOBS);
                    return 2;
            }
            return 0;
        }

        /// <summary>
        /// The caller's part shared by every job: the data manager, the plugin registry entry and
        /// the current reader.
        /// </summary>
        public static IDataManager Start(string dataFolder)
        {
            XmlFileReaderConfigCardSetupMan setupMan = new XmlFileReaderConfigCardSetupMan();
            DataManager dataManager = new DataManager(dataFolder, setupMan);
            ReaderConfigPluginManager.Instance.DataManager = dataManager;
            ReaderConfigPluginInfo plugin = new ReaderConfigPluginInfo
            {
                PluginName = "SNMP and LED reader configuration",
                FullClassName = typeof(SnmpLedReaderConfigPlugin).FullName,
                AssemblyName = Path.GetFileName(typeof(SnmpLedReaderConfigPlugin).Assembly.Location),
                Enabled = true
            };
            plugin.HiveFileNames.Add(SnmpLedReaderConfigPlugin.HIVE_FILE_NAME);
            setupMan.Save(plugin);
            SamAuthentication.SetCurrentReader(dataManager.SamAuthManager, UEReaderManager.GetAvailableReaders()[0]);
            return dataManager;
        }

        /// <summary>
        /// Creates a key set from the database's custom keys and key sets, then saves it.
        /// </summary>
        public static void RunKeySet(IDataManager dataManager, string reader)
        {
            EncoderKeyReference keyRef = new EncoderKeyReference();
            foreach (ICustomKey customKey in dataManager.KeyManager.GetCustomKeys())
                keyRef.CustomerKeys.Add(new Key { OID = customKey.OID, KeyLabel = customKey.Label, KeyLength = customKey.KeyLength });
            foreach (KeySetItem item in dataManager.KeyManager.ListKeySetItems(new EncoderInfo(reader).EngineID))
                keyRef.KeySetItems.Add(item);

            string name = KeySetForm.CreateNewKeySet(reader, keyRef, "ConfigCard", false, true);
            if (name == null)
                return;
            string engineId = new EncoderInfo(reader).EngineID;
            foreach (Key key in keyRef.NewCustomerKeys)
            {
                ICustomKey customKey = dataManager.KeyManager.CreateCustomKey();
                customKey.OID = key.OID;
                customKey.Label = key.KeyLabel;
                customKey.KeyLength = key.KeyLength;
                customKey.EncryptedKey = key.SnmpExportMessage;
                customKey.EngineID = engineId;
                customKey.Save();
            }
            foreach (KeySet keySet in KeySetForm.UploadNewKeySet(dataManager.KeyManager, engineId, keyRef.NewKeySets))
                Console.WriteLine("Saved key set " + keySet.KeySetName + " (" + keySet.KeySetTypeName + ", " + keySet.KeySetItems.Count + " keys)");
        }

        /// <summary>
        /// Edits the parameters of a card-number format after an earlier card encode instruction.
        /// </summary>
        public static void RunFormat()
        {
            Format format = new Format("H10301", new List<FormatParameter>
            {
                new FormatParameter("FC", "Facility code", FormatParamType.Static, 12, 0, 255, 1, new List<AutoNumberSequence>(), false, false),
                new FormatParameter("CN", "Card number", FormatParamType.AutoIncrement, 1, 0, 65535, 1,
                    new List<AutoNumberSequence> { AutoNumberSequence.Parse("1-1000") }, true, true)
            });
            Format earlier = new Format("H10301", new List<FormatParameter>
            {
                new FormatParameter("SITE", "Site code", FormatParamType.Static, 7, 0, 255, 1, new List<AutoNumberSequence>(), false, false)
            });
            FormatGridControl grid = new FormatGridControl { Dock = DockStyle.Fill };
            grid.PreviousWorkInstructions = new List<IWorkOrderInstruction>
            {
                new WorkOrderInstruction { DataType = DataType.Card, InstructionType = WorkInstructionType.Encode, FormatInfo = earlier }
            };
            grid.InstructionType = WorkInstructionType.Encode;
            grid.SetSelectedFormat(format);

            using (XtraForm dialog = new XtraForm { Text = "Format parameters", ClientSize = new Size(760, 260) })
            {
                SimpleButton ok = new SimpleButton { Text = "OK", Dock = DockStyle.Bottom };
                ok.Click += delegate
                {
                    string message;
                    if (grid.ValidateSelectedFormatParameters(out message))
                        dialog.DialogResult = DialogResult.OK;
                    else
                        XtraMessageBox.Show(message);
                };
                dialog.Controls.Add(grid);
                dialog.Controls.Add(ok);
                if (dialog.ShowDialog() != DialogResult.OK)
                    return;
            }
            foreach (FormatParameter param in grid.SelectedFormat.FormatParams)
                Console.WriteLine(param.ParamName + ": " + param.ParamType + ", default " + param.DefaultValue + ", step " + param.IncrementStep
                    + ", ranges " + string.Join(" ", param.NumberSequenceRanges) + ", unique " + param.EnforceUniqueness);
        }
    }
}
