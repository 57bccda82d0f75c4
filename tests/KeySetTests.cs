/*
 * Drives the key-set form end to end through its grid and the dialogs it raises, checking that a
 * new key set can mix an existing custom key with a freshly created one, that a name already in
 * use is refused, and that the saved rows reach the key manager. Form work runs inside WhenShown
 * callbacks registered before the call that opens the form. KeyReference snapshots the key manager
 * into an EncoderKeyReference, which the group-mode test hands to KeySetForm.CreateNewKeySet and
 * then reads back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core.KeyManagement;
using ELBETO.UniversalProgrammer.Core.SAM;
using ELBETO.UniversalProgrammer.Core.Sam;
using Xunit;

namespace ELBETO.UniversalProgrammer.Tests
{
    public class KeySetTests : Fixture
    {
        /// <summary>
        /// Copies each custom key into a Key carrying OID, label and length, and each key set item
        /// for ENGINE, so the result reflects the key manager at call time only.
        /// </summary>
        private EncoderKeyReference KeyReference()
        {
            EncoderKeyReference keyRef = new EncoderKeyReference();
            foreach (ICustomKey customKey in DataManager.KeyManager.GetCustomKeys())
                keyRef.CustomerKeys.Add(new Key { OID = customKey.OID, KeyLabel = customKey.Label, KeyLength = customKey.KeyLength });
            foreach (KeySetItem item in DataManager.KeyManager.ListKeySetItems(ENGINE))
                keyRef.KeySetItems.Add(item);
            return keyRef;
        }

        /// <summary>
        /// Picks a key for a row of the key grid through the key column's in-place combo box.
        /// </summary>
        private static void ChooseKey(KeySetForm form, int row, object key)
        {
            GridView view = Field<GridView>(form, "manageKeysGridView");
            view.FocusedRowHandle = row;
            view.FocusedColumn = Field<GridColumn>(form, "customKeyGridColumn");
            // The value goes through the in-place editor, opened here and closed after
            // EditingValue is set, rather than being written straight into the row.
            view.ShowEditor();
            view.EditingValue = key;
            view.CloseEditor();
        }

        [Fact]
        public void NewKeySetTakesCustomAndNewKeysRefusesATakenNameAndIsSaved()
        {
            // Set only by the message box callback below, so it stays false unless the taken name
            // was rejected.
            bool duplicateRefused = false;
            WhenShown<KeySetForm>(form =>
            {
                ChooseKey(form, 0, form.CustomKeys.Single(key => key.KeyLabel == "Lobby custom key"));
                // Registered before row 1 picks CREATE_NEW_KEY, the choice that brings up
                // KeyCreateForm; the key it creates is labelled Privacy key.
                WhenShown<KeyCreateForm>(create =>
                {
                    Field<TextEdit>(create, "txtKeyLabel").Text = "Privacy key";
                    Field<SimpleButton>(create, "btnOk").PerformClick();
                });
                // CREATE_NEW_KEY is private and static, so its value is read by reflection and
                // passed as the chosen key instead of an existing Key.
                ChooseKey(form, 1, typeof(KeySetForm).GetField("CREATE_NEW_KEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

                form.KeySetName = "Site SNMP keys";
                // The predicate skips KeySetForm itself, so only the box raised by the first OK
                // with the taken name sets the flag; closing it lets the test rename and press OK
                // again.
                WhenShown<Form>(box => { duplicateRefused = true; box.Close(); }, box => !(box is KeySetForm));
                Field<SimpleButton>(form, "btnOk").PerformClick();
                form.KeySetName = "Lobby SNMP keys";
                Field<SimpleButton>(form, "btnOk").PerformClick();
            });

            // RunKeySet opens the form, so every callback registered above runs during this call.
            Example.Program.RunKeySet(DataManager, READER);

            Assert.True(duplicateRefused);
            ICustomKey newKey = DataManager.KeyManager.GetCustomKeyByLabel(ENGINE, "Privacy key");
            Assert.Equal(16, newKey.KeyLength);
            Assert.Equal(32, newKey.EncryptedKey.Length);
            // Order matters: the existing custom key's OID from row 0 comes first, then the new
            // key's OID from row 1.
            Assert.Equal(new[] { "0301070901", newKey.OID }, DataManager.KeyManager.ListKeySetItems(ENGINE)
                .Where(item => item.KeySetName == "Lobby SNMP keys").Select(item => item.KeyOID).ToArray());
        }

        [Fact]
        public void GroupModeGivesOneKeyToEveryRowOfTheGroup()
        {
            EncoderKeyReference keyRef = KeyReference();
            Key lobbyKey = keyRef.CustomerKeys.Single(key => key.KeyLabel == "Lobby custom key");
            List<string> createdKeyLabels = null;
            WhenShown<KeySetForm>(form =>
            {
                WhenShown<KeyCreateForm>(create =>
                {
                    Field<TextEdit>(create, "txtKeyLabel").Text = "Group key";
                    Field<SimpleButton>(create, "btnOk").PerformClick();
                });
                // Creating one key fills every row of the group with it, so createdKeyLabels is
                // expected to hold Group key twice.
                ChooseKey(form, 0, typeof(KeySetForm).GetField("CREATE_NEW_KEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                createdKeyLabels = form.KeyGridItems.Select(row => row.CustomKey.KeyLabel).ToList();
                // Picking lobbyKey on row 0 alone must carry over to all rows, which the final
                // assertion checks by reference identity.
                ChooseKey(form, 0, lobbyKey);
                Field<SimpleButton>(form, "btnOk").PerformClick();
            });

            KeySetForm.CreateNewKeySet(READER, keyRef, "ConfigCard", true, false);

            Assert.Equal(new[] { "Group key", "Group key" }, createdKeyLabels);
            Assert.All(keyRef.NewKeySets.Values.Single(), row => Assert.Same(lobbyKey, row.CustomKey));
        }
    }
}
