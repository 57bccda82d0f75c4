/*
 * Tests standalone screens: the encoder sync form's analyze and synchronize cycle and its failure
 * path, seed-to-key generation, the text entry form's Enter and Escape handling, and the
 * upgrade-required dialog's exit button. Where a dialog is expected to close by itself, a Windows
 * Forms Timer waits 5000 ms and, if it fires, records the failure and closes the dialog, so the
 * test fails rather than hanging. Items turns a list box's entries into strings for comparing with
 * expected arrays.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core;
using ELBETO.UniversalProgrammer.Core.KeyManagement;
using Xunit;

namespace ELBETO.UniversalProgrammer.Tests
{
    public class ScreenTests : Fixture
    {
        private static string[] Items(object form, string list)
        {
            return Field<ListBoxControl>(form, list).Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        [Fact]
        public void SyncAnalyzesThenSynchronizesUntilNothingIsLeft()
        {
            using (SyncEncoderForm form = new SyncEncoderForm(DataManager))
            {
                form.Show();
                SimpleButton analyze = Field<SimpleButton>(form, "btnAnalyze");
                // Analyze fills the four lists checked below with the differences it finds.
                analyze.PerformClick();

                Assert.Equal(new[] { "Door key", "Gate key" }, Items(form, "listCustomToUpload"));
                Assert.Equal(new[] { "Retired key" }, Items(form, "listCustomDelete"));
                Assert.Equal(new[] { "Parking custom key", "SeedToKey_1" }, Items(form, "listCustomAdd"));
                Assert.Equal(new[] { "SNMP authentication key - ICE0003" }, Items(form, "listElbetoDelete"));

                Field<SimpleButton>(form, "btnSynchronize").PerformClick();
                Assert.True(form.SyncOpOccured);
                // After synchronizing, a second analyze must leave all four lists empty.
                analyze.PerformClick();

                Assert.Empty(Items(form, "listCustomToUpload").Concat(Items(form, "listCustomDelete"))
                    .Concat(Items(form, "listCustomAdd")).Concat(Items(form, "listElbetoDelete")));
                // The encoder key once shown as SeedToKey_1 in listCustomAdd now exists locally
                // under that label.
                Assert.Equal("SeedToKey_1", DataManager.KeyManager.GetCustomKeys().Single(key => key.OID == "2B0601040181E43801010201038522010203").Label);
            }
        }

        [Fact]
        public void AFailedSynchronizationIsReportedAndClosesItsProgress()
        {
            // A reader name that does not exist makes Synchronize return false instead of
            // throwing.
            Assert.False(new SyncEncoder("No such reader").Synchronize(new Control(), DataManager));

            using (SyncEncoderForm form = new SyncEncoderForm(DataManager))
            {
                form.Show();
                Field<SimpleButton>(form, "btnAnalyze").PerformClick();
                // Overwriting the key database with a document of the wrong root after analyze
                // leaves the following synchronize an unreadable database.
                File.WriteAllText(Path.Combine(DataFolder, "KeyDatabase.xml"), "<NotAKeyDatabase />");
                bool closedBySync = true;
                // The timer ticks only while messages are pumped, as they are while the progress
                // dialog is open; if it fires, the sync did not close its own progress, so
                // closedBySync turns false.
                Timer fallback = new Timer { Interval = 5000 };
                fallback.Tick += delegate { closedBySync = false; Application.OpenForms.OfType<ProgressDialog>().First().Close(); };
                fallback.Start();
                Field<SimpleButton>(form, "btnSynchronize").PerformClick();
                fallback.Dispose();
                Assert.True(closedBySync);
            }
        }

        [Fact]
        public void SeedToKeyTakesTheFirstFreeLabelPadsTheSeedAndRefusesAnEmptyOne()
        {
            // Storing a key labelled SeedToKey_1 first means the form must move on to SeedToKey_2.
            ICustomKey taken = DataManager.KeyManager.CreateCustomKey();
            taken.OID = "0301070999";
            taken.EngineID = ENGINE;
            taken.Label = "SeedToKey_1";
            taken.Save();
            bool refused = false;
            using (SeedToKeyForm form = new SeedToKeyForm(new EncoderInfo(READER), DataManager.KeyManager))
            {
                WhenShown<SeedToKeyForm>(shown =>
                {
                    // The first Generate runs with an empty seed; the box it raises is closed and
                    // flagged here.
                    WhenShown<Form>(box => { refused = true; box.Close(); }, box => !(box is SeedToKeyForm));
                    Field<SimpleButton>(shown, "btnGenerateKeys").PerformClick();
                    TextEdit seed = Field<TextEdit>(shown, "seedTextBox");
                    seed.Text = "0A1B";
                    // Control.OnLeave is protected, so it is invoked by reflection to run the seed
                    // box's leave handling as if focus had moved away.
                    typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(seed, new object[] { EventArgs.Empty });
                    Field<SimpleButton>(shown, "btnGenerateKeys").PerformClick();
                });

                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.True(refused);
                Assert.Equal("SeedToKey_2", form.KeyName);
                string message;
                // The expected key is built from the seed padded with 28 F characters, 4 + 28 = 32
                // hex digits, the same padding the leave handling is checked against.
                Assert.Equal(SeedToKeyGenerator.CalculateKey(null, "0A1B" + new string('F', 28), SeedToKeyType.SEOS, out message), form.GeneratedKeyKmc);
            }
        }

        [Fact]
        public void TextEntryClosesWithOkOnEnterAndCancelOnEscape()
        {
            foreach (Keys key in new[] { Keys.Enter, Keys.Escape })
            {
                using (TextEntryForm form = new TextEntryForm { TextEntry = "Lobby" })
                {
                    // ProcessDialogKey is protected and invoked by reflection to act as the key
                    // press: Enter must give OK, Escape Cancel, and the entered text stays as set
                    // either way.
                    WhenShown<TextEntryForm>(shown => typeof(Form).GetMethod("ProcessDialogKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shown, new object[] { key }));
                    Assert.Equal(key == Keys.Enter ? DialogResult.OK : DialogResult.Cancel, form.ShowDialog());
                    Assert.Equal("Lobby", form.TextEntry);
                }
            }
        }

        [Fact]
        public void UpgradeRequiredExitEndsTheApplication()
        {
            using (SoftwareUpgradeRequiredDialog dialog = new SoftwareUpgradeRequiredDialog())
            {
                bool closedByExit = true;
                WhenShown<SoftwareUpgradeRequiredDialog>(shown => Field<SimpleButton>(shown, "exitButton").PerformClick());
                // If the exit button has not closed the dialog after 5000 ms, the timer records
                // that and closes it so ShowDialog returns.
                Timer fallback = new Timer { Interval = 5000 };
                fallback.Tick += delegate { closedByExit = false; dialog.Close(); };
                fallback.Start();
                dialog.ShowDialog();
                fallback.Dispose();
                Assert.True(closedByExit);
            }
        }
    }
}
