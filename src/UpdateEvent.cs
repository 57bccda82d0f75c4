using System;

namespace ELBETO.UniversalProgrammer.Core
{
    /// <summary>
    /// Event data of IUniversalEncoderControl.StatusUpdate and TitleBarUpdate: the text to show.
    /// </summary>
    public class UpdateEvent : EventArgs
    {
        public UpdateEvent(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
