using System.Windows.Forms;
using ELBETO.UniversalProgrammer.Base;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// What the applet install thread needs: the plugin whose hive files go onto the SAM, the
    /// encoder holding that SAM, and the form whose thread closes the progress dialog.
    /// </summary>
    public class AppletInstallInfo
    {
        public AppletInstallInfo(ReaderConfigPluginInfo pluginInfo, string encoderName, Form parentForm)
        {
            PluginInfo = pluginInfo;
            EncoderName = encoderName;
            ParentForm = parentForm;
        }

        public ReaderConfigPluginInfo PluginInfo { get; private set; }
        public string EncoderName { get; private set; }
        public Form ParentForm { get; private set; }
    }
}
