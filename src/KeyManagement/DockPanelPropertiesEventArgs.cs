using System;
using System.Drawing;

namespace ELBETO.UniversalProgrammer.Core.KeyManagement
{
    /// <summary>
    /// Arguments for events carrying docking panel properties.
    /// </summary>
    public class DockPanelPropertiesEventArgs : EventArgs
    {
        /// <summary>
        /// The current docking panel visibility.
        /// </summary>
        public string Visibility { get; set; }
        /// <summary>
        /// The current size of the main form.
        /// </summary>
        public Size Size { get; set; }

        /// <summary>
        /// Create an event parameter instance with a size and a visibility.
        /// </summary>
        /// <param name="size">The size of the main form.</param>
        /// <param name="visibility">The visibility of the docking panel.</param>
        public DockPanelPropertiesEventArgs(Size size, string visibility)
        {
            // The visibility text is stored without any check, so null or any string reaches
            // handlers unchanged.
            Visibility = visibility;
            // Size is a struct, so this keeps a copy, and later changes to the caller's value do
            // not show here.
            Size = size;
        }
    }
}
