/*
 * Runs UpdateChecker and PipeDreamHelper against a local HttpListener bound to the scheme, host
 * and port of the configured update server, so each test answers its own requests with a chosen
 * status and body. Each test starts Answer before the call under test so that a request is
 * awaited, then awaits Answer to read the path that was requested or the body that was posted.
 * Descriptions.json is read at construction and written back in Dispose, because a successful
 * download overwrites the shipped file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using TorvoLix.Properties;
using TorvoLix.Requests;
using Xunit;

namespace TorvoLix.Tests
{
    /// <summary>
    /// A listener of the test's own answers on the configured update and description address.
    /// </summary>
    [Collection("GameData")]
    public class RequestsTests : IDisposable
    {
        private const string DescriptionFile = @"GameData\Descriptions.json";
        private readonly HttpListener listener = new HttpListener();
        private readonly string shippedDescriptions = File.ReadAllText(DescriptionFile);
        /// <summary>
        /// GetTempFileName creates an empty file and returns its path; it serves as the download
        /// target and is deleted in Dispose.
        /// </summary>
        private readonly string definition = Path.GetTempFileName();

        public RequestsTests()
        {
            // GetLeftPart(Authority) keeps only scheme, host and port, and the added slash is
            // needed because HttpListener prefixes must end with one.
            listener.Prefixes.Add(new Uri(Settings.Default.UpdateServerUrl).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
        }

        public void Dispose()
        {
            listener.Close();
            File.WriteAllText(DescriptionFile, shippedDescriptions);
            File.Delete(definition);
        }

        /// <summary>
        /// Answers one request with the status and body given; returns its path and body.
        /// </summary>
        private async Task<(string path, string body)> Answer(int status, string body)
        {
            var context = await listener.GetContextAsync();
            string received;
            using (var reader = new StreamReader(context.Request.InputStream))
                received = reader.ReadToEnd();
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            // Closing the response sends it, which lets the client's awaited call finish.
            context.Response.Close();
            return (context.Request.Url.AbsolutePath, received);
        }

        [Fact]
        public async Task Downloads_WriteWhatTheServerSent()
        {
            var served = Answer(200, "{\"uGridsToLoad\":\"Cells loaded around the player\"}");
            // UpdateDescriptions writes straight into the shipped Descriptions.json, which Dispose
            // restores.
            Assert.True(await UpdateChecker.UpdateDescriptions());
            Assert.Equal("/Descriptions.json", (await served).path);
            Assert.Equal("{\"uGridsToLoad\":\"Cells loaded around the player\"}", File.ReadAllText(DescriptionFile));

            served = Answer(200, "[]");
            Assert.True(await UpdateChecker.UpdateGameDefinition(definition, "Fallout4.json"));
            Assert.Equal("/Fallout4.json", (await served).path);
            Assert.Equal("[]", File.ReadAllText(definition));
        }

        [Fact]
        public async Task Download_KeepsTheOldFile_WhenTheServerHasNone()
        {
            File.WriteAllText(definition, "old");
            var served = Answer(404, "");
            // A 404 makes the call return false and leaves the existing file as it was.
            Assert.False(await UpdateChecker.UpdateGameDefinition(definition, "Fallout4.json"));
            await served;
            Assert.Equal("old", File.ReadAllText(definition));
        }

        [Fact]
        public async Task SendJson_PostsTheDescription_AndReportsAFailure()
        {
            var description = new Dictionary<string, string> { ["uGridsToLoad"] = "Cells loaded around the player" };
            var served = Answer(200, "");
            // Null means success; on failure SendJson returns the status code and reason phrase,
            // as the 500 case shows.
            Assert.Null(await PipeDreamHelper.SendJson(description));
            Assert.Equal("{\"uGridsToLoad\":\"Cells loaded around the player\"}", (await served).body);

            served = Answer(500, "");
            Assert.Equal("500 Internal Server Error", await PipeDreamHelper.SendJson(description));
            await served;
        }
    }
}
