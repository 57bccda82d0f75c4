using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ELBETO.UniversalProgrammer.Core;
using ELBETO.UniversalProgrammer.Core.Reader_Configuration;

namespace ELBETO.UniversalProgrammer.Example
{
    /// <summary>
    /// The main window's part for the reader configuration tab: hosts the control, offers its
    /// commands as buttons and shows its status and title messages.
    /// </summary>
    public class ReaderConfigHostForm : XtraForm
    {
        public ReaderConfigControl ReaderConfig { get; private set; }
        public Label StatusLine { get; private set; }

        public ReaderConfigHostForm(ReaderConfigControl readerConfig)
        {
            ReaderConfig = readerConfig;
            Text = "Universal Programmer";
            ClientSize = new Size(900, 520);
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 34 };
            AddButton(buttons, "Create config card", readerConfig.CreateConfigCard);
            AddButton(buttons, "Open...", readerConfig.OpenReaderConfig);
            AddButton(buttons, "Save...", readerConfig.SaveReaderConfig);
            AddButton(buttons, "Scan card for credits", readerConfig.ScanCardForCredits);
            StatusLine = new Label { Dock = DockStyle.Bottom, Height = 22, BorderStyle = BorderStyle.Fixed3D };
            readerConfig.Dock = DockStyle.Fill;
            Controls.Add(readerConfig);
            Controls.Add(buttons);
            Controls.Add(StatusLine);
            readerConfig.StatusUpdate += delegate(object sender, UpdateEvent e) { StatusLine.Text = e.Message; };
            readerConfig.TitleBarUpdate += delegate(object sender, UpdateEvent e) { Text = "Universal Programmer - " + e.Message; };
            Shown += delegate { readerConfig.ControlSelected(); };
        }

        private static void AddButton(FlowLayoutPanel panel, string text, Action action)
        {
            SimpleButton button = new SimpleButton { Text = text, AutoSize = true };
            button.Click += delegate { action(); };
            panel.Controls.Add(button);
        }
    }
}
