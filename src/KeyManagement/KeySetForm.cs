/*
 * Lets the user build or edit a named set of keys for a chosen key set type by picking a key for
 * each slot: a standard key, an existing custom key of a fitting length, or a newly created one.
 * Rows come from BindGrid, which uses either the type's slot table or the existing KeySet held in
 * _keySet. The type, grouping and key dropdowns rebuild these rows through their change handlers,
 * so setting one of those controls in code can trigger a rebuild. In group mode, slots that share
 * a group name show as one row, and a choice made there is copied to the rest of the group.
 * CreateNewKeySet shows the form and records the result in an EncoderKeyReference. UploadNewKeySet
 * takes lists of rows by name, builds a KeySet for each, and saves every item on a worker thread.
 */
using ELBETO.UniversalProgrammer.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ELBETO.UniversalProgrammer.Core.SAM;
using DevExpress.XtraGrid.Views.Grid;
using ELBETO.UniversalProgrammer.Core.Sam;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Core.Properties;
using System.Linq;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using DevExpress.XtraEditors.Controls;

namespace ELBETO.UniversalProgrammer.Core.KeyManagement
{

    public class KeySetForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Sentinel entry, always appended last in the key dropdown.
        /// customKeySelectComboBox_EditValueChanging tests for it by reference to open the key
        /// creation dialog instead of assigning it to a row.
        /// </summary>
        private static Key CREATE_NEW_KEY = new Key()
        {
            KeyLabel = Resources.CreateNewKey,
            OID = "CREATE_NEW_KEY"
        };

        /// <summary>
        /// Marker that CurrentKeysAreGroupable puts in place of a standard OID. Each slot's
        /// standard key has its own OID, so two different standard keys in one group still compare
        /// as the same choice.
        /// </summary>
        private static string STANDARD_ELBETO_KEY = "Standard";
        private static SortedList<string, Key> _standardElbetoKeyDescriptionLookupTable = null;
        /// <summary>
        /// Lazily built map from a KeyIdentifier name, as produced by ToString, to that slot's
        /// standard key. Rows and KeySetTypeItem.KeyTypeValue strings are looked up here by the
        /// same names. The indexer throws for a name that is not present, and SortedList.Add throws
        /// on a repeated name.
        /// </summary>
        public static SortedList<string, Key> StandardElbetoKeyDescriptionLookupTable
        {
            get
            {
                if (_standardElbetoKeyDescriptionLookupTable == null)
                {
                    _standardElbetoKeyDescriptionLookupTable = new SortedList<string, Key>(5);
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.DesfireSoApplicationAuthenticationKey0.ToString(), new Key() { KeyLabel = Resources.StandardDesFireSoAppKey0, OID = "2B0601040181E438010102011001010103" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.DesfireSoApplicationAuthenticationKey1.ToString(), new Key() { KeyLabel = Resources.StandardDesFireSoAppKey1, OID = "2B0601040181E438010102011001010201" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.DesfireSoApplicationAuthenticationKey2.ToString(), new Key() { KeyLabel = Resources.StandardDesFireSoAppKey2, OID = "2B0601040181E438010102011001010303" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.DesfireSoApplicationAuthenticationKey3.ToString(), new Key() { KeyLabel = Resources.StandardDesFireSoAppKey3, OID = "2B0601040181E438010102011001010403" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.IclassLegacyApplicationAccessKey.ToString(), new Key() { KeyLabel = Resources.StandardIClassLegacyAppAuthKey, OID = "2B0601040181E438010102010701" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.IclassLegacyApplicationEncryptionKey.ToString(), new Key() { KeyLabel = Resources.StandardIClassLegacyAppEncryptionKey, OID = "2B0601040181E43801010201090501" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.IclassSecurityObjectAccessKey.ToString(), new Key() { KeyLabel = Resources.StandardIClassSoOnlyAuthKey, OID = "2B0601040181E438010102010721" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.MifareMadApplicationAccessKeyB.ToString(), new Key() { KeyLabel = Resources.StandardMifareMadElbetoKeyB, OID = "2B0601040181E438010102010B030301" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.MifareGenuineSecurityObjectAccessKeyA.ToString(), new Key() { KeyLabel = Resources.StandardMifareGenuineSOKeyA, OID = "2B0601040181E438010102010B03020301" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.MifareGenuineSecurityObjectAccessKeyB.ToString(), new Key() { KeyLabel = Resources.StandardMifareGenuineSOKeyB, OID = "2B0601040181E438010102010B03020401" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SecurityObjectEncryptionKey.ToString(), new Key() { KeyLabel = Resources.StandardSoEncryptionKey, OID = "2B0601040181E438010102010C0301" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosGdfEncryptionKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfEncryptPrivKey, OID = "2B0601040181E43801010201180101020105" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosGdfMacKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfMacPrivKey, OID = "2B0601040181E43801010201180101020106" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosDesfireAuthenticateDesAesKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfAuthKey, OID = "2B0601040181E43801010201180101020E" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosGdfIntegratorChangeKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfIntegratorChangeKey, OID = "2B0601040181E438010102011801010205" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosGdfIntegrator0EncryptionKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfIntegrator0PrivEncKey, OID = "2B0601040181E43801010201180101020F0101" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosGdfIntegrator0MacKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfIntegrator0MacKey, OID = "2B0601040181E43801010201180101020F0102" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosGdfIntegrator0AuthKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosGdfIntegrator0AuthKey, OID = "2B0601040181E43801010201180101020F02" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosSoAdfEncryptionKeyA.ToString(), new Key() { KeyLabel = Resources.StandardSeosSoAdfEncryptPrivKey, OID = "2B0601040181E4380101020118010102020101" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosSoAdfMacKeyA.ToString(), new Key() { KeyLabel = Resources.StandardSeosSoAdfMacPrivacyKey, OID = "2B0601040181E4380101020118010102020102" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosSoAdfReadKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosAdfReadKey, OID = "2B0601040181E43801010201180101020203" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosSoAdfWriteKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosAdfWriteKey, OID = "2B0601040181E43801010201180101020204" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosSoAdfChangeKey.ToString(), new Key() { KeyLabel = Resources.StandardSeosAdfAdminKey, OID = "2B0601040181E43801010201180101020205" });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SeosSoAdfOid.ToString(), new Key() { KeyLabel = Resources.StandardSeosSoAdfOid, OID = "2B0601040181E438010102011801010202" });
                    // The two SNMP entries take their OIDs from constants on Key rather than from
                    // inline strings.
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SnmpAuthenticationKey.ToString(), new Key() { KeyLabel = Resources.StandardSnmpAuthenticationKey, OID = Key.SNMP_AUTHENTICATION_KEY });
                    _standardElbetoKeyDescriptionLookupTable.Add(KeyIdentifier.SnmpPrivacyKey.ToString(), new Key() { KeyLabel = Resources.StandardSnmpPrivacyKey, OID = Key.SNMP_PRIVACY_KEY });
                }
                return _standardElbetoKeyDescriptionLookupTable;
            }
        }
        /// <summary>
        /// Every customer key passed in, whatever its length; the key dropdown offers all of them
        /// only for the SeosSoAdfOid slot.
        /// </summary>
        protected IList<Key> _allCustomKeys = new List<Key>();
        /// <summary>
        /// Keys whose length is one of the current type's allowed lengths. BindGrid rebuilds this
        /// list, and keys created in this dialog are added to it.
        /// </summary>
        protected List<Key> _customKeys = new List<Key>();
        /// <summary>
        /// Keys of length 16 from _allCustomKeys, offered only for the SecurityObjectEncryptionKey
        /// slot.
        /// </summary>
        protected List<Key> _sixteenByteKeys = new List<Key>();
        /// <summary>
        /// Keys created in this dialog. CreateNewKeySet copies them into the caller's key lists
        /// once OK is pressed.
        /// </summary>
        protected List<Key> _newCustomKeys = new List<Key>();
        public IList<Key> CustomKeys
        {
            get
            {
                return _allCustomKeys;
            }
            set
            {
                _allCustomKeys = value;
            }
        }

        /// <summary>
        /// Existing key set items across all sets. GetKeySetNames reads their names to find the
        /// names already taken.
        /// </summary>
        protected IList<KeySetItem> _keySetItems = new List<KeySetItem>();
        public IList<KeySetItem> KeySetItems
        {
            get
            {
                return _keySetItems;
            }
            set
            {
                _keySetItems = value;
            }
        }

        /// <summary>
        /// Names the user may not reuse. SetKeySet removes the edited set's own name so that
        /// keeping it passes btnOk_Click.
        /// </summary>
        protected IList<string> _keySetNames = new List<string>();

        /// <summary>
        /// Static so that the worker thread in UploadNewKeySetThread can reach the dialog. Only one
        /// upload dialog can be tracked at a time.
        /// </summary>
        private static ProgressDialog _progressDlg;
        public string KeySetName
        {
            get { return txtKeySetName.Text; }
            set { txtKeySetName.Text = value; }
        }

        /// <summary>
        /// The setter ignores a name that is not in the type list. A valid name changes the
        /// selection, which runs ddlKeySetType_SelectedIndexChanged and rebuilds the rows.
        /// </summary>
        public string KeySetTypeName
        {
            get { return ddlKeySetType.SelectedItem.ToString(); }
            set { if (ddlKeySetType.Properties.Items.Contains(value)) { ddlKeySetType.SelectedItem = value; } }
        }


        /// <summary>
        /// Rows bound to the grid. BindGrid replaces this with a new list each time, so a reference
        /// kept from before a rebuild no longer reflects the grid.
        /// </summary>
        protected List<KeyGridItem> _keyGridItems;
        public List<KeyGridItem> KeyGridItems
        {
            get
            {
                return _keyGridItems;
            }
        }

        public List<Key> NewCustomKeys
        {
            get
            {
                return _newCustomKeys;
            }
        }

        /// <summary>
        /// When not null, BindGrid takes the rows' keys from this set's items instead of from the
        /// type's defaults.
        /// </summary>
        protected KeySet _keySet;

        protected string _encoderName;
        protected string _engineID;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        protected DevExpress.XtraGrid.GridControl gridKeySet;
        protected DevExpress.XtraGrid.Views.Grid.GridView manageKeysGridView;
        private DevExpress.XtraGrid.Columns.GridColumn keyTypeGridColumn;
        private DevExpress.XtraGrid.Columns.GridColumn customKeyGridColumn;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.ComboBoxEdit ddlKeySetType;
        private DevExpress.XtraEditors.TextEdit txtKeySetName;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox customKeySelectComboBox;
        private DevExpress.XtraEditors.LabelControl securityWarningLabel;
        private DevExpress.XtraEditors.LabelControl keyDetailLabel;
        private DevExpress.XtraEditors.LabelControl lblKeyGrouping;
        private DevExpress.XtraEditors.ComboBoxEdit ddlKeyGrouping;
        private DevExpress.XtraGrid.Columns.GridColumn groupNameGridColumn;

        /// <summary>
        /// Grouping is on only when the second entry of ddlKeyGrouping is selected; any other
        /// index, including no selection, reads as off. Setting it fires
        /// ddlKeyGrouping_SelectedIndexChanged, which rebuilds the grid.
        /// </summary>
        public bool GroupMode
        {
            get
            {
                return ddlKeyGrouping.SelectedIndex == 1;
            }
            set
            {
                ddlKeyGrouping.SelectedIndex = value ? 1 : 0;
            }
        }
        public bool AllowKeySetTypeChange
        {
            get
            {
                return ddlKeySetType.Enabled;
            }
            set
            {
                ddlKeySetType.Enabled = value;
            }
        }

        /// <summary>
        /// The type change handler is detached while the type list is cleared and refilled, so no
        /// rebuild runs against a half-filled list. It is reattached before selecting the first
        /// type, so that selection builds the first grid and the default name through the handler.
        /// </summary>
        public KeySetForm(EncoderInfo encoderInfo, IList<Key> customKeys, IList<KeySetItem> existingKeySets)
        {
            InitializeComponent();

            _keySetItems = existingKeySets;
            _allCustomKeys = customKeys;
            _encoderName = encoderInfo.EncoderName;
            _engineID = encoderInfo.EngineID;
            _keySetNames = GetKeySetNames();

            ddlKeySetType.SelectedIndexChanged -= ddlKeySetType_SelectedIndexChanged;

            ddlKeySetType.Properties.Items.Clear();
            ddlKeySetType.Properties.Items.AddRange(new List<string>(KeySet.KeySetItemTypeTable.Keys));
            ddlKeySetType.SelectedIndexChanged += ddlKeySetType_SelectedIndexChanged;

            if (ddlKeySetType.Properties.Items.Count > 0)
                ddlKeySetType.SelectedIndex = 0;
        }

        /// <summary>
        /// Loads an existing set for editing with its name and type locked. The type is selected
        /// with the change handler detached, because that handler sets _keySet to null and would
        /// rebuild the rows from the type's defaults instead of from this set.
        /// </summary>
        public void SetKeySet(KeySet keySet)
        {
            _keySet = keySet;

            txtKeySetName.Text = keySet.KeySetName;
            txtKeySetName.Enabled = false;
            txtKeySetName.ForeColor = Color.Black;

            for (int i = 0; i < ddlKeySetType.Properties.Items.Count; i++)
            {
                if (keySet.KeySetTypeName == ddlKeySetType.Properties.Items[i].ToString())
                {
                    ddlKeySetType.SelectedIndexChanged -= ddlKeySetType_SelectedIndexChanged;
                    ddlKeySetType.SelectedIndex = i;
                    ddlKeySetType.SelectedIndexChanged += ddlKeySetType_SelectedIndexChanged;
                    break;
                }
            }
            ddlKeySetType.Enabled = false;

            if (_keySet != null)
            {
                // Dropping the set's own name lets OK accept the unchanged name, while names of
                // other sets stay rejected.
                if (_keySetNames.Contains(_keySet.KeySetName))
                {
                    _keySetNames.Remove(_keySet.KeySetName);
                }
            }

            BindGrid();

            // Turning on group mode rebuilds the rows through ddlKeyGrouping_SelectedIndexChanged,
            // keeping the keys just loaded.
            if (CurrentKeysAreGroupable())
            {
                GroupMode = true;
            }
        }

        /// <summary>
        /// Returns false when any row's slot has no group name, or when a row picks a different key
        /// than the row before it in the same group, with a slot's own standard key counting as the
        /// marker. Only adjacent rows are compared, so rows of one group are expected to be
        /// consecutive. For example, rows A1 and A2 of group A both on their standard keys give the
        /// marker twice, so the result is true; if A2 holds a custom key with OID X, then the
        /// marker differs from X and the result is false. With no rows, the result is true.
        /// </summary>
        private bool CurrentKeysAreGroupable()
        {
            bool result = true;

            string groupName = null;
            string prevSameGroupOid = null;

            foreach (KeyGridItem keyGridItem in _keyGridItems)
            {
                foreach (KeySetTypeItem keySetTypeItem in KeySet.KeySetItemTypeTable[ddlKeySetType.SelectedItem.ToString()])
                {
                    if (keySetTypeItem.KeyTypeValue == keyGridItem.KeyTypeValue)
                    {
                        if (string.IsNullOrEmpty(keySetTypeItem.GroupName))
                        {
                            result = false;
                            break;
                        }
                        else
                        {
                            // A row on its slot's standard key becomes the marker, so that
                            // different standard OIDs within one group do not break grouping.
                            string currentStandardOidOrCustomKey = keyGridItem.CustomKey.OID == StandardElbetoKeyDescriptionLookupTable[keySetTypeItem.KeyTypeValue].OID ? STANDARD_ELBETO_KEY : keyGridItem.CustomKey.OID;
                            if (groupName == keySetTypeItem.GroupName && prevSameGroupOid != currentStandardOidOrCustomKey)
                            {
                                result = false;
                                break;
                            }
                            prevSameGroupOid = currentStandardOidOrCustomKey;
                            groupName = keySetTypeItem.GroupName;
                        }
                        // Stops at the first type entry for this slot; later entries with the same
                        // KeyTypeValue are not examined.
                        break;
                    }
                }

                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the rows and the key lists for the selected type. Without _keySet, every slot
        /// of the type gets its standard key, or an empty Key when it has none. With _keySet, each
        /// item keeps its key: the standard key when the item's OID matches it, otherwise a custom
        /// key found by OID. The security warning appears if any slot is marked HighlightKey.
        /// </summary>
        private void BindGrid()
        {
            this._keyGridItems = new List<KeyGridItem>();
            int[] keyLengths = KeySet.KeySetTypeLengthTable[ddlKeySetType.SelectedItem.ToString()];

            _customKeys.Clear();
            _sixteenByteKeys.Clear();
            keyDetailLabel.Text = string.Empty;
            securityWarningLabel.Visible = false;

            // Keys created in this dialog go first, so they appear ahead of older keys in the
            // dropdown.
            foreach (Key key in NewCustomKeys)
            {
                foreach (int length in keyLengths)
                {
                    if (length == key.KeyLength)
                    {
                        _customKeys.Add(key);
                    }
                }
            }

            // The break keeps a key from being added once per matching length.
            foreach (Key key in _allCustomKeys)
            {
                foreach (int length in keyLengths)
                {
                    if (length == key.KeyLength)
                    {
                        _customKeys.Add(key);
                        break;
                    }
                }

                // The 16-byte list is built from all keys, regardless of the type's allowed
                // lengths.
                if (key.KeyLength == 16)
                {
                    _sixteenByteKeys.Add(key);
                }
            }

            if (_keySet == null)
            {
                foreach (KeySetTypeItem item in KeySet.KeySetItemTypeTable[ddlKeySetType.SelectedItem.ToString()])
                {
                    if (item.HighlightKey)
                    {
                        securityWarningLabel.Visible = true;
                    }

                    if (StandardElbetoKeyDescriptionLookupTable.ContainsKey(item.KeyTypeValue))
                    {
                        Key standardKey = StandardElbetoKeyDescriptionLookupTable[item.KeyTypeValue];

                        // In group mode a copy is shown, labeled with the group name but carrying
                        // the same OID. OID comparisons still recognise it as the standard key,
                        // and the shared table entry is not relabeled.
                        if (GroupMode)
                        {
                            Key key = new Key();
                            key.OID = standardKey.OID;
                            key.KeyLabel = Resources.Standard + " " + item.GroupName + " " + Resources.Key;
                            standardKey = key;
                        }

                        _keyGridItems.Add(new KeyGridItem(KeySetTypeName, item.KeyTypeValue, standardKey, item.HighlightKey, item.Description, item.MinimumOidLength, item.GroupName));
                    }
                    else
                    {
                        _keyGridItems.Add(new KeyGridItem(KeySetTypeName, item.KeyTypeValue, new Key(), item.HighlightKey, item.Description, item.MinimumOidLength, item.GroupName));
                    }
                }
            }
            else
            {
                // Slot metadata comes from the type table by KeyTypeValue. An item whose slot is
                // not in the table keeps the defaults set just below: no highlight, no
                // description, no minimum OID length and an empty group name.
                foreach (IKeySetItem item in _keySet.KeySetItems)
                {
                    bool highlightKey = false;
                    string description = string.Empty;
                    int minimumOidLength = 0;
                    string groupName = string.Empty;
                    foreach (KeySetTypeItem typeItem in KeySet.KeySetItemTypeTable[ddlKeySetType.SelectedItem.ToString()])
                    {
                        if (typeItem.KeyTypeValue == item.KeyTypeValue)
                        {
                            highlightKey = typeItem.HighlightKey;
                            description = typeItem.Description;
                            minimumOidLength = typeItem.MinimumOidLength;
                            groupName = typeItem.GroupName;
                            break;
                        }
                    }

                    if (highlightKey)
                    {
                        securityWarningLabel.Visible = true;
                    }

                    // The standard key is used only when the item's OID equals that slot's
                    // standard OID; any other OID goes through FindCustomKey.
                    if (StandardElbetoKeyDescriptionLookupTable.ContainsKey(item.KeyTypeValue) && StandardElbetoKeyDescriptionLookupTable[item.KeyTypeValue].OID == item.KeyOID)
                    {
                        Key standardKey = StandardElbetoKeyDescriptionLookupTable[item.KeyTypeValue];

                        if (GroupMode)
                        {
                            Key key = new Key();
                            key.OID = standardKey.OID;
                            key.KeyLabel = Resources.Standard + " " + groupName + " " + Resources.Key;
                            standardKey = key;
                        }

                        _keyGridItems.Add(new KeyGridItem(KeySetTypeName, item.KeyTypeValue, standardKey, highlightKey, description, minimumOidLength, groupName));
                    }
                    else
                    {
                        // An OID matching no known key yields an empty Key rather than null, so
                        // the grid still gets a row.
                        Key customKey = FindCustomKey(item.KeyOID);
                        _keyGridItems.Add(new KeyGridItem(KeySetTypeName, item.KeyTypeValue, customKey, highlightKey, description, minimumOidLength, groupName));
                    }
                }
            }

            // The grouping controls are shown only when the first row has a group name; the other
            // rows are not checked.
            if (_keyGridItems.Count > 0 && !string.IsNullOrEmpty(_keyGridItems[0].GroupName))
            {
                lblKeyGrouping.Visible = ddlKeyGrouping.Visible = true;
            }
            else
            {
                lblKeyGrouping.Visible = ddlKeyGrouping.Visible = false;
            }

            // Binding comes before refreshing the dropdown, which reads the focused row of the
            // grid just bound.
            gridKeySet.DataSource = _keyGridItems;
            UpdateFocusedCustomKeyComboboxList();
        }

        /// <summary>
        /// Searches the length-filtered list first and then all customer keys, returning the first
        /// key with an equal OID. If none matches, it returns a new empty Key.
        /// </summary>
        private Key FindCustomKey(string OID)
        {
            foreach (Key key in _customKeys)
            {
                if (OID == key.OID)
                    return key;
            }
            if (_allCustomKeys != null)
            {
                foreach (Key key in _allCustomKeys)
                    if (OID == key.OID)
                        return key;
            }
            return new Key();
        }

        /// <summary>
        /// Distinct set names in order of first appearance. There is one entry per set, although
        /// KeySetItems holds one item per key.
        /// </summary>
        private IList<string> GetKeySetNames()
        {
            List<string> names = new List<string>();

            foreach (KeySetItem item in KeySetItems)
            {
                if (!names.Contains(item.KeySetName))
                {
                    names.Add(item.KeySetName);
                }
            }

            return names;
        }

        /// <summary>
        /// Refills the shared key dropdown for whichever row is focused, since one editor serves
        /// every row. The choices depend on the slot: the SeosSoAdfOid slot gets all customer keys,
        /// the SecurityObjectEncryptionKey slot gets the 16-byte keys, and any other slot gets the
        /// keys fitting the type's lengths. The create entry follows, and the slot's standard key
        /// is put first when the list does not already hold it. The focused row's description goes
        /// to the detail label.
        /// </summary>
        private void UpdateFocusedCustomKeyComboboxList()
        {
            object selectedObj = manageKeysGridView.GetRow(manageKeysGridView.FocusedRowHandle);

            customKeySelectComboBox.Items.Clear();

            if (selectedObj != null && (selectedObj as KeyGridItem).KeyTypeValue == KeyIdentifier.SeosSoAdfOid.ToString())
            {
                customKeySelectComboBox.Items.AddRange(new List<Key>(this._allCustomKeys));
            }
            else if (selectedObj != null && (selectedObj as KeyGridItem).KeyTypeValue == KeyIdentifier.SecurityObjectEncryptionKey.ToString())
            {
                customKeySelectComboBox.Items.AddRange(new List<Key>(this._sixteenByteKeys));
            }
            // Display all other key sets
            else
            {
                customKeySelectComboBox.Items.AddRange(new List<Key>(this._customKeys));
            }
            // The sentinel is added on every refill, so it always sits below the real keys.
            customKeySelectComboBox.Items.Add(CREATE_NEW_KEY);

            if (selectedObj != null)
            {
                KeyGridItem selectedKeyGridItem = selectedObj as KeyGridItem;
                string selectedKeyType = selectedKeyGridItem.KeyTypeValue;
                // Slots without an entry in the standard table get no standard choice.
                Key standardKey = StandardElbetoKeyDescriptionLookupTable.ContainsKey(selectedKeyType) ? StandardElbetoKeyDescriptionLookupTable[selectedKeyType] : null;
                if (standardKey != null && !customKeySelectComboBox.Items.Contains(standardKey))
                {
                    Key labelForStandardKey = new Key();
                    labelForStandardKey.OID = standardKey.OID;
                    labelForStandardKey.KeyLabel = (GroupMode && !string.IsNullOrEmpty(selectedKeyGridItem.GroupName)) ? Resources.Standard + " " + selectedKeyGridItem.GroupName + " " + Resources.Key : standardKey.KeyLabel;

                    customKeySelectComboBox.Items.Insert(0, labelForStandardKey);
                    // A row holding the standard OID is moved onto the new labeled copy, so that
                    // its cell shows an item present in the list, under the group label when in
                    // group mode.
                    if (selectedKeyGridItem.CustomKey.OID == standardKey.OID)
                    {
                        selectedKeyGridItem.CustomKey = labelForStandardKey;
                        manageKeysGridView.RefreshRow(manageKeysGridView.FocusedRowHandle);
                    }
                }
                keyDetailLabel.Text = (selectedObj as KeyGridItem).Description;
            }
        }

        /// <summary>
        /// Builds and saves one KeySet per name that has at least one row; names with empty row
        /// lists are skipped. The type comes from the first row of each list, and each row's key
        /// fills its slot. Sets are uploaded one at a time, in the SortedList's order of names, and
        /// returned in that order.
        /// </summary>
        public static IList<KeySet> UploadNewKeySet(IKeyManager keyManager, string encoderEngineID, SortedList<string, List<KeyGridItem>> newKeySets)
        {
            List<KeySet> keySets = new List<KeySet>();
            if (newKeySets != null)
            {
                foreach (string name in newKeySets.Keys)
                {
                    if (newKeySets[name].Count > 0)
                    {
                        KeySet newKeySet = new KeySet(keyManager, name, encoderEngineID);
                        newKeySet.SetKeySetType(newKeySets[name][0].KeySetTypeName);
                        newKeySet.KeySetName = name;

                        foreach (KeyGridItem item in newKeySets[name])
                        {
                            newKeySet.SetKey(item.KeyTypeValue, item.CustomKey);
                        }

                        // The upload runs off the UI thread so the modal progress dialog can keep
                        // drawing while items are saved.
                        Thread threadUploadKeySet = new Thread(new ParameterizedThreadStart(UploadNewKeySetThread));
                        threadUploadKeySet.Name = "SAM Key Set Upload Thread";

                        // The worker reaches this dialog through the static field. `ShowDialog`
                        // blocks until the worker closes it, so sets upload one after another.
                        // The worker starts once the dialog is shown, so that its updates and its
                        // closing find the dialog's handle.
                        using (_progressDlg = new ProgressDialog(Resources.InstallingPluginPackage))
                        {
                            _progressDlg.AllowCancel = false;
                            _progressDlg.Text = Resources.UploadingKeySet;
                            _progressDlg.Message = Resources.UploadingKeySet + ": " + name;
                            _progressDlg.Shown += delegate { threadUploadKeySet.Start(newKeySet); };
                            _progressDlg.ShowDialog();
                        }

                        // The set is added after ShowDialog returns, which happens once the worker
                        // has closed the dialog.
                        keySets.Add(newKeySet);
                    }
                }
            }
            return keySets;
        }

        /// <summary>
        /// Saves the items in order, updating the dialog before each save, then reports completion
        /// and closes the dialog, which lets ShowDialog in UploadNewKeySet return. Progress uses
        /// integer division: with 3 items the step is 100 / 3 = 33, so the bar reads 0, 33 and 66
        /// before jumping to 100.
        /// </summary>
        private static void UploadNewKeySetThread(object newKeySetObj)
        {
            if (newKeySetObj is KeySet)
            {
                KeySet newKeySet = newKeySetObj as KeySet;
                for (int i = 0; i < newKeySet.KeySetItems.Count; i++)
                {
                    IKeySetItem keySetItem = newKeySet.KeySetItems[i];
                    // The message names the set from the item about to be saved, and is shown
                    // before that item's Save call.
                    UpdateProgressDialog(_progressDlg, Resources.UploadingKeySet + ": " + keySetItem.KeySetName,
                                         i * (100 / newKeySet.KeySetItems.Count));
                    keySetItem.Save();
                }
                UpdateProgressDialog(_progressDlg, Resources.Complete, 100);
                CloseProgressDialog(_progressDlg, DialogResult.OK);
            }
        }

        /// <summary>
        /// Control.Invoke runs the change on the dialog's UI thread and makes the worker wait until
        /// it has run. A negative percentage updates only the message. Nothing happens when the
        /// dialog is null, has no handle yet, or is disposed.
        /// </summary>
        private static void UpdateProgressDialog(ProgressDialog progressDlg, string message, int percentComplete)
        {
            if (progressDlg != null && progressDlg.IsHandleCreated && !progressDlg.IsDisposed)
            {
                progressDlg.Invoke(new MethodInvoker(() =>
                {
                    if (percentComplete >= 0)
                    {
                        progressDlg.PercentComplete = (uint)percentComplete;
                    }
                    progressDlg.Message = message;
                    progressDlg.Refresh();
                }));
            }
        }

        /// <summary>
        /// Closes the dialog on its UI thread and sets the result there, under the same handle and
        /// disposal checks as UpdateProgressDialog.
        /// </summary>
        private static void CloseProgressDialog(ProgressDialog progressDlg, DialogResult closeResult)
        {
            if (progressDlg != null && progressDlg.IsHandleCreated && !progressDlg.IsDisposed)
            {
                progressDlg.Invoke(new MethodInvoker(() =>
                {
                    progressDlg.Close();
                    progressDlg.DialogResult = closeResult;
                }));
            }
        }

        /// <summary>
        /// Shows the form for a new set. On OK it records the set's rows under its name in
        /// keyRef.NewKeySets and appends the newly created keys to both CustomerKeys and
        /// NewCustomerKeys. It returns the set name, or null when the dialog is cancelled or
        /// NewKeySets already holds that name.
        /// </summary>
        public static string CreateNewKeySet(string encoderName, EncoderKeyReference keyRef, string keySetType, bool groupKeysMode, bool allowKeySetTypeChange)
        {
            using (KeySetForm dialog = new KeySetForm(new EncoderInfo(encoderName), keyRef.CustomerKeys, keyRef.KeySetItems))
            {
                // The type must be set before the grouping. The type change handler switches
                // grouping off, so setting the type afterwards would undo groupKeysMode.
                dialog.KeySetTypeName = keySetType;
                dialog.GroupMode = groupKeysMode;
                dialog.AllowKeySetTypeChange = allowKeySetTypeChange;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // A name already pending in NewKeySets is dropped without a message, and its
                    // created keys are not recorded either.
                    if (!keyRef.NewKeySets.ContainsKey(dialog.KeySetName))
                    {
                        keyRef.NewKeySets.Add(dialog.KeySetName, dialog.KeyGridItems);
                        foreach (Key key in dialog.NewCustomKeys)
                        {
                            keyRef.CustomerKeys.Add(key);
                            keyRef.NewCustomerKeys.Add(key);
                        }
                        return dialog.KeySetName;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A taken name is checked before an empty one; either check keeps the dialog open with an
        /// error box.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (_keySetNames.Contains(txtKeySetName.Text))
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resources.KeysetProvideUniqueName,
                                Resources.KeysetDuplicateName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrEmpty(txtKeySetName.Text))
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(Resources.KeysetProvideName,
                                Resources.KeysetInvalidName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Switching type starts a fresh set of defaults. Grouping is turned off first, which
        /// itself rebuilds the grid through ddlKeyGrouping_SelectedIndexChanged. _keySet is then
        /// cleared so the following rebuild uses the new type's slot table and standard keys rather
        /// than earlier choices.
        /// </summary>
        private void ddlKeySetType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (GroupMode)
            {
                ddlKeyGrouping.SelectedIndex = 0;
            }
            _keySet = null;
            BindGrid();
            // The name is overwritten with a default built from the type, as Resources.Custom, the
            // type name and Resources.KeySet joined by spaces. Any name typed before the type
            // change is lost.
            KeySetName = string.Concat(Resources.Custom, " ", ddlKeySetType.SelectedItem, " ", Resources.KeySet);

            // Grouping is switched back on whenever the new defaults allow it.
            if (CurrentKeysAreGroupable())
            {
                GroupMode = true;
            }
        }

        /// <summary>
        /// The shared dropdown editor must be refilled for each newly focused row.
        /// </summary>
        private void manageKeysGridView_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            UpdateFocusedCustomKeyComboboxList();
        }

        /// <summary>
        /// Handles a pick in a row's key dropdown. The create entry opens KeyCreateForm and, on OK,
        /// assigns the new key to the row, and to its whole group in group mode. Any other key is
        /// checked against the slot's minimum OID length and assigned; in group mode the choice is
        /// copied to the other slots of the group.
        /// </summary>
        private void customKeySelectComboBox_EditValueChanging(object sender, ChangingEventArgs e)
        {
            if (e.NewValue == CREATE_NEW_KEY)
            {

                object selectedObj = manageKeysGridView.GetRow(manageKeysGridView.FocusedRowHandle);
                string selectedKeySetType = ddlKeySetType.SelectedItem.ToString();
                int[] selectedKeyTypeLengths = KeySet.KeySetTypeLengthTable[selectedKeySetType];
                // The minimum OID length and the allowed lengths are passed to KeyCreateForm. The
                // first allowed length is offered as the default, or null when the type lists
                // none.
                int minimumKeyOidLength = (selectedObj as KeyGridItem).MinimumOidLength;
                EncoderInfo encoder = new EncoderInfo(_encoderName);
                var keyCreateForm = new KeyCreateForm(encoder, _customKeys, selectedKeyTypeLengths.Length == 0 ? null : (int?)selectedKeyTypeLengths[0], minimumKeyOidLength);
                try
                {
                    // The key length is locked only when the type allows exactly one length.
                    keyCreateForm.RestrictKeyLength = (selectedKeyTypeLengths.Length == 1);
                    keyCreateForm.ShowSeosADFOidCheckBox = selectedKeySetType.ToUpper() == "SEOS";
                    keyCreateForm.CheckSeosADFOidCheckBox = (selectedObj as KeyGridItem).KeyTypeValue == KeyIdentifier.SeosSoAdfOid.ToString();

                    if (keyCreateForm.ShowDialog(this) == DialogResult.OK)
                    {
                        Key key = keyCreateForm.Key;
                        // The new key's OID is a fixed hex prefix followed by 14 random bytes in
                        // hex, so it is 8 + 28 = 36 characters long.
                        key.OID = "03010709" + Helper.ByteArrayToHexString(Helper.GenerateRandomBytes(14));
                        customKeySelectComboBox.Items.Add(key);
                        NewCustomKeys.Add(key);
                        _customKeys.Add(key);
                        // The focused row's item, and in group mode every row of its group, gets
                        // the new key, as a custom choice does below.
                        foreach (KeyGridItem keyGridItem in _keyGridItems)
                        {
                            if (keyGridItem == selectedObj || (GroupMode && keyGridItem.GroupName == (selectedObj as KeyGridItem).GroupName))
                            {
                                keyGridItem.CustomKey = key;
                            }
                        }
                        // The row objects were changed directly, so the editor and the grid data
                        // are refreshed to show the new key.
                        manageKeysGridView.RefreshEditor(true);
                        manageKeysGridView.RefreshData();
                    }
                }
                finally
                {
                    if (keyCreateForm != null)
                        keyCreateForm.Dispose();
                }
            }
            else
            {
                object selectedObj = manageKeysGridView.GetRow(manageKeysGridView.FocusedRowHandle);
                KeyGridItem selectedKeyGridItem = selectedObj as KeyGridItem;
                // A key whose OID string is shorter than the slot's minimum is refused, unless it
                // is that slot's own standard key. For example, with a minimum of 36, a
                // 34-character custom OID is cancelled with a warning, while the standard key
                // passes at any length.
                if (selectedKeyGridItem.MinimumOidLength > 0 && e.NewValue is Key && (e.NewValue as Key).OID.Length < selectedKeyGridItem.MinimumOidLength)
                {
                    if (!StandardElbetoKeyDescriptionLookupTable.ContainsKey(selectedKeyGridItem.KeyTypeValue) || StandardElbetoKeyDescriptionLookupTable[selectedKeyGridItem.KeyTypeValue].OID != (e.NewValue as Key).OID)
                    {
                        XtraMessageBox.Show(Resources.CustomGDFLength18ByteMin, Resources.Warning);
                        e.Cancel = true;
                        return;
                    }
                }

                // In group mode only the focused row is visible, so the other rows of its group
                // are updated here.
                selectedKeyGridItem.CustomKey = e.NewValue as Key;
                if (GroupMode)
                {
                    foreach (KeyGridItem keyGridItem in _keyGridItems)
                    {
                        if (keyGridItem.GroupName == selectedKeyGridItem.GroupName && keyGridItem.KeyTypeValue != selectedKeyGridItem.KeyTypeValue)
                        {
                            // When the standard key is chosen, each other slot in the group gets
                            // its own standard key rather than this slot's. That keeps the group's
                            // choice uniform as CurrentKeysAreGroupable measures it.
                            if ((e.NewValue as Key).OID == StandardElbetoKeyDescriptionLookupTable[selectedKeyGridItem.KeyTypeValue].OID)
                            {
                                keyGridItem.CustomKey = StandardElbetoKeyDescriptionLookupTable[keyGridItem.KeyTypeValue];
                            }
                            else
                            {
                                keyGridItem.CustomKey = e.NewValue as Key;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Text is colored when it matches a taken name, warning of the rejection that btnOk_Click
        /// will give.
        /// </summary>
        private void txtKeySetName_TextChanged(object sender, EventArgs e)
        {
            if (_keySetNames.Contains(txtKeySetName.Text))
            {
                txtKeySetName.ForeColor = Color.RoyalBlue;
            }
            else
            {
                txtKeySetName.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Sets the text of the key type cell and the colors of the key type and group cells. A
        /// highlighted slot still on its standard key is drawn in royal blue, as is, in group mode,
        /// a row on its standard key whose group contains any highlighted slot. Every other such
        /// cell is drawn in silver.
        /// </summary>
        private void manageKeysGridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column == keyTypeGridColumn)
            {
                // Names found in Key.KeyNameOverrideTable take their override text; other names
                // show with underscores as spaces, so "Key_Type_A" reads as "Key Type A".
                e.DisplayText = Key.KeyNameOverrideTable.ContainsKey(e.CellValue as string) ? Key.KeyNameOverrideTable[e.CellValue as string] : e.DisplayText.Replace("_", " ");
            }

            if (e.Column == keyTypeGridColumn || e.Column == groupNameGridColumn)
            {
                KeyGridItem currentItemSelected = (KeyGridItem)manageKeysGridView.GetRow(e.RowHandle);

                if (currentItemSelected.HighlightKey && currentItemSelected.CustomKey.OID == StandardElbetoKeyDescriptionLookupTable[currentItemSelected.KeyTypeValue].OID)
                {
                    e.Appearance.ForeColor = Color.RoyalBlue;
                }
                else
                {
                    // In group mode only one row per group is visible, so the highlight of any
                    // slot in the group has to show on that row.
                    if (GroupMode)
                    {
                        foreach (KeyGridItem keyGridItem in _keyGridItems)
                        {
                            if (currentItemSelected.GroupName == keyGridItem.GroupName && keyGridItem.HighlightKey && currentItemSelected.CustomKey.OID == StandardElbetoKeyDescriptionLookupTable[currentItemSelected.KeyTypeValue].OID)
                            {
                                e.Appearance.ForeColor = Color.RoyalBlue;
                                return;
                            }
                        }
                    }
                    e.Appearance.ForeColor = Color.Silver;
                }
            }
        }

        /// <summary>
        /// Shows the group column instead of the key type column when grouping is on, and the
        /// reverse when it is off. Before rebuilding, the current choices are snapshotted into a
        /// new KeySet, so BindGrid keeps them and relabels the standard keys for the new mode.
        /// </summary>
        private void ddlKeyGrouping_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (GroupMode)
            {
                keyTypeGridColumn.VisibleIndex = -1;
                groupNameGridColumn.VisibleIndex = 0;
            }
            else
            {
                keyTypeGridColumn.VisibleIndex = 0;
                groupNameGridColumn.VisibleIndex = -1;
            }
            // Turning grouping on with unequal keys inside a group would leave a visible row that
            // misstates the rest of its group. In that case _keySet is cleared instead, and the
            // rows fall back to the type's defaults.
            if (!GroupMode || CurrentKeysAreGroupable())
            {
                _keySet = new KeySet(this.KeySetName, this._engineID, new List<IKeySetItem>());
                foreach (KeyGridItem item in _keyGridItems)
                {
                    _keySet.KeySetItems.Add(new KeySetItem() { KeyOID = item.CustomKey.OID, KeySetName = _keySet.KeySetName, KeySetTypeName = item.KeySetTypeName, KeyTypeValue = item.KeyTypeValue });
                }
            }
            else
            {
                _keySet = null;
            }
            BindGrid();
        }

        /// <summary>
        /// In group mode a row is shown only when its group name differs from the row above, and
        /// row 0 is always shown. Groups A, A, B, B leave rows 0 and 2 visible. Setting Handled
        /// makes the grid use this result in place of its own filtering.
        /// </summary>
        private void manageKeysGridView_CustomRowFilter(object sender, DevExpress.XtraGrid.Views.Base.RowFilterEventArgs e)
        {
            if (!GroupMode)
            {
                e.Visible = true;
            }
            else
            {
                if (e.ListSourceRow == 0)
                {
                    e.Visible = true;
                }
                else
                {
                    e.Visible = _keyGridItems[e.ListSourceRow].GroupName != _keyGridItems[e.ListSourceRow - 1].GroupName;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Redraws the data and the focused row after a pick, so rows changed by group propagation
        /// show their new keys.
        /// </summary>
        private void customKeySelectComboBox_EditValueChanged(object sender, EventArgs e)
        {
            manageKeysGridView.RefreshData();
            manageKeysGridView.RefreshRow(manageKeysGridView.FocusedRowHandle);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies their text and layout from the form's resources, and wires
        /// the event handlers that drive the form. Rows cannot be added or deleted in the grid, so
        /// the rows are only those that BindGrid supplies. The key type and group columns are
        /// read-only, and only the key column is edited, through customKeySelectComboBox with
        /// typing disabled. The BeginInit and EndInit pairs batch the property changes on the
        /// DevExpress controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KeySetForm));
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.gridKeySet = new DevExpress.XtraGrid.GridControl();
            this.manageKeysGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.keyTypeGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.groupNameGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.customKeyGridColumn = new DevExpress.XtraGrid.Columns.GridColumn();
            this.customKeySelectComboBox = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.ddlKeySetType = new DevExpress.XtraEditors.ComboBoxEdit();
            this.txtKeySetName = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.securityWarningLabel = new DevExpress.XtraEditors.LabelControl();
            this.keyDetailLabel = new DevExpress.XtraEditors.LabelControl();
            this.lblKeyGrouping = new DevExpress.XtraEditors.LabelControl();
            this.ddlKeyGrouping = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.gridKeySet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.manageKeysGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.customKeySelectComboBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlKeySetType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtKeySetName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlKeyGrouping.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // gridKeySet
            // 
            resources.ApplyResources(this.gridKeySet, "gridKeySet");
            this.gridKeySet.EmbeddedNavigator.Buttons.CancelEdit.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.Edit.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.EndEdit.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.First.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.Last.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.Next.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.NextPage.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.Prev.Visible = false;
            this.gridKeySet.EmbeddedNavigator.Buttons.PrevPage.Visible = false;
            this.gridKeySet.EmbeddedNavigator.TextLocation = ((DevExpress.XtraEditors.NavigatorButtonsTextLocation)(resources.GetObject("gridKeySet.EmbeddedNavigator.TextLocation")));
            this.gridKeySet.MainView = this.manageKeysGridView;
            this.gridKeySet.Name = "gridKeySet";
            this.gridKeySet.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.customKeySelectComboBox});
            this.gridKeySet.UseEmbeddedNavigator = true;
            this.gridKeySet.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.manageKeysGridView});
            // 
            // manageKeysGridView
            // 
            this.manageKeysGridView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.keyTypeGridColumn,
            this.groupNameGridColumn,
            this.customKeyGridColumn});
            this.manageKeysGridView.GridControl = this.gridKeySet;
            this.manageKeysGridView.Name = "manageKeysGridView";
            this.manageKeysGridView.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            this.manageKeysGridView.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
            this.manageKeysGridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.manageKeysGridView.OptionsSelection.EnableAppearanceFocusedRow = false;
            this.manageKeysGridView.OptionsView.ShowGroupPanel = false;
            this.manageKeysGridView.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.manageKeysGridView_CustomDrawCell);
            this.manageKeysGridView.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.manageKeysGridView_FocusedRowChanged);
            this.manageKeysGridView.CustomRowFilter += new DevExpress.XtraGrid.Views.Base.RowFilterEventHandler(this.manageKeysGridView_CustomRowFilter);
            // 
            // keyTypeGridColumn
            // 
            this.keyTypeGridColumn.AppearanceCell.ForeColor = ((System.Drawing.Color)(resources.GetObject("keyTypeGridColumn.AppearanceCell.ForeColor")));
            this.keyTypeGridColumn.AppearanceCell.Options.UseForeColor = true;
            resources.ApplyResources(this.keyTypeGridColumn, "keyTypeGridColumn");
            this.keyTypeGridColumn.FieldName = "KeyTypeValue";
            this.keyTypeGridColumn.Name = "keyTypeGridColumn";
            this.keyTypeGridColumn.OptionsColumn.AllowEdit = false;
            this.keyTypeGridColumn.OptionsColumn.ReadOnly = true;
            // 
            // groupNameGridColumn
            // 
            resources.ApplyResources(this.groupNameGridColumn, "groupNameGridColumn");
            this.groupNameGridColumn.FieldName = "GroupName";
            this.groupNameGridColumn.Name = "groupNameGridColumn";
            this.groupNameGridColumn.OptionsColumn.AllowEdit = false;
            this.groupNameGridColumn.OptionsColumn.ReadOnly = true;
            // 
            // customKeyGridColumn
            // 
            resources.ApplyResources(this.customKeyGridColumn, "customKeyGridColumn");
            this.customKeyGridColumn.ColumnEdit = this.customKeySelectComboBox;
            this.customKeyGridColumn.FieldName = "CustomKey";
            this.customKeyGridColumn.Name = "customKeyGridColumn";
            this.customKeyGridColumn.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
            // 
            // customKeySelectComboBox
            // 
            resources.ApplyResources(this.customKeySelectComboBox, "customKeySelectComboBox");
            this.customKeySelectComboBox.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("customKeySelectComboBox.Buttons"))))});
            this.customKeySelectComboBox.Name = "customKeySelectComboBox";
            this.customKeySelectComboBox.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.customKeySelectComboBox.EditValueChanged += new System.EventHandler(this.customKeySelectComboBox_EditValueChanged);
            this.customKeySelectComboBox.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this.customKeySelectComboBox_EditValueChanging);
            // 
            // labelControl2
            // 
            resources.ApplyResources(this.labelControl2, "labelControl2");
            this.labelControl2.Name = "labelControl2";
            // 
            // ddlKeySetType
            // 
            resources.ApplyResources(this.ddlKeySetType, "ddlKeySetType");
            this.ddlKeySetType.Name = "ddlKeySetType";
            this.ddlKeySetType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("ddlKeySetType.Properties.Buttons"))))});
            this.ddlKeySetType.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ddlKeySetType.SelectedIndexChanged += new System.EventHandler(this.ddlKeySetType_SelectedIndexChanged);
            // 
            // txtKeySetName
            // 
            resources.ApplyResources(this.txtKeySetName, "txtKeySetName");
            this.txtKeySetName.Name = "txtKeySetName";
            this.txtKeySetName.TextChanged += new System.EventHandler(this.txtKeySetName_TextChanged);
            // 
            // labelControl1
            // 
            resources.ApplyResources(this.labelControl1, "labelControl1");
            this.labelControl1.Name = "labelControl1";
            // 
            // securityWarningLabel
            // 
            this.securityWarningLabel.Appearance.ForeColor = ((System.Drawing.Color)(resources.GetObject("securityWarningLabel.Appearance.ForeColor")));
            this.securityWarningLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            resources.ApplyResources(this.securityWarningLabel, "securityWarningLabel");
            this.securityWarningLabel.Name = "securityWarningLabel";
            // 
            // keyDetailLabel
            // 
            resources.ApplyResources(this.keyDetailLabel, "keyDetailLabel");
            this.keyDetailLabel.Name = "keyDetailLabel";
            // 
            // lblKeyGrouping
            // 
            resources.ApplyResources(this.lblKeyGrouping, "lblKeyGrouping");
            this.lblKeyGrouping.Name = "lblKeyGrouping";
            // 
            // ddlKeyGrouping
            // 
            resources.ApplyResources(this.ddlKeyGrouping, "ddlKeyGrouping");
            this.ddlKeyGrouping.Name = "ddlKeyGrouping";
            this.ddlKeyGrouping.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("ddlKeyGrouping.Properties.Buttons"))))});
            this.ddlKeyGrouping.Properties.Items.AddRange(new object[] {
            resources.GetString("ddlKeyGrouping.Properties.Items"),
            resources.GetString("ddlKeyGrouping.Properties.Items1")});
            this.ddlKeyGrouping.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.ddlKeyGrouping.SelectedIndexChanged += new System.EventHandler(this.ddlKeyGrouping_SelectedIndexChanged);
            // 
            // KeySetForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblKeyGrouping);
            this.Controls.Add(this.ddlKeyGrouping);
            this.Controls.Add(this.keyDetailLabel);
            this.Controls.Add(this.securityWarningLabel);
            this.Controls.Add(this.txtKeySetName);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.ddlKeySetType);
            this.Controls.Add(this.gridKeySet);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "KeySetForm";
            ((System.ComponentModel.ISupportInitialize)(this.gridKeySet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.manageKeysGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.customKeySelectComboBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlKeySetType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtKeySetName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ddlKeyGrouping.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
