/*
 * Exercises four services through real files, processes and sockets: QR text and image creation,
 * serial scanner events, update checks and downloads over HTTP, and Excel import and export.
 * Helper scripts under a "stubs" folder are run with bash to act as the scanner port and the
 * update server. Each test that starts a script stops it in a finally block. The scanner test also
 * detaches its handlers and disconnects there, because ScannerService.Instance is one shared
 * object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ClosedXML.Excel;
using InstrumentAI.Data;
using InstrumentAI.Models;
using InstrumentAI.Services;
using Microsoft.Win32;
using Xunit;

namespace InstrumentAI.Tests
{
    public class ServiceTests
    {
        private static string StubsDir()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries until a folder holds "stubs"; if no ancestor does,
            // dir ends as null and the Combine below throws.
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return Path.Combine(dir!.FullName, "stubs");
        }

        private static Process StartStub(params string[] args)
        {
            var psi = new ProcessStartInfo("bash") { UseShellExecute = false };
            // ArgumentList hands each value to bash as its own argument, so paths and codes need
            // no quoting.
            foreach (var a in args) psi.ArgumentList.Add(a);
            return Process.Start(psi)!;
        }

        private static void Stop(Process p)
        {
            // Kills the whole tree so processes started by the bash script die too; exceptions are
            // swallowed because the process may already have exited.
            try { p.Kill(entireProcessTree: true); p.WaitForExit(5000); } catch { }
        }

        [Fact]
        public void Qr_LabelTextAndBareNumberDecodeToInventoryNumber_PictureIsPng()
        {
            var tool = new Tool { Name = "Дрель", Model = "GSB 13", InventoryNumber = "DR-001" };
            var text = QrCodeService.GetToolQrText(tool);

            Assert.Equal("DR-001", QrCodeService.DecodeToolData(text));
            // The trailing CR/LF is what a scanner appends; decoding must ignore it, while a bare
            // number passes through and whitespace alone gives "".
            Assert.Equal("DR-001", QrCodeService.DecodeToolData(text + "\r\n"));
            Assert.Equal("12345678", QrCodeService.DecodeToolData("12345678\r\n"));
            Assert.Equal("", QrCodeService.DecodeToolData(" \r\n"));

            var png = QrCodeService.GenerateQrPng(text);
            // These four bytes are the start of the standard PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]);
        }

        [Fact]
        public async Task Scanner_CodesFromStandInArriveOnceAsUtf8_PortStaysOpenForRemainingListener_MissingPortThrows()
        {
            var scanner = ScannerService.Instance;
            // A device path that does not exist must fail with InvalidOperationException instead
            // of connecting.
            await Assert.ThrowsAsync<InvalidOperationException>(
                () => scanner.ConnectAsync("/nonexistent/ttyScanner", 9600));

            var basePath = Path.Combine(TestEnvironment.AppDataRoot, "scan");
            var pair = StartStub(Path.Combine(StubsDir(), "scanner", "scanner.sh"), "pair", basePath);
            var codes = new List<string>();
            // Each handler releases once per delivery; Scan waits for exactly the expected count,
            // with up to 10 s for each.
            var received = new SemaphoreSlim(0);
            EventHandler<string> first = (_, code) => { lock (codes) codes.Add("1:" + code); received.Release(); };
            EventHandler<string> second = (_, code) => { lock (codes) codes.Add("2:" + code); received.Release(); };
            async Task Scan(string code, int expected)
            {
                StartStub(Path.Combine(StubsDir(), "scanner", "scanner.sh"), "scan", basePath, code).WaitForExit(5000);
                for (int i = 0; i < expected; i++)
                    Assert.True(await received.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            try
            {
                // Polls up to 100 × 50 ms = 5 s for the "pair" script to create the device end
                // before connecting to the app end.
                for (int i = 0; i < 100 && !File.Exists(basePath + "-device"); i++) Thread.Sleep(50);
                scanner.DataReceived += first;
                await scanner.ConnectAsync(basePath + "-app", 9600);
                await Scan("INV:DR-001", 1);

                // A second page subscribes and connects; the first one then leaves.
                scanner.DataReceived += second;
                // Connecting again while already connected must not add a second reader, or codes
                // would arrive twice.
                await scanner.ConnectAsync(basePath + "-app", 9600);
                scanner.DataReceived -= first;
                // The test expects the port to stay open here because a listener ("second") is
                // still attached.
                scanner.Disconnect();
                // The Cyrillic code checks that bytes are decoded as UTF-8.
                await Scan("INV:ИН-001", 1);

                // Gives any duplicate or late delivery time to land before the exact comparison.
                await Task.Delay(300);
                Assert.Equal(new[] { "1:INV:DR-001", "2:INV:ИН-001" }, codes);
            }
            finally
            {
                scanner.DataReceived -= first;
                scanner.DataReceived -= second;
                scanner.Disconnect();
                Stop(pair);
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so the server script
            // can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task Update_ReadsVersionAndDownloadsFromStandInServer()
        {
            int port = FreePort();
            var server = StartStub(Path.Combine(StubsDir(), "update-server", "serve.sh"), port.ToString());
            using var updates = new UpdateService($"http://127.0.0.1:{port}");
            try
            {
                string? latest = null;
                // Polls up to 50 × 200 ms ≈ 10 s while the server starts; an unreachable server
                // yields null, as the next test shows.
                for (int i = 0; i < 50 && latest == null; i++)
                {
                    latest = await updates.GetLatestVersionAsync();
                    if (latest == null) await Task.Delay(200);
                }
                Assert.Equal("1.1.0", latest);
                Assert.False(updates.HasDownloadedUpdate());

                var progress = new List<string>();
                bool completed = false;
                string? error = null;
                // Handlers are attached before the download so every event it raises is recorded.
                updates.UpdateProgressChanged += (_, e) => progress.Add(e.Message);
                updates.UpdateDownloadCompleted += (_, _) => completed = true;
                updates.UpdateErrorOccurred += (_, m) => error = m;
                await updates.DownloadUpdateInBackgroundAsync();

                Assert.Null(error);
                Assert.True(completed);
                Assert.NotEmpty(progress);
                Assert.True(updates.HasDownloadedUpdate());

                // Cleanup keeps the newer installer but drops partial downloads and old installers.
                var dir = Path.Combine(Path.GetTempPath(), "InstrumentAI", "updates");
                // The temp path is the folder TestEnvironment set through TMPDIR, so these files
                // stay inside the test folder.
                var partial = Path.Combine(dir, "InstrumentAI_Setup_1.2.0.exe.part");
                var old = Path.Combine(dir, "InstrumentAI_Setup_0.9.0.exe");
                File.WriteAllText(partial, "x");
                File.WriteAllText(old, "x");
                updates.CleanupUpdateFiles();
                Assert.False(File.Exists(partial));
                Assert.False(File.Exists(old));
                Assert.True(updates.HasDownloadedUpdate());
            }
            finally
            {
                Stop(server);
            }
        }

        [Fact]
        public async Task Update_UnreachableServer_GivesNullAndErrorEvent()
        {
            // Nothing listens on the freshly released port, so the request is refused.
            using var updates = new UpdateService($"http://127.0.0.1:{FreePort()}");
            Assert.Null(await updates.GetLatestVersionAsync());

            string? error = null;
            updates.UpdateErrorOccurred += (_, m) => error = m;
            await updates.DownloadUpdateInBackgroundAsync();
            Assert.NotNull(error);
        }
    
        [Fact]
        public void Excel_TemplateRowsImportWithLookupsAndBlankNameCountedAsError_ExportReadsBack()
        {
            var db = new DatabaseService();
            // An 8-character random tag keeps names unique in a database that other tests share.
            var tag = Guid.NewGuid().ToString("N")[..8];
            db.AddPosition("Слесарь " + tag);
            var excel = new ExcelService();
            var file = Path.Combine(TestEnvironment.AppDataRoot, "employees.xlsx");

            // The test FileDialog returns this path from ShowDialog, so the template is saved
            // here.
            FileDialog.NextFileName = file;
            excel.DownloadEmployeeTemplate();
            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(1);
                sheet.Cell(2, 1).Value = "Петров " + tag;
                sheet.Cell(2, 2).Value = "Цех " + tag;
                // The position is typed in upper case to check that the lookup ignores case.
                sheet.Cell(2, 3).Value = "СЛЕСАРЬ " + tag.ToUpperInvariant();
                sheet.Cell(2, 4).Value = "8-900";
                // Row 3 has no name in column 1, so it must count as one error and not be
                // imported.
                sheet.Cell(3, 2).Value = "Цех " + tag;
                sheet.Cell(3, 3).Value = "Слесарь " + tag;
                workbook.Save();
            }
            excel.ImportEmployeesFromExcel();

            // The import reports its counts through MessageBox, whose last text the test version
            // keeps.
            Assert.Contains("Импортировано: 1", System.Windows.MessageBox.LastText);
            Assert.Contains("Ошибок: 1", System.Windows.MessageBox.LastText);
            var employee = db.GetAllEmployees().Single(e => e.FullName == "Петров " + tag);
            Assert.Equal("Цех " + tag, employee.WorkshopName);
            // The stored position keeps its original spelling, not the upper-case text from the
            // sheet.
            Assert.Equal("Слесарь " + tag, employee.PositionName);
            Assert.Equal("8-900", employee.Phone);
            // Exactly one matching position proves the import reused the existing one and did not
            // add another.
            Assert.Single(db.GetAllPositions(), p => p.Name.Contains(tag));

            var export = Path.Combine(TestEnvironment.AppDataRoot, "export.xlsx");
            FileDialog.NextFileName = export;
            excel.ExportEmployeesToExcel();
            using var exported = new XLWorkbook(export);
            // The exported row is found by the name in column 2; column 1 holds the id and column
            // 4 the position.
            var row = exported.Worksheet(1).RowsUsed().Single(r => r.Cell(2).GetString() == "Петров " + tag);
            Assert.Equal(employee.Id, row.Cell(1).GetValue<int>());
            Assert.Equal("Слесарь " + tag, row.Cell(4).GetString());
        }
    }
}
