using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Module_GoogleViewer.Controls;
using Xunit;

namespace Tests
{
    // The Google Viewer's local server, from which the globe fetches the overlay image its KML names
    // (http://127.0.0.1:<server.Port>/<layer>.png, windowmain.cs CreateKmlForLayer).
    public class ModulesTwoTests : IDisposable
    {
        private readonly string _kmlPath = Path.Combine(Path.GetTempPath(), "ModulesTwoTests_" + Guid.NewGuid().ToString("N"));
        private readonly Server _server = new Server();
        private readonly HttpClient _client = new HttpClient();

        public ModulesTwoTests()
        {
            Directory.CreateDirectory(_kmlPath);
            _server.RootDirectory = _kmlPath;
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            _client.Dispose();
            Directory.Delete(_kmlPath, true);
        }

        [Fact]
        public void Server_ServesTheOverlayImageOfTheKmlFolder()
        {
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(_kmlPath, "Field_1_Yield_2024_0.png"), png);

            HttpResponseMessage response = _client.GetAsync("http://" + IPAddress.Loopback + ":" + _server.Port + "/Field_1_Yield_2024_0.png").Result;

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            Assert.Equal(png, response.Content.ReadAsByteArrayAsync().Result);
        }
    }
}
