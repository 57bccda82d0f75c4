namespace ELBETO.UniversalProgrammer.Core.Reader_Configuration
{
    /// <summary>
    /// A plugin that says whether the card's credit counter is read back after programming. Plugins
    /// without this interface always get the scan.
    /// </summary>
    public interface IReaderConfigPluginExt : IReaderConfigPlugin
    {
        bool CredentialCounterRequired { get; }
    }
}
