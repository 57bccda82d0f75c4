/*
 * Kinds of package that can be installed: plugin, encoder config or format.
 */
namespace ELBETO.UniversalProgrammer.Core
{
    public enum PackageInstallType
    {
        Plugin,
        EncoderConfig,
        Format
    }
}
