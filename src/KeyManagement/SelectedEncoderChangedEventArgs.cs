using System;

namespace ELBETO.UniversalProgrammer.Core.KeyManagement
{
    /// <summary>
    /// Arguments for events reporting a change of the selected encoder.
    /// </summary>
    public class SelectedEncoderChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The name of the selected encoder.
        /// </summary>
        public string SelectedEncoder { get; set; }
        /// <summary>
        /// Whether an encoder is attached.
        /// </summary>
        public bool EncoderAttached { get; set; }

        /// <summary>
        /// Creates a new instance, indicating that <paramref name="EncoderName"/> was either attached, or disconnected,
        /// depending on whether <paramref name="EncoderName"/> is <c>null</c> or not. If <paramref name="EncoderName"/>
        /// is <c>null</c>, then <see cref="EncoderAttached"/> will return <c>false</c>. Otherwise, it will be <c>true</c>.
        /// </summary>
        /// <param name="EncoderName">The name of the selected encoder.</param>
        public SelectedEncoderChangedEventArgs(string EncoderName)
        {
            // The name is stored as given, so null stays null for handlers to test.
            SelectedEncoder = EncoderName;
            // Only null means detached; an empty string still counts as attached. The flag is set
            // once here, so assigning SelectedEncoder later through its public setter leaves
            // EncoderAttached unchanged.
            EncoderAttached = EncoderName != null;
        }
    }
}
