/*
 * Exercises the reader configuration tab inside ReaderConfigHostForm against the simulated
 * encoder. Once shown, the tab fills in the engine ID and plugin list, puts the reader
 * configuration applet on the SAM and shows the remaining credits. Config card creation fails with
 * no credits and succeeds once credits are set, spending one, while saving and opening named
 * configurations go through dialogs answered by WhenShown callbacks. The other tests reload
 * plugins with no current SAM and check that a different applet version already on the SAM is
 * replaced only when the prompt is answered OK.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core.Reader_Configuration;
using ELBETO.UniversalProgrammer.Example;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.CardEdge.Artemis;
using Xunit;

namespace ELBETO.UniversalProgrammer.Tests
{
    public class ReaderConfigTests : Fixture
    {
        /// <summary>
        /// Returns the Text of a named child control of the tab.
        /// </summary>
        private static string Text(ReaderConfigControl control, string field)
        {
            return Field<Control>(control, field).Text;
        }

        [Fact]
        public void ReaderConfigurationTabInstallsAppletsProgramsCardsAndKeepsConfigurations()
        {
            using (ReaderConfigHostForm host = new ReaderConfigHostForm(new ReaderConfigControl()))
            {
                host.Show();
                // Pumps pending messages after Show so work queued while the form loads finishes
                // before the assertions.
                Application.DoEvents();
                ReaderConfigControl control = host.ReaderConfig;

                Assert.Contains("Reader configuration", host.Text);
                Assert.Equal(ENGINE, Text(control, "txtEngineID"));
                Assert.Equal("SNMP and LED reader configuration", Text(control, "ddlPluginList"));
                // A separate SAM session confirms the applet was installed with version 1.2.0.0.
                using (ArtemisSam sam = ArtemisSam.Open(READER))
                    Assert.Contains(sam.ListAssemblies(), applet => applet.Name == "ReaderConfig.Applet" && applet.Version.ToString() == "1.2.0.0");
                // Credits start at zero, so the first card creation below must fail.
                Assert.Equal("0", Text(control, "txtRemainingCredits"));

                control.CreateConfigCard();
                Assert.StartsWith("There was an error programming the Config Card", host.StatusLine.Text);

                // With 5 credits one card spends one: 5 - 1 = 4 remain and 1 is on the card.
                SimulatedEncoder.SetCredits(READER, 5);
                control.CreateConfigCard();
                Assert.StartsWith("Config Card programming complete", host.StatusLine.Text);
                Assert.Equal("4", Text(control, "txtRemainingCredits"));
                Assert.Equal("1", Text(control, "txtCreditsOnCard"));

                WhenShown<SaveReaderConfigDialog>(dialog =>
                {
                    Field<ComboBoxEdit>(dialog, "ddlName").Text = "Parking readers";
                    Field<SimpleButton>(dialog, "btnOk").PerformClick();
                });
                control.SaveReaderConfig();
                // The saved entry holds the plugin's current configuration string under the chosen
                // name.
                Assert.Contains(DataManager.ReaderConfigDataMan.ListAll(), config => config.Name == "Parking readers" && config.ConfigData == "ICE0001;Off;Off");

                WhenShown<OpenReaderConfigDialog>(dialog =>
                {
                    // Lobby readers is an existing saved configuration; after it is opened, asking
                    // the plugin to save returns that configuration's data, proving it was loaded.
                    Field<ListBoxControl>(dialog, "listConfigs").SelectedItem = "Lobby readers";
                    Field<SimpleButton>(dialog, "btnOk").PerformClick();
                });
                control.OpenReaderConfig();
                Assert.StartsWith("Card loaded", host.StatusLine.Text);
                Assert.Equal("ICE0002;Green;Blue", ReaderConfigPluginManager.Instance.GetPlugin(typeof(ReaderConfigPlugin.SnmpLedReaderConfigPlugin).FullName).SaveConfiguration());
            }
        }

        [Fact]
        public void PluginsReloadWhileNoSamIsCurrent()
        {
            // Clears the private static _currentSam by reflection so no SAM is current; the plugin
            // list must still fill on reload.
            typeof(SamAuthentication).GetField("_currentSam", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            using (ReaderConfigHostForm host = new ReaderConfigHostForm(new ReaderConfigControl()))
            {
                host.Show();
                Application.DoEvents();
                host.ReaderConfig.ReloadPlugins();

                Assert.Equal("SNMP and LED reader configuration", Text(host.ReaderConfig, "ddlPluginList"));
            }
        }

        [Fact]
        public void AnotherAppletVersionOnTheSamIsReplacedOnlyWhenTheUserAgrees()
        {
            System.IO.File.WriteAllText(SimulatedEncoder.StateFile, System.IO.File.ReadAllText(SimulatedEncoder.StateFile).Replace(
                "<Assembly Name=\"Core.Applet\" Version=\"1.0.0.0\" Essential=\"true\" />",
                "<Assembly Name=\"Core.Applet\" Version=\"1.0.0.0\" Essential=\"true\" /><Assembly Name=\"ReaderConfig.Applet\" Version=\"1.1.0.0\" Essential=\"false\" />"));
            SimulatedEncoder.StateFile = SimulatedEncoder.StateFile;

            foreach (DialogResult answer in new[] { DialogResult.Cancel, DialogResult.OK })
            {
                using (ReaderConfigHostForm host = new ReaderConfigHostForm(new ReaderConfigControl()))
                {
                    // Excludes the host and ProgressDialog so only the replacement prompt gets the
                    // answer.
                    WhenShown<Form>(box => box.DialogResult = answer, box => !(box is ReaderConfigHostForm) && !(box is Core.ProgressDialog));
                    host.Show();
                    Application.DoEvents();
                }
                using (ArtemisSam sam = ArtemisSam.Open(READER))
                {
                    Assert.Equal(answer == DialogResult.OK ? "1.2.0.0" : "1.1.0.0", sam.ListAssemblies().Single(applet => applet.Name == "ReaderConfig.Applet").Version.ToString());
                    // Core.Applet must stay on the SAM whichever answer was given.
                    Assert.Contains(sam.ListAssemblies(), applet => applet.Name == "Core.Applet");
                }
            }
        }
    }
}
