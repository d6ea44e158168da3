/*
 * Builds a site in a temporary folder and serves it from an in-memory test server. The satellite
 * assemblies under fi and fi-FI make those the site's languages, and English is the default.
 * Images are stored in per-language folders under wwwroot/images. ImageController hands each
 * request to GetImage with that web root. Each test sends an Accept-Language header and reads back
 * which image file was served, or the status code.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Meldevio.AspNet;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Meldevio.Tests
{
    public class ImageController : ControllerBase
    {
        [HttpGet("image/{name}")]
        public IActionResult Get(string name)
        {
            // WebRoot is static because xUnit creates the controller through the framework, so the
            // folder cannot be passed to it; AspNetTests sets it when the class loads.
            return this.GetImage(AspNetTests.WebRoot, name);
        }
    }

    /// <summary>
    /// A site translated into fi and fi-FI, with English as its default, serving images by
    /// language from a web root laid out here.
    /// </summary>
    public class AspNetTests : IAsyncLifetime
    {
        /// <summary>
        /// A new GUID for each run keeps concurrent or leftover runs from sharing a folder.
        /// </summary>
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N"));
        internal static readonly string WebRoot = Path.Combine(Root, "wwwroot");
        private WebApplication app;
        private HttpClient client;

        public async Task InitializeAsync()
        {
            // The fi and fi-FI satellites give the available languages; the images cover each case
            // the tests ask for: a folder per culture part, a default en folder, an image in only
            // one language, and one with no language.
            foreach (string file in new[] { "fi/Site.resources.dll", "fi-FI/Site.resources.dll", "Site.dll",
                "wwwroot/images/logo.png", "wwwroot/images/fi/logo.png", "wwwroot/images/fi/FI/logo.png", "wwwroot/images/en/logo.png",
                "wwwroot/images/fi/photo.jpg", "wwwroot/images/chart.png" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Root, file)));
                // Each file contains its own relative path, so a response body shows which file
                // was picked.
                File.WriteAllText(Path.Combine(Root, file), file);
            }

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            // The test server replaces Kestrel, so requests go through memory, not a socket.
            builder.WebHost.UseTestServer();
            builder.Services.AddControllers().AddApplicationPart(typeof(ImageController).Assembly);
            app = builder.Build();
            // Localization is added before MapControllers, so the request culture is set before
            // the controller runs.
            app.UseRequestLocalizationWithAvailableLanguages(Path.Combine(Root, "Site.dll"), "en");
            app.MapControllers();
            await app.StartAsync();
            client = app.GetTestClient();
        }

        public async Task DisposeAsync()
        {
            await app.DisposeAsync();
            // The app is disposed first, so the server is no longer using the folder when it is
            // deleted.
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Returns "content-type body" for 200, and only the numeric status otherwise, e.g. "404";
        /// one string keeps each assertion to a single comparison.
        /// </summary>
        private async Task<string> Get(string language, string name)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "/image/" + name);
            request.Headers.Add("Accept-Language", language);
            HttpResponseMessage response = await client.SendAsync(request);
            if (response.StatusCode != HttpStatusCode.OK)
                return ((int)response.StatusCode).ToString();
            return response.Content.Headers.ContentType + " " + await response.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task ImageOfTheRequestLanguageIsServed()
        {
            // For fi-FI the region gets its own subfolder, fi/FI, and the extension may be left
            // off: "logo" finds logo.png.
            Assert.Equal("image/png wwwroot/images/fi/FI/logo.png", await Get("fi-FI", "logo"));
            Assert.Equal("image/png wwwroot/images/fi/logo.png", await Get("fi", "logo.png"));
        }

        [Fact]
        public async Task UnavailableLanguageFallsBackToTheDefault()
        {
            // Neither sv nor en-US is among the satellite cultures, so both fall back to the en
            // folder.
            Assert.Equal("image/png wwwroot/images/en/logo.png", await Get("sv", "logo"));
            Assert.Equal("image/png wwwroot/images/en/logo.png", await Get("en-US", "logo"));
        }

        [Fact]
        public async Task ShorterFoldersAreTriedInTurnAndMissingImageIsNotFound()
        {
            // fi-FI has no fi/FI/photo.jpg, so fi/photo.jpg is next; chart exists only at the
            // images root, the last folder tried.
            Assert.Equal("image/jpeg wwwroot/images/fi/photo.jpg", await Get("fi-FI", "photo.jpg"));
            Assert.Equal("image/png wwwroot/images/chart.png", await Get("fi-FI", "chart"));
            Assert.Equal("404", await Get("fi-FI", "missing.gif"));
        }
    }
}
