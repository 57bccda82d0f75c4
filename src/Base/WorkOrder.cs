using System.Collections.Generic;
using ELBETO.PACSFormat;

namespace ELBETO.UniversalProgrammer.Base
{
    public enum WorkInstructionType
    {
        Encode,
        VerifyRead
    }

    public enum DataType
    {
        Card
    }

    /// <summary>
    /// One step of a work order: what it does to which kind of data, in which format.
    /// </summary>
    public interface IWorkOrderInstruction
    {
        DataType DataType { get; }
        WorkInstructionType InstructionType { get; }
        Format FormatInfo { get; }
    }

    public class WorkOrderInstruction : IWorkOrderInstruction
    {
        public DataType DataType { get; set; }
        public WorkInstructionType InstructionType { get; set; }
        public Format FormatInfo { get; set; }
    }

    /// <summary>
    /// Where the card formats and their parameters are kept.
    /// </summary>
    public interface IFormatStore
    {
        /// <summary>
        /// The parameters of the named format; null with a message when it cannot be read.
        /// </summary>
        List<FormatParameter> GetFormatFieldInfo(string formatName, out string message);
    }
}
