/*
 * Checks the startup pieces a module relies on: parsing command-line arguments into a static
 * dictionary, decrypting a serialized license keyed by username, matching licenses in the shared
 * CredentialsAndLicenses singleton, and loading module metadata from XML. ComandLineArgs,
 * ClientLib.License.IsValid and the singleton's LicenseCollection are static or shared. Each test
 * therefore resets them before use. The license test also sets the collection back to null in a
 * finally block, so later tests start from the same state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClientLib;
using ClientServerLib;
using CommonLib.HelperCode;
using Xunit;

namespace Tests
{
    public class ClientServerTests
    {
        /// <summary>
        /// Replaces the static argument dictionary and clears the cached license validity before
        /// parsing, so arguments from an earlier test cannot show up in ValueOfArg lookups here.
        /// </summary>
        private static void StartArgs(params string[] args)
        {
            ComandLineArgs.ArgumentPairs = new Dictionary<string, string>();
            ClientLib.License.IsValid = null;
            ComandLineArgs.ProcessComandLineArgs(args);
        }

        [Fact]
        public void ComandLineArgs_KeyValuePairs_LowerCasedKeysAndUnquotedValues()
        {
            // The first argument is an executable path with no '='. The third is quoted as a
            // whole, key included, so the quotes must be stripped. 'LastGrower' is given in mixed
            // case.
            StartArgs(@"C:\Modules\Compare\Module_Compare.exe", "server=Gateway_1234", "\"datapath=C:\\Farm Data\"", "LastGrower=Smith Bros", "password=c2VlZA==");

            Assert.Equal("Gateway_1234", ComandLineArgs.ValueOfArg("server"));
            Assert.Equal(@"C:\Farm Data", ComandLineArgs.ValueOfArg("datapath"));
            // An upper-case lookup still finds the value passed as 'LastGrower', so key matching
            // does not depend on case.
            Assert.Equal("Smith Bros", ComandLineArgs.ValueOfArg("LASTGROWER"));
            Assert.Equal("c2VlZA==", ComandLineArgs.ValueOfArg("password"));
            // An argument with no '=' is kept as a key with an empty value, while a key never
            // passed gives null. Callers can tell "present without a value" from "absent".
            Assert.Equal(string.Empty, ComandLineArgs.ValueOfArg(@"C:\Modules\Compare\Module_Compare.exe"));
            Assert.Null(ComandLineArgs.ValueOfArg("lastfarm"));
        }

        [Fact]
        public void LicenseCryptography_ReadsEncryptedLicense_OnlyWithTheUsername()
        {
            ClientServerLib.License license = new ClientServerLib.License { Product = "Module_Compare", Licensee = "farmer", Start = new DateTime(2019, 1, 1), End = new DateTime(2019, 12, 31) };
            // The license is serialized and then encrypted with the licensee name as key, the form
            // GetLicenseFromEncryptedText takes.
            string encrypted = StringEncrypt.EncryptString(LicenseCryptography.SerializeLicense(license), "farmer");
            string error;

            ClientServerLib.License back = LicenseCryptography.GetLicenseFromEncryptedText(encrypted, "farmer", out error);
            Assert.Equal(string.Empty, error);
            Assert.Equal("Module_Compare", back.Product);
            Assert.Equal(new DateTime(2019, 12, 31), back.End);

            // Decrypting with another username gives null and a non-empty error instead of
            // throwing, so the caller learns the license is not theirs.
            Assert.Null(LicenseCryptography.GetLicenseFromEncryptedText(encrypted, "someone else", out error));
            Assert.NotEqual(string.Empty, error);
        }

        private static ModuleMetaData Module(string name, string group)
        {
            return new ModuleMetaData { ModuleName = name, ModuleGroup = group, Executable = name + ".exe" };
        }

        private static ClientServerLib.License LicenseFor(string product, DateTime start, DateTime end)
        {
            return new ClientServerLib.License { Product = product, Start = start, End = end };
        }

        [Fact]
        public void CredentialsAndLicenses_LicenseOfModuleOrGroup_MustBeCurrent()
        {
            // The singleton is shared with other tests, so the finally block puts
            // LicenseCollection back to null even when an assertion fails.
            CredentialsAndLicenses licenses = CredentialsAndLicenses.Instance;
            ModuleMetaData compare = Module("Module_Compare", "Agronomy Solutions");
            try
            {
                licenses.LicenseCollection = null;
                // A null collection counts as "no license" rather than raising an exception.
                Assert.False(licenses.LicenseExistsAndIsCurrent(compare));

                // A license whose End is today still counts as current, so the whole last day is
                // included.
                licenses.LicenseCollection = new List<ClientServerLib.License> { LicenseFor("Module_Compare", DateTime.Today.AddYears(-1), DateTime.Today) };
                Assert.True(licenses.LicenseExistsAndIsCurrent(compare));

                // A license whose Product matches the module's group, not its name, also covers
                // the module.
                licenses.LicenseCollection = new List<ClientServerLib.License> { LicenseFor("Agronomy Solutions", DateTime.Today.AddYears(-1), DateTime.Today.AddYears(1)) };
                Assert.True(licenses.LicenseExistsAndIsCurrent(compare));

                // LicenseExists ignores dates, while LicenseExistsAndIsCurrent also needs today
                // within Start to End. A license that ended yesterday passes the first check and
                // fails the second.
                licenses.LicenseCollection = new List<ClientServerLib.License> { LicenseFor("Module_Compare", DateTime.Today.AddYears(-1), DateTime.Today.AddDays(-1)) };
                Assert.True(licenses.LicenseExists(compare));
                Assert.False(licenses.LicenseExistsAndIsCurrent(compare));

                // A license starting tomorrow is not yet current.
                licenses.LicenseCollection = new List<ClientServerLib.License> { LicenseFor("Module_Compare", DateTime.Today.AddDays(1), DateTime.Today.AddYears(1)) };
                Assert.False(licenses.LicenseExistsAndIsCurrent(compare));

                licenses.LicenseCollection = new List<ClientServerLib.License> { LicenseFor("Landforming Solutions", DateTime.Today.AddYears(-1), DateTime.Today.AddYears(1)) };
                // A license for a different group covers nothing, whatever its dates.
                Assert.False(licenses.LicenseExists(compare));
            }
            finally
            {
                licenses.LicenseCollection = null;
            }
        }

        [Fact]
        public void ModuleMetaData_ReadFromXml_NotYetLicensed()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<ModuleMetaData><Executable>Module_Compare.exe</Executable><ModuleName>Module_Compare</ModuleName>"
                + "<ModuleGroup>Agronomy Solutions</ModuleGroup><PrimaryGroup>Zones</PrimaryGroup><SecondaryGroup>Compare</SecondaryGroup><Licensed>true</Licensed></ModuleMetaData>");
            string error;

            ModuleMetaData metaData = ModuleMetaDataHelpers.LoadModuleMetaData(file, out error);
            Assert.Equal(string.Empty, error);
            Assert.Equal("Module_Compare.exe", metaData.Executable);
            Assert.Equal("Module_Compare", metaData.ModuleName);
            Assert.Equal("Agronomy Solutions", metaData.ModuleGroup);
            Assert.Equal("Zones", metaData.PrimaryGroup);
            Assert.Equal("Compare", metaData.SecondaryGroup);
            // The file says Licensed is true, yet the loaded value is false: metadata read from
            // disk comes back not yet licensed.
            Assert.False(metaData.Licensed);

            File.WriteAllText(file, "<ModuleMetaData><ModuleName>Module_Compare");
            // Truncated XML gives null metadata plus an error message rather than an exception.
            Assert.Null(ModuleMetaDataHelpers.LoadModuleMetaData(file, out error));
            Assert.NotEqual(string.Empty, error);
            File.Delete(file);
        }
    }
}
