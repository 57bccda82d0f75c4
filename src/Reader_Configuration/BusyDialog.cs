/*
 * Shows a fixed-size dialog with a label and a marquee progress bar, which animates without any
 * percentage to report. It has no buttons or handlers, so only the code that showed it can close
 * it.
 */
using System.Windows.Forms;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// Modal "please wait" window shown while SAM work runs on another thread; that work closes it.
    /// It has no control box, so the user cannot close it.
    /// </summary>
    public class BusyDialog : DevExpress.XtraEditors.XtraForm
    {
        private DevExpress.XtraEditors.LabelControl lblBusy;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.ComponentModel.IContainer components = null;

        public BusyDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Disposes the designer container only on an explicit Dispose, not when called from a
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblBusy = new DevExpress.XtraEditors.LabelControl();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblBusy
            // 
            this.lblBusy.Location = new System.Drawing.Point(12, 12);
            this.lblBusy.Name = "lblBusy";
            this.lblBusy.Size = new System.Drawing.Size(256, 16);
            this.lblBusy.TabIndex = 0;
            this.lblBusy.Text = "Please wait...";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 36);
            this.progressBar.MarqueeAnimationSpeed = 30;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(256, 18);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 1;
            // 
            // BusyDialog
            // 
            this.ClientSize = new System.Drawing.Size(280, 66);
            this.ControlBox = false;
            this.Controls.Add(this.lblBusy);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BusyDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Working";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
