using System.Windows.Forms;

namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// A reader-configuration plugin. ReaderConfigPluginManager creates it with its public
    /// parameterless constructor, by the full class name registered in PluginConfig.xml. Its
    /// configurations are saved under GetType().FullName.
    /// </summary>
    public interface IReaderConfigPlugin
    {
        /// <summary>
        /// The plugin's screen; ReaderConfigControl hosts it with DockStyle.Fill.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// Called each time the plugin is shown (after SetCurrentReader when an encoder is selected).
        /// </summary>
        void InitializePlugin();

        void SetCurrentReader(string readerName);

        /// <summary>
        /// Programs a configuration card on the reader, moving numberOfCredits credits onto it.
        /// Returns true on success.
        /// </summary>
        bool ProgramConfigCard(string readerName, int numberOfCredits);

        /// <summary>
        /// Restores the settings that SaveConfiguration returned.
        /// </summary>
        void LoadConfiguration(string configData);

        /// <summary>
        /// The plugin's settings as text, stored in IConfigCard.ConfigData.
        /// </summary>
        string SaveConfiguration();
    }
}
