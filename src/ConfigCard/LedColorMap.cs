/*
 * Holds the default and config-mode LED colours together with a fixed OID. ToString gives two hex
 * digits for each colour, config mode first, e.g. values 1 and 2 give "0102".
 */
namespace ELBETO.UniversalProgrammer.Core.ConfigCard
{
    public class LedColorMap
    {
        private const string DEFAULT_LED_COLOR_OID = "030107010A";

        public string ConfigOid { get { return DEFAULT_LED_COLOR_OID; } }
        public ElbetoGlobal.Smartcard.Reader.Artemis.Configuration.LedColor DefaultLedColor { get; set; }
        public ElbetoGlobal.Smartcard.Reader.Artemis.Configuration.LedColor ConfigModeLedColor { get; set; }

        public override string ToString()
        {
            return ((int)ConfigModeLedColor).ToString("X2") + ((int)DefaultLedColor).ToString("X2");
        }
    }
}
