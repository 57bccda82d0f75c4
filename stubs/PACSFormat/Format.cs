// Stand-in for the maker's ELBETO.PACSFormat library: a card format, its parameters and their auto-number ranges.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ELBETO.PACSFormat
{
    /// <summary>How a parameter gets its value. FormatGridControl unboxes an int as this type, so it stays int-based.</summary>
    public enum FormatParamType : int
    {
        AutoIncrement = 0,
        Static = 1,
        ManualUserEntry = 2,
        PreviousWorkInstruction = 3
    }

    /// <summary>An inclusive range of numbers, written "start-end" (no ',', so a list of ranges can be joined with commas).</summary>
    public class AutoNumberSequence
    {
        private ulong _startNumber;

        public AutoNumberSequence(ulong startNumber, ulong endNumber)
        {
            if (startNumber > endNumber)
                throw new ArgumentOutOfRangeException("startNumber", "The start of a range may not pass its end.");
            _startNumber = startNumber;
            EndNumber = endNumber;
        }

        public ulong StartNumber
        {
            get { return _startNumber; }
            set
            {
                if (value > EndNumber)
                    throw new ArgumentOutOfRangeException("value", "The start of a range may not pass its end.");
                _startNumber = value;
            }
        }

        public ulong EndNumber { get; private set; }

        /// <summary>Reads the text that ToString writes: two decimal numbers joined by '-', start first.</summary>
        public static AutoNumberSequence Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            string[] parts = text.Trim().Split('-');
            ulong start, end;
            if (parts.Length != 2
                || !ulong.TryParse(parts[0].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out start)
                || !ulong.TryParse(parts[1].Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out end))
                throw new FormatException("An auto-number range is written start-end, e.g. 100-200: \"" + text + "\".");
            if (start > end)
                throw new FormatException("The start of an auto-number range may not pass its end: \"" + text + "\".");
            return new AutoNumberSequence(start, end);
        }

        public override string ToString()
        {
            return StartNumber.ToString(CultureInfo.InvariantCulture) + "-" + EndNumber.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>One field of a card format.</summary>
    public class FormatParameter
    {
        public FormatParameter(string paramId, string paramName, FormatParamType paramType, ulong defaultValue, ulong minValue,
            ulong maxValue, uint incrementStep, List<AutoNumberSequence> numberSequenceRanges, bool isCardNumber, bool enforceUniqueness)
        {
            ParamID = paramId;
            ParamName = paramName;
            ParamType = paramType;
            DefaultValue = defaultValue;
            MinValue = minValue;
            MaxValue = maxValue;
            IncrementStep = incrementStep;
            NumberSequenceRanges = numberSequenceRanges ?? new List<AutoNumberSequence>();
            IsCardNumber = isCardNumber;
            EnforceUniqueness = enforceUniqueness;
        }

        public string ParamID { get; private set; }
        public string ParamName { get; set; }
        public FormatParamType ParamType { get; set; }
        public ulong DefaultValue { get; set; }
        public ulong MinValue { get; private set; }
        public ulong MaxValue { get; private set; }
        public uint IncrementStep { get; private set; }
        public List<AutoNumberSequence> NumberSequenceRanges { get; private set; }
        public bool IsCardNumber { get; private set; }
        public bool EnforceUniqueness { get; set; }
    }

    /// <summary>A named card format and its parameters.</summary>
    public class Format
    {
        public Format() : this(string.Empty, null)
        {
        }

        public Format(string formatName, List<FormatParameter> formatParams)
        {
            FormatName = formatName;
            FormatParams = formatParams ?? new List<FormatParameter>();
        }

        public string FormatName { get; set; }
        public List<FormatParameter> FormatParams { get; set; }
    }
}
