/*
 * End-to-end tests that run the built program once per command against a freshly started FTP
 * server and check the JSON it prints. Each test gets its own PlcServer because xUnit creates a
 * new instance of the class for every test and disposes it afterwards. Arguments follow the order
 * command, host, user, password, path. The result object carries Success, Data and ErrorMessage,
 * and on success ErrorMessage holds extra data such as a size or a path.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FTP.Tests
{
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// Controller path of the user folder, with each backslash written as its URL escape %5c.
        /// It maps to PlcServer.UserFolder.
        /// </summary>
        private const string UserPath = "/2:%5cwww%5cuser";
        private readonly PlcServer _plc = new PlcServer();

        public void Dispose() => _plc.Dispose();

        /// <summary>
        /// Only for commands that print JSON. An empty output would make JObject.Parse throw, so
        /// empty output is checked through _plc.Run directly.
        /// </summary>
        private JObject Run(params string[] args) => JObject.Parse(_plc.Run(args));

        /// <summary>
        /// Turns a JSON array of file entries into their FileName values, keeping the array order.
        /// </summary>
        private static string[] Names(JToken list) => list.Select(f => (string)f["FileName"]).ToArray();

        [Fact]
        public void ConnectReturnsTheBanner()
        {
            var result = Run("connect", _plc.Host, PlcServer.User, PlcServer.Password, UserPath);

            Assert.True((bool)result["Success"]);
            Assert.StartsWith("220", (string)result["Data"]);
        }

        [Fact]
        public void ListGivesCleanNamesOfFilesWithADot()
        {
            File.WriteAllText(Path.Combine(_plc.UserFolder, "index.html"), "<html>hi</html>\r\n");
            File.WriteAllText(Path.Combine(_plc.UserFolder, "README"), "no dot");

            // README has no dot, so the expected list holds only index.html.
            var result = Run("list", _plc.Host, PlcServer.User, PlcServer.Password, UserPath);

            Assert.True((bool)result["Success"]);
            Assert.Equal(new[] { "index.html" }, Names(result["Data"]));
        }

        [Fact]
        public void UploadStoresTheFileUnderItsName()
        {
            var local = Path.Combine(_plc.Root, "page.html");
            File.WriteAllText(local, "line one\r\nline two\n");

            // For upload, the target folder is appended to the host, and the fourth argument is a
            // local file.
            var result = Run("upload", _plc.Host + UserPath, PlcServer.User, PlcServer.Password, local);

            Assert.True((bool)result["Success"]);
            // On success, ErrorMessage echoes the uploaded local path.
            Assert.Equal(local, (string)result["ErrorMessage"]);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(Path.Combine(_plc.UserFolder, "page.html")));
        }

        [Fact]
        public void DeleteRemovesEveryFileOfTheFolder()
        {
            // The test writes into css without creating it, so the folder must already exist under
            // ROOT.
            var css = Path.Combine(_plc.UserFolder, "css");
            File.WriteAllText(Path.Combine(css, "a.css"), "a");
            File.WriteAllText(Path.Combine(css, "b.css"), "b");
            File.WriteAllText(Path.Combine(_plc.UserFolder, "index.html"), "kept");

            // Only files inside css should go. index.html in the parent folder is checked
            // afterwards to prove the delete stayed inside the folder.
            var result = Run("delete", _plc.Host, PlcServer.User, PlcServer.Password, UserPath + "%5ccss");

            Assert.True((bool)result["Success"]);
            Assert.Empty(Directory.GetFiles(css));
            Assert.True(File.Exists(Path.Combine(_plc.UserFolder, "index.html")));
        }

        [Fact]
        public void DownloadGivesTextOrBase64AndTheSize()
        {
            File.WriteAllText(Path.Combine(_plc.UserFolder, "index.html"), "<html>hi</html>\r\n");
            // The bytes include CR, LF and 0xFF, which would not survive a text transfer. A
            // byte-for-byte match therefore shows that binary files come back as Base64.
            var png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x0A, 0xFF };
            File.WriteAllBytes(Path.Combine(_plc.UserFolder, "img", "logo.png"), png);

            var text = Run("download", _plc.Host + UserPath + "%5cindex.html", PlcServer.User, PlcServer.Password);
            var image = Run("download", _plc.Host + UserPath + "%5cimg%5clogo.png", PlcServer.User, PlcServer.Password);

            Assert.True((bool)text["Success"]);
            Assert.Equal("<html>hi</html>\r\n", (string)text["Data"]);
            // ErrorMessage carries the byte count: 6 for "<html>", 2 for "hi", 7 for "</html>" and
            // 2 for CRLF make 17. The png array holds 11 bytes.
            Assert.Equal("17", (string)text["ErrorMessage"]);
            Assert.True((bool)image["Success"]);
            Assert.Equal(png, Convert.FromBase64String((string)image["Data"]));
            Assert.Equal("11", (string)image["ErrorMessage"]);
        }

        [Fact]
        public void DetailsListsUserCssAndImgInOrder()
        {
            File.WriteAllText(Path.Combine(_plc.UserFolder, "index.html"), "<html>hi</html>\r\n");
            File.WriteAllText(Path.Combine(_plc.UserFolder, "css", "site.css"), "body{}");

            var result = Run("details", _plc.Host, PlcServer.User, PlcServer.Password);

            Assert.True((bool)result["Success"]);
            // Data is an array of three lists in a fixed order: the user folder, then css, then
            // img.
            var lists = result["Data"];
            Assert.Equal(new[] { "index.html" }, Names(lists[0]));
            Assert.Equal(17, (long)lists[0][0]["Size"]);
            Assert.Equal(new[] { "site.css" }, Names(lists[1]));
            // 6 is the length of "body{}".
            Assert.Equal(6, (long)lists[1][0]["Size"]);
            Assert.Empty(lists[2]);
        }

        [Fact]
        public void ArgumentErrorsPrintAFailedResultOrNothing()
        {
            // Only user is given, so the missing password and path produce a failed result.
            var missing = Run("connect", _plc.Host, PlcServer.User);

            Assert.False((bool)missing["Success"]);
            // An unrecognised command prints nothing at all, so the raw output is compared instead
            // of being parsed.
            Assert.Equal("", _plc.Run("rename", _plc.Host, PlcServer.User, PlcServer.Password, UserPath));
        }

        [Fact]
        public void ServerRefusalsPrintAFailedResult()
        {
            var connect = Run("connect", _plc.Host, PlcServer.User, "wrong", UserPath);
            var list = Run("list", _plc.Host, PlcServer.User, PlcServer.Password, UserPath + "%5cmissing");
            var upload = Run("upload", _plc.Host + UserPath, PlcServer.User, PlcServer.Password, Path.Combine(_plc.Root, "missing.html"));

            Assert.False((bool)connect["Success"]);
            Assert.Equal("ProtocolError", (string)connect["ErrorMessage"]);
            Assert.False((bool)list["Success"]);
            Assert.Equal("plc is off or ethernet issue", (string)list["ErrorMessage"]);
            Assert.False((bool)upload["Success"]);
            Assert.False(File.Exists(Path.Combine(_plc.UserFolder, "missing.html")));
        }
    }
}
