using System.IO;
using System.Xml;
using System.Xml.Serialization;
using SolneNex;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        // The module list as the app browser reads it from modulesearcher.aspx (WindowAppBrowser.clientModules_DownloadStringCompleted).
        [Fact]
        public void ModuleDescriptions_ReadFromCatalogueXml()
        {
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><ModuleDescriptions xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Modules>"
                + "<ModuleDescription><ProductName>Module_Compare</ProductName><ArchiveName>ModuleCompare</ArchiveName><Version>2.1.0.0</Version>"
                + "<ModuleGroup>Agronomy Solutions</ModuleGroup><CompileDate>2024-05-01T10:00:00</CompileDate><IsAvailable>false</IsAvailable>"
                + "<IsLicensed>false</IsLicensed><IsCurrent>false</IsCurrent></ModuleDescription>"
                + "<ModuleDescription><ProductName>VA Gateway</ProductName><ArchiveName>Gateway</ArchiveName><Version>1.4</Version></ModuleDescription>"
                + "</Modules></ModuleDescriptions>";

            ModuleDescriptions mdArray = new XmlSerializer(typeof(ModuleDescriptions)).Deserialize(new XmlTextReader(new StringReader(xml)) { XmlResolver = null }) as ModuleDescriptions;

            Assert.Equal(2, mdArray.Modules.Count);
            ModuleDescription md = mdArray.Modules[0];
            Assert.Equal("Module_Compare", md.ProductName);
            Assert.Equal("ModuleCompare", md.ArchiveName);
            Assert.Equal("2.1.0.0", md.Version);
            Assert.Equal("Agronomy Solutions", md.ModuleGroup);
            Assert.Equal(2024, md.CompileDate.Year);
            Assert.False(md.IsLicensed);
            Assert.Equal("VA Gateway", mdArray.Modules[1].ProductName);
            Assert.Equal("1.4", mdArray.Modules[1].Version);
        }
    }
}
