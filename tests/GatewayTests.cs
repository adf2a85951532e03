/*
 * Runs a gateway host inside the test process and acts as a module process against it. Each test
 * opens a ServerTalker host on a fresh pipe name, sets the module's command line from the
 * arguments the gateway would start it with, and then calls through ServerPipe as that module
 * would. Shared static state is set in the constructor or the test and reset in Dispose so that
 * the next test starts clean. That state covers credentials, scanned modules, the licence
 * collection, seen clients, command-line pairs and ServerPipe's cached connection fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using CalmeRia.HelperCode;
using ClientLib;
using ClientServerLib;
using CommonLib.HelperCode;
using Xunit;

namespace Tests
{
    // The gateway's ServerTalker on its pipe, and ClientLib's ServerPipe as a module started by the gateway calls it.
    // ServerPipe is static per process, so these run in the same collection as the other ServerPipe tests, never beside them.
    [Collection("Test collection for Tests.ClientServerTests")]
    public class GatewayTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own pipe name and its
        /// own host.
        /// </summary>
        private readonly string _pipeName = "GatewayTests_" + Guid.NewGuid().ToString("N");
        private readonly ServiceHost _host;
        /// <summary>
        /// A per-test temporary root for the Modules and Licenses folders, deleted in Dispose.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "GatewayTests_" + Guid.NewGuid().ToString("N"));

        public GatewayTests()
        {
            _host = ServerTalker.OpenHost(_pipeName);
            // These are the credentials the host hands to modules; Module_ReadsGatewaySettings
            // expects to get grower1 and secret back from them.
            CredentialsAndLicenses.Instance.UserCredentials = new CredentialDetails { Username = "grower1", Password = "secret" };
        }

        public void Dispose()
        {
            _host.Close();
            // Called with no arguments, this empties the command line and clears ServerPipe's
            // cached connection for the next test.
            ModuleStartedWith();
            CredentialsAndLicenses.Instance.UserCredentials = null;
            CredentialsAndLicenses.Instance.ClientModules = new Dictionary<string, ModuleMetaData>();
            CredentialsAndLicenses.Instance.LicenseCollection = null;
            CredentialsAndLicenses.Instance.SeenClients.Clear();
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        // a fresh module process: its arguments, and ServerPipe not yet connected
        private static void ModuleStartedWith(params string[] args)
        {
            ComandLineArgs.ArgumentPairs = new Dictionary<string, string>();
            ComandLineArgs.ProcessComandLineArgs(args);
            ClientLib.License.IsValid = null;
            // The private static endpoint name and proxy are cleared by reflection, so the next
            // call through ServerPipe connects to this test's pipe rather than to one cached by an
            // earlier test.
            typeof(ServerPipe).GetField("_ServerPipeEndPointName", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, string.Empty);
            typeof(ServerPipe).GetField("pipeProxy", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private void StartModule(string exePath)
        {
            // Uses the gateway's own start info, so the module sees exactly the arguments the
            // gateway would pass, including this test's pipe name.
            ModuleStartedWith(ModuleSetup.ModuleStartInfo(exePath, _pipeName).ArgumentList.ToArray());
        }

        private string InstallModule(string moduleName, string moduleGroup)
        {
            string folder = Path.Combine(_root, "Modules", moduleName);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "ModuleMetaData.xml"), "<ModuleMetaData><Executable>" + moduleName + ".exe</Executable><ModuleName>" + moduleName
                + "</ModuleName><ModuleGroup>" + moduleGroup + "</ModuleGroup><Licensed>false</Licensed></ModuleMetaData>");
            File.WriteAllText(Path.Combine(folder, moduleName + ".exe"), string.Empty);
            // Returns the executable's path, which the assertions below use as the key into
            // ClientModules.
            return Path.Combine(folder, moduleName + ".exe");
        }

        [Fact]
        public void Module_ReadsGatewaySettings()
        {
            StartModule(@"C:\Modules\Module_Compare\Module_Compare.exe");

            // as a module's start reads them, through ServerPipe.CheckServerPipe first
            ServerSettings.GetServerSettings();

            Assert.Equal("secret", ServerPipe.Password());
            Assert.Equal(GlobalProperties.Instance.LicenseAreaPath, ServerPipe.LicenseAreaPath());
            Assert.Equal("grower1", ComandLineArgs.ValueOfArg("username"));
            // The password is expected to be absent from the command line; the module gets it from
            // the gateway through ServerPipe.Password instead.
            Assert.Null(ComandLineArgs.ValueOfArg("password"));
        }

        [Fact]
        public void CheckLicense_InstalledModuleWithoutLicense_Refused()
        {
            string compare = InstallModule("Module_Compare", "Agronomy Solutions");
            string viewer = InstallModule("Module_SimpleViewer", "Basic Solutions");
            Directory.CreateDirectory(Path.Combine(_root, "Licenses"));
            ModuleSetup.ScanModules(Path.Combine(_root, "Modules"), Path.Combine(_root, "Licenses"));
            StartModule(compare);

            // Both metadata files say Licensed is false and the Licenses folder is empty, yet the
            // scan marks the Basic Solutions module as licensed and the Agronomy Solutions one as
            // not, so the result depends on the module group.
            Assert.False(CredentialsAndLicenses.Instance.ClientModules[compare].Licensed);
            Assert.True(CredentialsAndLicenses.Instance.ClientModules[viewer].Licensed);
            // The module runs inside this process, so the current process id serves as the
            // module's pid.
            Assert.Equal("Sorry, this program could not be authenticated", ServerPipe.CheckLicense(new PidNamePair(Process.GetCurrentProcess().Id, "Module_Compare")));
            // A refused check leaves License.IsValid set to false.
            Assert.False(ClientLib.License.IsValid);
            Assert.Equal("authenticated", ServerPipe.CheckLicense(new PidNamePair(Process.GetCurrentProcess().Id, "Module_SimpleViewer")));
        }
    }
}
