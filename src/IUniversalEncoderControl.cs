/*
 * Contract for a technology-specific UI control: selection notifications, suspending SAM
 * connections with a callback once suspended, resuming them, shutdown, and status and title
 * events.
 */
using System;
using System.Windows.Forms;

namespace ELBETO.UniversalProgrammer.Core
{
    public interface IUniversalEncoderControl
    {
        void ControlSelected();
        void ControlDeselected();
        void SuspendSamConnections(EventHandler connectionsSuspendedNotification);
        void ResumeSamConnections();	
        void Shutdown();	 
        Control TechnologyControl { get; }
        event EventHandler<UpdateEvent> StatusUpdate;
     	event EventHandler<UpdateEvent> TitleBarUpdate;
    }
}
