/*
 * User-interface tests for FormatGridControl. Each test hosts the control in a shown Form, edits
 * cells through the private GridView named formatParamsGridView, and reads the result back from
 * SelectedFormat. Grid always supplies an earlier Encode instruction whose format has a "Site
 * code" parameter, so a new parameter with that name counts as a duplicate. Dialogs that open
 * during an edit are answered by handlers registered with WhenShown before the edit starts,
 * because they run modally inside the edit call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using ELBETO.PACSFormat;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core;
using Xunit;

namespace ELBETO.UniversalProgrammer.Tests
{
    public class FormatTests : Fixture
    {
        /// <summary>
        /// Column captions, used as keys into view.Columns.
        /// </summary>
        private const string TYPE = "Type:", DEFAULT = "Default value:", RANGES = "If this parameter will be automatically incremented, the data ranges that the operator can choose from when auto-incrementing.";

        /// <summary>
        /// Both name arguments get the same name. The sequence list holds the one range parsed from
        /// ranges, or is empty when ranges is null. The ninth argument is true only for "Card
        /// number".
        /// </summary>
        private static FormatParameter Param(string name, FormatParamType type, ulong defaultValue, string ranges, bool unique)
        {
            List<AutoNumberSequence> sequences = ranges == null ? new List<AutoNumberSequence>() : new List<AutoNumberSequence> { AutoNumberSequence.Parse(ranges) };
            return new FormatParameter(name, name, type, defaultValue, 0, 65535, 1, sequences, name == "Card number", unique);
        }

        /// <summary>
        /// PreviousWorkInstructions and InstructionType are set before SetSelectedFormat because
        /// the VerifyRead test expects the selected format to be rewritten according to them. The
        /// host is shown so that the grid gets a window for editors and dialogs.
        /// </summary>
        private static FormatGridControl Grid(Form host, WorkInstructionType instructionType, params FormatParameter[] parameters)
        {
            Format earlier = new Format("H10301", new List<FormatParameter> { Param("Site code", FormatParamType.Static, 7, null, false) });
            FormatGridControl grid = new FormatGridControl { Dock = DockStyle.Fill };
            grid.PreviousWorkInstructions = new List<IWorkOrderInstruction>
            {
                new WorkOrderInstruction { DataType = DataType.Card, InstructionType = WorkInstructionType.Encode, FormatInfo = earlier }
            };
            grid.InstructionType = instructionType;
            grid.SetSelectedFormat(new Format("H10301", parameters.ToList()));
            host.Controls.Add(grid);
            host.Show();
            return grid;
        }

        /// <summary>
        /// Focuses one cell, opens its editor, sets the value and closes the editor to commit it.
        /// </summary>
        private static void Edit(GridView view, int row, string column, object value)
        {
            view.FocusedRowHandle = row;
            view.FocusedColumn = view.Columns[column];
            view.ShowEditor();
            view.EditingValue = value;
            view.CloseEditor();
        }

        [Fact]
        public void FormatParametersAreEditedInPlaceAndReadBack()
        {
            using (Form host = new Form())
            {
                FormatGridControl grid = Grid(host, WorkInstructionType.Encode,
                    Param("Facility code", FormatParamType.ManualUserEntry, 12, null, true), Param("Card number", FormatParamType.AutoIncrement, 1, "1-1000", true));
                GridView view = Field<GridView>(grid, "formatParamsGridView");

                // 70000 is expected to be refused: the editor is still active after closing, and
                // 100 is then committed in its place.
                Edit(view, 1, DEFAULT, 70000m);
                Assert.NotNull(view.ActiveEditor);
                view.EditingValue = 100m;
                view.CloseEditor();
                bool uniqueDropped = false;
                // The predicate skips the host, so any other visible form (the message box) is
                // recorded and closed.
                WhenShown<Form>(box => { uniqueDropped = true; box.Close(); }, box => box != host);
                // Making the unique Facility code Static raises the message box, and the parameter
                // loses uniqueness, as the assertions on row 0 check.
                Edit(view, 0, TYPE, "Static");
                // Registered before the ranges button is clicked, because that click opens
                // AutoNumberSequenceForm modally; the handler replaces the ranges with two and
                // presses OK.
                WhenShown<AutoNumberSequenceForm>(dialog =>
                {
                    dialog.AutoNumberSequences = new List<AutoNumberSequence> { AutoNumberSequence.Parse("100-500"), AutoNumberSequence.Parse("900-950") };
                    Field<SimpleButton>(dialog, "btnOk").PerformClick();
                });
                view.FocusedRowHandle = 1;
                view.FocusedColumn = view.Columns[RANGES];
                view.ShowEditor();
                ButtonEdit ranges = (ButtonEdit)view.ActiveEditor;
                ranges.PerformClick(ranges.Properties.Buttons[0]);
                view.CloseEditor();

                List<FormatParameter> read = grid.SelectedFormat.FormatParams;
                Assert.True(uniqueDropped);
                Assert.Equal(FormatParamType.Static, read[0].ParamType);
                Assert.False(read[0].EnforceUniqueness);
                Assert.Equal(100UL, read[1].DefaultValue);
                // The two ranges come back in the order set, each in the same text form it was
                // parsed from.
                Assert.Equal("100-500 900-950", string.Join(" ", read[1].NumberSequenceRanges));
                string message;
                Assert.True(grid.ValidateSelectedFormatParameters(out message));
            }
        }

        [Fact]
        public void ValidationRefusesUniqueStaticParametersAndNamesOfEarlierInstructions()
        {
            using (Form host = new Form())
            {
                string message;
                // A unique Static parameter fails validation with a message about the available
                // custom bits.
                Assert.False(Grid(host, WorkInstructionType.Encode, Param("Facility code", FormatParamType.Static, 12, null, true)).ValidateSelectedFormatParameters(out message));
                Assert.StartsWith("The available custom bits", message);

                // "Site code" repeats the name used by the earlier Encode instruction.
                Assert.False(Grid(host, WorkInstructionType.Encode, Param("Site code", FormatParamType.ManualUserEntry, 1, null, false)).ValidateSelectedFormatParameters(out message));
                Assert.StartsWith("Duplicate parameter name \"Site code\"", message);
            }
        }

        /// <summary>
        /// A store that returns one auto-incremented parameter named after the requested format,
        /// with no message.
        /// </summary>
        private class FormatStore : IFormatStore
        {
            public List<FormatParameter> GetFormatFieldInfo(string formatName, out string message)
            {
                message = null;
                return new List<FormatParameter> { Param(formatName + " card number", FormatParamType.AutoIncrement, 1, "1-9", true) };
            }
        }

        [Fact]
        public void WithNoFormatGivenTheNamedFormatIsLoadedFromTheStore()
        {
            using (Form host = new Form())
            {
                FormatGridControl grid = Grid(host, WorkInstructionType.Encode, Param("Facility code", FormatParamType.Static, 12, null, false));
                grid.FormatStore = new FormatStore();
                // Passing null makes the grid fetch the parameters of the already selected
                // "H10301" from the store, giving "H10301 card number".
                grid.SetSelectedFormat(null);

                Assert.Equal("H10301 card number", grid.SelectedFormat.FormatParams.Single().ParamName);
            }
        }

        [Fact]
        public void VerifyReadAfterAnEncodeMakesEveryParameterAStaticReadParameter()
        {
            using (Form host = new Form())
            {
                FormatParameter cardNumber = Param("Card number", FormatParamType.AutoIncrement, 5, "1-9", true);
                FormatGridControl grid = Grid(host, WorkInstructionType.VerifyRead, cardNumber);
                grid.SetSelectedFormat(new Format("H10301", new List<FormatParameter> { cardNumber }));
                FormatParameter read = grid.SelectedFormat.FormatParams.Single();

                // After an Encode, VerifyRead is expected to turn the auto-incremented, unique
                // parameter into a Static one with the "_Read" suffix, default 0 and no
                // uniqueness.
                Assert.Equal("Card number_Read", read.ParamName);
                Assert.Equal(FormatParamType.Static, read.ParamType);
                Assert.Equal(0UL, read.DefaultValue);
                Assert.False(read.EnforceUniqueness);
            }
        }
    }
}
