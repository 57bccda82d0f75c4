/*
 * Tests for card programming that run the generators and helpers against the simulated encoder and
 * a fresh data folder built by Fixture. Each generator call writes onto the simulated card. The
 * assertions then read the result back in three ways: the card's name/value pairs through
 * SimulatedEncoder.ReadCard, the credits on the card through ScanCardForCredits, and the SAM's
 * remaining credits through GetCredentialCounters. The SAM credit counter starts at 0 when the
 * encoder file loads, so each test that needs credit sets it with SetCredits before generating.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using ELBETO.UniversalProgrammer.Base;
using ELBETO.UniversalProgrammer.Core.ConfigCard;
using ElbetoGlobal.Smartcard;
using ElbetoGlobal.Smartcard.Reader.Artemis.Configuration;
using Xunit;

namespace ELBETO.UniversalProgrammer.Tests
{
    public class CardProgrammingTests : Fixture
    {
        /// <summary>
        /// Passed to the credit reads, and replaced in SamCredentials.xml in one test to make
        /// authentication fail.
        /// </summary>
        private const string KEY = "00112233445566778899AABBCCDDEEFF";

        /// <summary>
        /// Builds one generator for READER and "ICE0001" with two data maps, each naming a key OID
        /// to authenticate with, plus one reader option. Both credit tests use this generator.
        /// </summary>
        private ConfigCardGenerator SiteGenerator()
        {
            ConfigCardGenerator generator = new ConfigCardGenerator(READER, "ICE0001");
            generator.SetIClassELBETOAppKey("iCLASS Site");
            DataMap map = new DataMap
            {
                CardType = CardType.DESFireEV1, AID = 0xF51230, FileNumber = 1, FileSize = 16,
                AuthKey = new Key { OID = "0301070901" }, AuthKeyDivAlgo = MapAuthKeyDivAlgo.AES
            };
            map.DataFields.Add(new DataField(0, 26));
            generator.SetDataMap1(map);
            generator.SetDataMap2(new DataMap { CardType = CardType.Mifare1k, AID = 0x5A, Sector = 2, SectorsToRead = 1, MifareKey = MifareKeyType.KeyB, AuthKey = new Key { OID = "0301070902" } });
            generator.ReaderConfigOptions.Add(new ConfigurationItem("030107010A", "0203"));
            return generator;
        }

        /// <summary>
        /// Returns the first value stored under the OID on READER's card, or null when the card has
        /// no such item.
        /// </summary>
        private static string CardValue(string oid)
        {
            return SimulatedEncoder.ReadCard(READER).Where(item => item.Key == oid).Select(item => item.Value).FirstOrDefault();
        }

        [Fact]
        public void ConfigCardCarriesKeysMapsAndOptionsAndMovesCredits()
        {
            // Worked numbers: 5 credits on the SAM, 2 moved onto the card, so the card reports 2
            // and the SAM is left with 3.
            SimulatedEncoder.SetCredits(READER, 5);

            Assert.Equal(CardProgrammingResult.Success, SiteGenerator().GenerateCard(DataManager, 2));

            // The expected value is compared as a fixed hex string.
            Assert.Equal("2B0601040181E438010102010701", CardValue("0104"));
            Assert.Equal("0203", CardValue("030107010A"));
            // Both items must exist and differ, so the two maps are expected to get different
            // entries.
            Assert.NotNull(CardValue("0301070B01"));
            Assert.NotEqual(CardValue("0301070B01"), CardValue("0301070B02"));
            Assert.Equal(2, ConfigCardGenerator.ScanCardForCredits(READER, KEY));
            int remaining;
            Assert.True(ConfigCardGenerator.GetCredentialCounters(READER, KEY, out remaining));
            Assert.Equal(3, remaining);
        }

        [Fact]
        public void ConfigCardIsRefusedWithoutCreditsOrKeysOrCard()
        {
            // No credits were set, so the counter is still the 0 from loading, and generation is
            // refused.
            Assert.Equal(CardProgrammingResult.MissingKeyOrCreditError, SiteGenerator().GenerateCard(DataManager, 1));

            SimulatedEncoder.SetCredits(READER, 5);
            ConfigCardGenerator missingKey = new ConfigCardGenerator(READER, "ICE0001");
            // The credits are now there, but this map names a key OID the SAM is expected not to
            // hold, which gives the same refusal.
            missingKey.SetDataMap1(new DataMap { CardType = CardType.Mifare1k, AuthKey = new Key { OID = "03010709FF" } });
            Assert.Equal(CardProgrammingResult.MissingKeyOrCreditError, missingKey.GenerateCard(DataManager, 1));

            ConfigCardGenerator badOption = new ConfigCardGenerator(READER, "ICE0001");
            // "red" is not a hex value, so programming is expected to fail outright.
            badOption.ReaderConfigOptions.Add(new ConfigurationItem("030107010A", "red"));
            Assert.Equal(CardProgrammingResult.ProgrammingFailed, badOption.GenerateCard(DataManager, 1));

            string credentials = Path.Combine(DataFolder, "SamCredentials.xml");
            // Overwrites the copied credentials file so that it no longer holds KEY, after which
            // generation is expected to end in UnknownError.
            File.WriteAllText(credentials, File.ReadAllText(credentials).Replace(KEY, "0FC6D1207101BA3E6C3D096E4657EA9A"));
            Assert.Equal(CardProgrammingResult.UnknownError, SiteGenerator().GenerateCard(DataManager, 1));

            // Encoder 2 is expected to have no card, so generation stops at CardNotOnReader and
            // the credit scan reads 0.
            SamAuthentication.SetCurrentReader(DataManager.SamAuthManager, "Encoder 2");
            Assert.Equal(CardProgrammingResult.CardNotOnReader, new ConfigCardGenerator("Encoder 2", "ICE0001").GenerateCard(DataManager, 1));
            Assert.Equal(0, ConfigCardGenerator.ScanCardForCredits("Encoder 2", "FFEEDDCCBBAA99887766554433221100"));
            int remaining;
            Assert.False(ConfigCardGenerator.GetCredentialCounters(READER, "FFEEDDCCBBAA99887766554433221100", out remaining));
        }

        [Fact]
        public void KeyRollerCardRollsSnmpKeysWhenCreditsAllow()
        {
            ElitePrepCardGenerator generator = new ElitePrepCardGenerator(READER);
            // Rolling keys with no credits on the SAM is refused; after 2 credits are set, the
            // same call succeeds and leaves 2 on the card.
            Assert.Equal(CardProgrammingResult.MissingKeyOrCreditError, generator.GenerateCard(DataManager, "ICE0001", "ICE0002", 2));

            SimulatedEncoder.SetCredits(READER, 2);
            Assert.Equal(CardProgrammingResult.Success, generator.GenerateCard(DataManager, "ICE0001", "ICE0002", 2));
            Assert.Equal(2, ConfigCardGenerator.ScanCardForCredits(READER, KEY));
            // After the roll, the key database is expected to list these four SNMP configurations
            // in this order.
            Assert.Equal(new List<string> { "ICE0001", "ICE0002", "Standard", "ICE0003" }, ElitePrepCardGenerator.GetSnmpKeyConfigurations(ENGINE, DataManager.KeyManager));
        }

        [Fact]
        public void CardAppletIsLoadedThenKeptThenReplacedForTheOtherCardKind()
        {
            // The SAM is authenticated first so that the applet update can run.
            SamAuthentication.CurrentSam.Authenticate();
            // The first call loads the applet and the second finds it current. The third asks for
            // the other card kind, which forces a replacement.
            Assert.Equal(JCopCardUpdateResult.UpdateSuccessful, ConfigCardHelper.UpdateJcopCardIfRequired(READER, false));
            Assert.Equal(JCopCardUpdateResult.NoUpdateRequired, ConfigCardHelper.UpdateJcopCardIfRequired(READER, false));
            Assert.Equal(JCopCardUpdateResult.UpdateSuccessful, ConfigCardHelper.UpdateJcopCardIfRequired(READER, true));
        }

        [Fact]
        public void ConfigurationListsComeFromTheKeyDatabase()
        {
            Assert.Equal(new List<string> { "iCLASS Site" }, ConfigCardGenerator.GetiClassConfigurations(ENGINE, DataManager.KeyManager));
            Assert.Empty(ConfigCardGenerator.GetSeosConfigurations(ENGINE, DataManager.KeyManager));
        }

        [Fact]
        public void PluginRegistryKeepsEntriesInPluginConfigXml()
        {
            // One plugin entry already exists, so saving "Second" twice leaves two entries: the
            // second save replaces the first rather than adding a third.
            XmlFileReaderConfigCardSetupMan setupMan = new XmlFileReaderConfigCardSetupMan();
            ReaderConfigPluginInfo second = new ReaderConfigPluginInfo { PluginName = "Second", FullClassName = "Second.Plugin", AssemblyName = "Second.dll", Enabled = false };
            Assert.True(setupMan.Save(second));
            Assert.True(setupMan.Save(second));

            Assert.Equal(2, setupMan.Count());
            // Of the two entries, only one comes back from ListAll(true).
            Assert.Single(setupMan.ListAll(true));
            Assert.Equal("Second", setupMan.Load("Second.Plugin").PluginName);
            Assert.Null(setupMan.Load("Missing.Plugin"));

            setupMan.Delete(second);
            Assert.Equal(1, setupMan.Count());
            // DeleteAll empties the root element of PluginConfig.xml in the data folder.
            setupMan.DeleteAll();
            XmlDocument file = new XmlDocument();
            file.Load(Path.Combine(DataFolder, "PluginConfig.xml"));
            Assert.Equal(0, file.DocumentElement.ChildNodes.Count);
        }
    }
}
