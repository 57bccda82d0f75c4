/*
 * Edits the parameters of one named card format in a grid, where each DataTable row mirrors one
 * FormatParameter. SetSelectedFormat, also reached through the SelectedFormatName setter, builds
 * the table and the column editors from the held Format or from the FormatStore, and changes the
 * parameters for a verify-read step. The SelectedFormat getter reads the rows back into a new
 * Format. The grid handlers keep edits consistent: they gray out and block cells that don't apply
 * to a parameter's type or to the instruction type, check default values against hidden min and
 * max columns, and keep a single number range's start equal to the default value.
 * PreviousWorkInstructions must be set before a format is loaded or validated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using ELBETO.PACSFormat;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Repository;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core.Properties;

namespace ELBETO.UniversalProgrammer.Core
{
    public partial class FormatGridControl : UserControl
    {
        /// <summary>
        /// Backing store for the grid, replaced on each load. Its columns are added in a fixed
        /// order that the object array in SetSelectedFormat's Rows.Add call must follow.
        /// </summary>
        private DataTable _dtFormatParams = new DataTable();
        /// <summary>
        /// The last format loaded or read back. Its parameter list supplies ParamIDs when
        /// SelectedFormat is read, and a load changes that list's parameter objects in place.
        /// </summary>
        private Format _selectedFormat = new Format();
        private string _selectedFormatName = string.Empty;
        /// <summary>
        /// Starts as Encode, so the type, default, step, range and uniqueness columns are editable
        /// until a VerifyRead type is set.
        /// </summary>
        private WorkInstructionType _instructionType = WorkInstructionType.Encode;

        public FormatGridControl()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Queried only when a load asks for a name other than the held format's name, so it must
        /// be set before such a load.
        /// </summary>
        public IFormatStore FormatStore { get; set; }

        /// <summary>
        /// The previous work instructions, used to offer the previous work instruction
        /// parameter type and to check that parameter names are unique
        /// </summary>
        public IList<IWorkOrderInstruction> PreviousWorkInstructions { get; set; }

        /// <summary>
        /// Gets or sets the program operation instruction type.
        /// This is required to determine which columns should readonly
        /// as only work orders of type encode can be altered
        /// </summary>
        public WorkInstructionType InstructionType 
        {
            get
            {
                return _instructionType;
            }
            set
            {
                _instructionType = value;
                // Takes effect at once only if a format is already bound; otherwise
                // SetSelectedFormat applies the same rules after binding.
                UpdateReadOnlyColumns();
            }
        }

        public Format SelectedFormat
        {
            get
            {
                // get the format parameter values from the grid control
                // and set them to the selected format
                var formatParams = new List<FormatParameter>();
                // Each row becomes one parameter, in row order, so row i pairs with the held
                // format's parameter i.
                for (int i = 0; i < _dtFormatParams.Rows.Count; ++i)
                {
                    DataRow row = _dtFormatParams.Rows[i];
                    // The ParamID comes from the held parameter at the same index, falling back to
                    // the row name for rows past its end. The type column holds enum values, so
                    // ToString gives the enum name that Enum.Parse reads back.
                    var param = new FormatParameter(
                        i < _selectedFormat.FormatParams.Count ? _selectedFormat.FormatParams[i].ParamID : row[Resources.FormatName].ToString(),
                        row[Resources.FormatName].ToString(),
                        (FormatParamType)(Enum.Parse(typeof(FormatParamType), row[Resources.FormatParamType].ToString())),
                        Convert.ToUInt64(row[Resources.FormatParamDefaultValue]),
                        Convert.ToUInt64(row[Resources.FormatParamMinValue]),
                        Convert.ToUInt64(row[Resources.FormatParamMaxValue]),
                        Convert.ToUInt32(row[Resources.FormatAutoIncrementStep]),
                        ParseAutoNumberSequencesFromDescription((string)row[Resources.FormatAutoNumberRanges]),
                        (bool)row[Resources.FormatParamIsCardNumber],
                        (bool)row[Resources.FormatEnfoceUnique]);

                    formatParams.Add(param);
                }

                // The result replaces the held format, so the next read matches ParamIDs against
                // this list; each read builds new objects.
                _selectedFormat = new Format(SelectedFormatName, formatParams);
                return _selectedFormat;
            }
        }

        public string SelectedFormatName
        {
            get
            {
                return _selectedFormatName;
            }
            set
            {
                _selectedFormatName = value;
                // A new name rebuilds the grid with a Format that has that name and the held
                // parameter list, or an empty one when none is held. Because the names then match,
                // SetSelectedFormat shows those parameters instead of querying the store.
                if (_selectedFormat == null || _selectedFormat.FormatName != _selectedFormatName)
                {
                    SetSelectedFormat(new Format(_selectedFormatName,
                        _selectedFormat != null ? _selectedFormat.FormatParams : new List<FormatParameter>(0)));
                }
            }
        }

        /// <summary>
        /// A non-null format's name replaces the stored name. A null format with no stored name, or
        /// a format with an empty name matching an empty stored name, does nothing. A non-null
        /// format whose FormatParams is null is stored but leaves the grid unchanged.
        /// </summary>
        public void SetSelectedFormat(Format format)
        {
            _selectedFormat = format;
            if (_selectedFormat != null && _selectedFormat.FormatName != _selectedFormatName)
            {
                _selectedFormatName = _selectedFormat.FormatName;
            }
            else if (string.IsNullOrEmpty(_selectedFormatName))
            {
                return; // we don't have enough information to set the format so just get out.
            }

            // With no format given, the parameters of the named format come from the store below.
            if (_selectedFormat == null || _selectedFormat.FormatParams != null)
            {
                // define the format params data source
                _dtFormatParams = new DataTable();
                // Cells of the type column hold FormatParamType values, which the draw and editor
                // handlers cast directly.
                _dtFormatParams.Columns.Add(Resources.FormatName, typeof(string));
                _dtFormatParams.Columns.Add(Resources.FormatParamType, typeof(FormatParamType));
                _dtFormatParams.Columns.Add(Resources.FormatEnfoceUnique, typeof(bool));
                _dtFormatParams.Columns.Add(Resources.FormatParamDefaultValue, typeof(ulong));
                // The step is stored as uint, the type of FormatParameter.IncrementStep.
                _dtFormatParams.Columns.Add(Resources.FormatAutoIncrementStep, typeof(uint));
                _dtFormatParams.Columns.Add(Resources.FormatAutoNumberRanges, typeof(string));
                _dtFormatParams.Columns.Add(Resources.FormatParamIsCardNumber, typeof(bool));
                // Max and min stay in the table though hidden, because validation, the spin limits
                // and the range dialog read them from the focused row.
                _dtFormatParams.Columns.Add(Resources.FormatParamMaxValue, typeof(ulong));
                _dtFormatParams.Columns.Add(Resources.FormatParamMinValue, typeof(ulong));

                // create the necessary repository item
                RepositoryItemTextEdit readonlyEditor = new RepositoryItemTextEdit();

                // The items are display strings. EditValueChanging turns the chosen text into an
                // enum value before it is stored, and CustomDisplayText turns the stored enum back
                // into text. DisableTextEditor limits input to the listed items.
                RepositoryItemComboBox paramTypeComboBoxEditor = new RepositoryItemComboBox();
                paramTypeComboBoxEditor.ShowDropDown = ShowDropDown.Single;
                paramTypeComboBoxEditor.TextEditStyle = TextEditStyles.DisableTextEditor;
                paramTypeComboBoxEditor.CustomDisplayText += paramTypeComboBoxEditor_CustomDisplayText;
                paramTypeComboBoxEditor.EditValueChanging += paramTypeComboBoxEditor_EditValueChanging;
                paramTypeComboBoxEditor.Items.Add(Resources.FormatParamTypeAutoIncrement);
                paramTypeComboBoxEditor.Items.Add(Resources.FormatParamTypeStatic);
                paramTypeComboBoxEditor.Items.Add(Resources.FormatParamTypeManualUserEntry);

                // Whole numbers only. The Enter handler decides for each row whether the default
                // can be changed.
                RepositoryItemSpinEdit paramDefaultValueSpinEdit = new RepositoryItemSpinEdit();
                paramDefaultValueSpinEdit.IsFloatValue = false;
                paramDefaultValueSpinEdit.Enter += paramDefaultValueSpinEdit_Enter;

                // The Enter handler sets the upper limit from the row's max value each time the
                // editor opens.
                RepositoryItemSpinEdit paramIncrementStepSpinEdit = new RepositoryItemSpinEdit();
                paramIncrementStepSpinEdit.IsFloatValue = false;
                paramIncrementStepSpinEdit.Enter += paramIncrementStepSpinEdit_Enter;

                // The text can't be typed, so ranges change only through the dialog behind the
                // ellipsis button, which writes the comma-joined text that SelectedFormat parses
                // back.
                RepositoryItemButtonEdit autoNumberRangeButtonEdit = new RepositoryItemButtonEdit();
                autoNumberRangeButtonEdit.Buttons[0].Kind = ButtonPredefines.Ellipsis;
                autoNumberRangeButtonEdit.ButtonClick += autoNumberRangeButtonEdit_ButtonClick;
                autoNumberRangeButtonEdit.ReadOnly = true;

                IWorkOrderInstruction previousEncodeWI = null;
                // PreviousWorkInstructions must not be null here, as foreach over null throws.
                // Only the first card instruction using the same format name counts, and finding
                // it adds the previous-instruction item to the type list.
                foreach (var wi in PreviousWorkInstructions)
                {
                    if (wi.DataType == DataType.Card && wi.FormatInfo.FormatName == SelectedFormatName)
                    {
                        previousEncodeWI = wi;
                        // allow the option if there is a previous write for reading
                        // the card in the start up so we can produce the smallest increment start number
                        paramTypeComboBoxEditor.Items.Add(Resources.FormatParamTypePreviousWorkInstruction);
                        break;
                    }
                }

                // set the selected item to the grid control
                List<FormatParameter> formatParameters = null;
                // The held parameters are reused when their format has the requested name; any
                // other name is loaded from the store.
                if (_selectedFormat != null && _selectedFormat.FormatName == SelectedFormatName)
                {
                    formatParameters = _selectedFormat.FormatParams;
                }
                else
                {
                    string message;
                    // The store's message is not used.
                    formatParameters = FormatStore.GetFormatFieldInfo(SelectedFormatName, out message);
                }

                foreach (var param in formatParameters)
                {
                    // For example, when an earlier encode step wrote a parameter named Facility, a
                    // verify-read step shows it as Facility_Read.
                    if (InstructionType == WorkInstructionType.VerifyRead && 
                        previousEncodeWI != null && 
                        previousEncodeWI.DataType == DataType.Card && 
                        previousEncodeWI.InstructionType == WorkInstructionType.Encode &&
                        !param.ParamName.EndsWith("_Read"))
                    {
                        // The suffix keeps the read step's names apart from the encode step's
                        // names, because ValidateSelectedFormatParameters rejects any name already
                        // used by an earlier instruction. A name that has it already, from an
                        // earlier load of the same parameters, keeps a single suffix.
                        param.ParamName = param.ParamName + "_Read";
                    }

                    // Every parameter of a verify-read step becomes static with default 0 and no
                    // uniqueness. The objects are changed in place, so the list held by the format
                    // or returned by the store carries these changes too.
                    if (InstructionType == WorkInstructionType.VerifyRead)
                    {
                        // make it into a static format parameter with default values
                        param.ParamType = FormatParamType.Static;
                        param.DefaultValue = 0;
                        param.EnforceUniqueness = false;
                    }
                }

                // The held format now owns the shown list, so the SelectedFormat getter lines up
                // ParamIDs with the rows.
                if (_selectedFormat == null)
                    _selectedFormat = new Format();
                _selectedFormat.FormatName = SelectedFormatName;
                _selectedFormat.FormatParams = formatParameters;

                foreach (FormatParameter param in formatParameters)
                {
                    _dtFormatParams.Rows.Add(new object[] { 
                    param.ParamName, 
                    param.ParamType, 
                    param.EnforceUniqueness, 
                    param.DefaultValue,
                    param.IncrementStep,
                    GenerateDescriptionFromAutoNumberSequences(param.NumberSequenceRanges),
                    param.IsCardNumber,
                    param.MaxValue,
                    param.MinValue});
                }

                // Binding creates one grid column per table column, named by its field name, which
                // the column lookups below need.
                this.formatParamsGridControl.DataSource = _dtFormatParams;

                this.formatParamsGridView.Columns[Resources.FormatName].ColumnEdit = readonlyEditor;
                this.formatParamsGridView.Columns[Resources.FormatParamType].ColumnEdit = paramTypeComboBoxEditor;
                this.formatParamsGridView.Columns[Resources.FormatParamDefaultValue].ColumnEdit = paramDefaultValueSpinEdit;
                this.formatParamsGridView.Columns[Resources.FormatAutoIncrementStep].ColumnEdit = paramIncrementStepSpinEdit;
                this.formatParamsGridView.Columns[Resources.FormatAutoNumberRanges].ColumnEdit = autoNumberRangeButtonEdit;
                // These three columns are hidden, but their values stay readable through the view.
                this.formatParamsGridView.Columns[Resources.FormatParamIsCardNumber].Visible = false;
                this.formatParamsGridView.Columns[Resources.FormatParamMaxValue].Visible = false;
                this.formatParamsGridView.Columns[Resources.FormatParamMinValue].Visible = false;

                // Runs after the editors are assigned, because it sets ReadOnly on the type and
                // default column editors.
                UpdateReadOnlyColumns();
            }
        }

        /// <summary>
        /// Applies the instruction type to the columns: in VerifyRead the type and default editors
        /// become read-only and the step, range and uniqueness columns are hidden; any other type
        /// reverses this.
        /// </summary>
        private void UpdateReadOnlyColumns()
        {
            // Columns exist only after a table is bound, so a call made before the first load
            // changes nothing.
            if (this.formatParamsGridView.Columns.Count > 0)
            {
                bool isReadOperPerformed = _instructionType == WorkInstructionType.VerifyRead;
                this.formatParamsGridView.Columns[Resources.FormatParamType].ColumnEdit.ReadOnly = isReadOperPerformed;
                this.formatParamsGridView.Columns[Resources.FormatParamDefaultValue].ColumnEdit.ReadOnly = isReadOperPerformed;
                this.formatParamsGridView.Columns[Resources.FormatAutoIncrementStep].Visible = !isReadOperPerformed;
                this.formatParamsGridView.Columns[Resources.FormatAutoNumberRanges].Visible = !isReadOperPerformed;
                this.formatParamsGridView.Columns[Resources.FormatEnfoceUnique].Visible = !isReadOperPerformed;
            }
        }

        /// <summary>
        /// Returns false with a message for the first row that breaks a rule, checking rows in
        /// order. Returns true with an empty message when every row passes or the table has no
        /// rows.
        /// </summary>
        public bool ValidateSelectedFormatParameters(out string errorMessage)
        {
            errorMessage = string.Empty;

            for (int i = 0; i < _dtFormatParams.Rows.Count; ++i)
            {
                DataRow row = _dtFormatParams.Rows[i];

                // enforce uniqueness is not supported for static parameters
                if ((bool)row[Resources.FormatEnfoceUnique])
                {
                    // The same rule that CellValueChanged enforces while editing and ShowingEditor
                    // enforces by blocking the checkbox for static rows.
                    if ((FormatParamType)(Enum.Parse(typeof(FormatParamType), row[Resources.FormatParamType].ToString())) == FormatParamType.Static)
                    {
                        errorMessage = Resources.EnforceUniqueNotSupportedErrorMessage;
                        return false;
                    }
                }

                // enforce unique name for parameter
                if ((FormatParamType)(Enum.Parse(typeof(FormatParamType), row[Resources.FormatParamType].ToString())) != FormatParamType.PreviousWorkInstruction)
                {
                    // Rows of the previous-instruction type may reuse a name; any other row must
                    // not match any parameter name of any earlier instruction. Each earlier
                    // instruction is cast to WorkOrderInstruction to read its parameters.
                    foreach (var wi in PreviousWorkInstructions)
                    {
                        WorkOrderInstruction previousEncodeWI = (WorkOrderInstruction)wi;
                        foreach (var param in previousEncodeWI.FormatInfo.FormatParams)
                        {
                            if (param.ParamName == row[Resources.FormatName] as string)
                            {
                                errorMessage = string.Format(Resources.UniqueParameterNameViolationText, row[Resources.FormatName]);
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Splits the grid's range text on commas and parses each piece with
        /// AutoNumberSequence.Parse. Null or empty text gives an empty list.
        /// </summary>
        private List<AutoNumberSequence> ParseAutoNumberSequencesFromDescription(string autoNumSequenceDescription)
        {
            var autoNumberSequences = new List<AutoNumberSequence>();
            if (!string.IsNullOrEmpty(autoNumSequenceDescription))
            {
                string[] sequences = autoNumSequenceDescription.Split(new char[] { ',' });
                foreach (string seq in sequences)
                {
                    autoNumberSequences.Add(AutoNumberSequence.Parse(seq));
                }
            }

            return autoNumberSequences;
        }

        /// <summary>
        /// Joins each sequence's string form with commas and no spaces; a null or empty list gives
        /// an empty string. SelectedFormat and the range handlers turn this text back into
        /// sequences with ParseAutoNumberSequencesFromDescription.
        /// </summary>
        private string GenerateDescriptionFromAutoNumberSequences(List<AutoNumberSequence> autoNumSequenceList)
        {
            StringBuilder seqDescription = new StringBuilder();
            if (autoNumSequenceList != null)
            {
                for (int i = 0; i < autoNumSequenceList.Count; ++i)
                {
                    if (i > 0) { seqDescription.Append(','); }
                    seqDescription.Append(autoNumSequenceList[i]);
                }
            }

            return seqDescription.ToString();
        }

        /// <summary>
        /// Works on the focused row only, so it relies on being called while the edited row has
        /// focus.
        /// </summary>
        private void UpdateAutoNumberRangeStartValue()
        {
            // if only one sequence exists then change the start value of that sequence to the same as the default value
            List<AutoNumberSequence> sequences =
                    ParseAutoNumberSequencesFromDescription(
                    (string)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatAutoNumberRanges));

            // With no ranges or with two or more, the range text is left as it is.
            if (sequences != null && sequences.Count == 1)
            {
                AutoNumberSequence sequence = sequences[0];
                var defaultValue = (ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamDefaultValue);
                var minValue = (ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMinValue);
                var maxValue = (ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMaxValue);

                // For example, min 0, max 1000 and one range from 1 to 500: a default of 200 makes
                // the range 200 to 500, while a default of 600 leaves it unchanged because 600 is
                // past the end.
                if (defaultValue >= minValue && defaultValue <= maxValue)
                {
                    // if default value does not exceed the end value
                    // then make start value equal to default value.
                    // But don't change end value
                    if (defaultValue <= sequence.EndNumber)
                    {
                        sequences[0].StartNumber = defaultValue;
                        this.formatParamsGridView.SetFocusedRowCellValue(Resources.FormatAutoNumberRanges,
                            GenerateDescriptionFromAutoNumberSequences(sequences));
                    }
                }
            }
        }

        #region Event Handlers for GridControl

        /// <summary>
        /// Grays cells whose value doesn't apply. This matches ShowingEditor for the step, range,
        /// default and uniqueness cells, and the read-only type editor set by UpdateReadOnlyColumns
        /// for verify-read.
        /// </summary>
        void formatParamsGridView_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            DataRow row = this.formatParamsGridView.GetDataRow(e.RowHandle);
            if (e.Column.FieldName == Resources.FormatAutoNumberRanges ||
                e.Column.FieldName == Resources.FormatAutoIncrementStep)
            {
                // Step and range apply only to auto-increment parameters; other types draw them in
                // gray.
                if ((FormatParamType)row[Resources.FormatParamType] == FormatParamType.AutoIncrement)
                {
                    e.Appearance.ForeColor = Color.Black;
                }
                else
                {
                    e.Appearance.ForeColor = Color.Gray;
                }
            }
            else if (e.Column.FieldName == Resources.FormatParamDefaultValue)
            {
                FormatParamType paramType = (FormatParamType)row[Resources.FormatParamType];
                // A default value is gray when it comes from an earlier instruction or when the
                // step only reads.
                if (paramType != FormatParamType.PreviousWorkInstruction && InstructionType != WorkInstructionType.VerifyRead)
                {
                    e.Appearance.ForeColor = Color.Black;
                }
                else
                {
                    e.Appearance.ForeColor = Color.Gray;
                }
            }
            else if (e.Column.FieldName == Resources.FormatParamType)
            {
                e.Appearance.ForeColor = InstructionType != WorkInstructionType.VerifyRead ? 
                    Color.Black : Color.Gray;
            }
            else if (e.Column.FieldName == Resources.FormatEnfoceUnique)
            {
                FormatParamType paramType = (FormatParamType)row[Resources.FormatParamType];
                // Uniqueness can't apply to static parameters, so their checkbox is gray.
                e.Appearance.ForeColor = paramType != FormatParamType.Static ? 
                    Color.Black : Color.Gray;
            }
        }

        /// <summary>
        /// Cancels opening an editor on cells that don't apply, using the focused row's parameter
        /// type and the instruction type.
        /// </summary>
        void formatParamsGridView_ShowingEditor(object sender, CancelEventArgs e)
        {
            if (this.formatParamsGridView.FocusedColumn.FieldName == Resources.FormatAutoNumberRanges ||
                this.formatParamsGridView.FocusedColumn.FieldName == Resources.FormatAutoIncrementStep)
            {
                var currParamType = this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamType);
                // Step and range can be edited only for auto-increment parameters, and never in a
                // verify-read step.
                if ((FormatParamType)currParamType != FormatParamType.AutoIncrement || 
                    InstructionType == WorkInstructionType.VerifyRead)
                {
                    e.Cancel = true;
                }
            }
            else if (this.formatParamsGridView.FocusedColumn.FieldName == Resources.FormatParamDefaultValue)
            {
                FormatParamType paramType = (FormatParamType)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamType);
                // Defaults taken from an earlier instruction, or any default in a verify-read
                // step, can't be edited.
                if (paramType == FormatParamType.PreviousWorkInstruction ||
                    InstructionType == WorkInstructionType.VerifyRead)
                {
                    e.Cancel = true;
                }
            }
            else if (this.formatParamsGridView.FocusedColumn.FieldName == Resources.FormatEnfoceUnique)
            {
                var currParamType = this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamType);
                // A static row's uniqueness flag stays locked, keeping the rule that
                // ValidateSelectedFormatParameters checks.
                if ((FormatParamType)currParamType == FormatParamType.Static)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Reacts after a cell value is stored: switching a row to static clears its uniqueness
        /// flag with a message, and a new default value moves a single number range's start.
        /// </summary>
        void formatParamsGridView_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == Resources.FormatParamType)
            {
                // reset static parameters to not enforce uniqueness
                FormatParamType valueParamType = (FormatParamType)this.formatParamsGridView.GetRowCellValue(e.RowHandle, Resources.FormatParamType);
                if (valueParamType == FormatParamType.Static)
                {
                    var currEnfoceUnique = this.formatParamsGridView.GetRowCellValue(e.RowHandle, Resources.FormatEnfoceUnique);
                    // The value is checked for bool before the cast, so a cell holding any other
                    // value is left alone.
                    if (currEnfoceUnique is bool)
                    {
                        if ((bool)currEnfoceUnique)
                        {
                            DevExpress.XtraEditors.XtraMessageBox.Show(Resources.EnforceUniqueNotSupportedErrorMessage);
                            this.formatParamsGridView.SetRowCellValue(e.RowHandle, Resources.FormatEnfoceUnique, false);    
                        }
                    }
                }
            }
            else if (e.Column.FieldName == Resources.FormatParamDefaultValue)
            {
                // if only one sequence exists then change the start value of that sequence to the same as the default value
                UpdateAutoNumberRangeStartValue();
            }
        }

        /// <summary>
        /// Rejects a default value outside the row's hidden min and max before it is stored.
        /// Converting each to decimal compares them in one type that holds any ulong exactly.
        /// </summary>
        void formatParamsGridView_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            if (this.formatParamsGridView.FocusedColumn.FieldName == Resources.FormatParamDefaultValue)
            {
                decimal minValue = Convert.ToDecimal((ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMinValue));
                decimal maxValue = Convert.ToDecimal((ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMaxValue));
                decimal value = Convert.ToDecimal(e.Value);
                // For example, with min 10 and max 99, entering 5 gives the below-minimum error
                // and 150 the above-maximum error; 10 and 99 are accepted.
                if (value < minValue)
                {
                    e.ErrorText = "Default value below minimum value defined in format.";
                    e.Valid = false;
                }
                else if (value > maxValue)
                {
                    e.ErrorText = "Default value above maximum value defined in format.";
                    e.Valid = false;
                }
            }
        }
        #endregion

        #region Event Handlers for CustomControls used in GridControl
        /// <summary>
        /// Shows the localized name for a stored enum value, or for an int value of the enum. A
        /// value matching none of the cases keeps its default text.
        /// </summary>
        void paramTypeComboBoxEditor_CustomDisplayText(object sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e)
        {
            if (e.Value is int || e.Value is FormatParamType)
            {
                FormatParamType paramType = (FormatParamType)e.Value;
                switch (paramType)
                {
                    case FormatParamType.AutoIncrement:
                        e.DisplayText = Resources.FormatParamTypeAutoIncrement;
                        break;
                    case FormatParamType.ManualUserEntry:
                        e.DisplayText = Resources.FormatParamTypeManualUserEntry;
                        break;
                    case FormatParamType.Static:
                        e.DisplayText = Resources.FormatParamTypeStatic;
                        break;
                    case FormatParamType.PreviousWorkInstruction:
                        e.DisplayText = Resources.FormatParamTypePreviousWorkInstruction;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs before the change is stored, so the cell receives an enum value and never the
        /// display text.
        /// </summary>
        void paramTypeComboBoxEditor_EditValueChanging(object sender, ChangingEventArgs e)
        {
            // convert the display text to the appropriate value before the change is made
            string editValue = e.NewValue as string ?? string.Empty;
            if (editValue == Resources.FormatParamTypeAutoIncrement)
            {
                e.NewValue = FormatParamType.AutoIncrement;
            }
            else if (editValue == Resources.FormatParamTypeStatic)
            {
                e.NewValue = FormatParamType.Static;
            }
            else if (editValue == Resources.FormatParamTypeManualUserEntry)
            {
                e.NewValue = FormatParamType.ManualUserEntry;
            }
            else
            {
                // Any other value, including a non-string one, is stored as the
                // previous-instruction type, the only list item left when it was added.
                e.NewValue = FormatParamType.PreviousWorkInstruction;
            }
        }

        /// <summary>
        /// The spin editor is shared by all rows, so its upper limit is reset from the focused
        /// row's max value each time it opens.
        /// </summary>
        void paramIncrementStepSpinEdit_Enter(object sender, EventArgs e)
        {
            // load the max value of the cell before editing the increment step
            if (sender is SpinEdit)
            {
                var maxValue = (ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMaxValue);
                ((SpinEdit)sender).Properties.MaxValue = maxValue;
            }
        }

        /// <summary>
        /// Locks the default when both min and max are 0, leaving 0 as the only allowed value; any
        /// other range unlocks the shared editor again.
        /// </summary>
        void paramDefaultValueSpinEdit_Enter(object sender, EventArgs e)
        {
            // if min and max value is zero then set it to ready only (don't allow users to update default value)
            if (sender is SpinEdit)
            {
                var minValue = (ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMinValue);
                var maxValue = (ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMaxValue);
                if (minValue == 0 && minValue == maxValue)
                {
                    ((SpinEdit)sender).Properties.ReadOnly = true;
                }
                else
                {
                    ((SpinEdit)sender).Properties.ReadOnly = false;
                }
            }
        }

        /// <summary>
        /// Opens the range dialog with the row's max value and its current ranges. On OK the ranges
        /// are written back as comma-joined text; on cancel the row is not changed.
        /// </summary>
        void autoNumberRangeButtonEdit_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            // get max and min values from the grid control so that we check if any of our sequence ranges are outside of the valid range
            using (AutoNumberSequenceForm seqFrm = new AutoNumberSequenceForm((ulong)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatParamMaxValue)))
            {
                seqFrm.AutoNumberSequences = ParseAutoNumberSequencesFromDescription(
                        (string)this.formatParamsGridView.GetFocusedRowCellValue(Resources.FormatAutoNumberRanges));
                if (seqFrm.ShowDialog(this.ParentForm) == System.Windows.Forms.DialogResult.OK)
                {
                    // set autoncumbersequences on formatparameter and gridview
                    this.formatParamsGridView.SetFocusedRowCellValue(Resources.FormatAutoNumberRanges,
                        GenerateDescriptionFromAutoNumberSequences(seqFrm.AutoNumberSequences));
                    // The default value follows the first range's start; with no ranges left, the
                    // default is kept.
                    if (seqFrm.AutoNumberSequences.Count > 0)
                    {
                        ulong startNumber = seqFrm.AutoNumberSequences[0].StartNumber;
                        this.formatParamsGridView.SetFocusedRowCellValue(Resources.FormatParamDefaultValue, startNumber);
                    }
                }
            }
        }

        #endregion
    }
}
