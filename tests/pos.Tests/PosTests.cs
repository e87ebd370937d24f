/*
 * Drives pos.exe end to end: each test gets its own temporary folder, a free loopback port and a
 * Terminal.exe started there with a one-stroke signature file and a tip of 2.5, then runs pos.exe
 * against it and checks the [[[...]]] lines it prints. Both programs run under mono with the
 * folder as working directory, so relative files such as sig.txt and any saved picture resolve
 * there. xUnit builds a new instance for each test and Dispose kills its terminal, so the
 * in-memory batch and reference numbers start empty in every test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace pos.Tests
{
    /// <summary>Runs pos.exe as its Java caller does, against the terminal stand-in on a free loopback port, in a temporary folder.</summary>
    public class PosTests : IDisposable
    {
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly int port = FreePort();
        readonly Process terminal;

        public PosTests()
        {
            File.WriteAllText(Path.Combine(folder, "sig.txt"), "10,10 50,40 90,10\n");
            terminal = Start("Terminal.exe", port + " sig.txt 2.5");
            // Blocks until the terminal prints its listening line, so pos.exe never connects
            // before the listener has started.
            terminal.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            terminal.Kill();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Gets a free port by binding to port 0 and reading the port the system chose, then
        /// releases it, so nothing listens there until something else binds it.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        Process Start(string exe, string args)
        {
            return Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + " " + args)
            { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true });
        }

        /// <summary>The [[[...]]] lines that pos.exe prints.</summary>
        string[] Pos(string args, int? terminalPort = null)
        {
            var pos = Start("pos.exe", "127.0.0.1 " + (terminalPort ?? port) + " " + args);
            // Reads all output before WaitForExit, so a full redirected pipe cannot stall pos.exe
            // while the test waits for it to exit.
            var lines = pos.StandardOutput.ReadToEnd().Split('\n').Where(l => l.StartsWith("[[[")).ToArray();
            pos.WaitForExit();
            return lines;
        }

        [Fact]
        public void SaleWithSignatureAndTip()
        {
            var lines = Pos("CREDIT SALE 12.5 0 1001 1 1");
            Assert.Contains("\"ReturnCode\":\"1\",\"ResultDesc\":\"POSLink Is Processing, Please Wait\"", lines.First());
            Assert.Contains(lines, l => l.Contains("\"ReturnCode\":\"9\",\"ResultDesc\":\"Ready for Signature.\""));
            // The terminal adds its tip of 2.5 to 12.5, giving 15.0, and a fresh terminal numbers
            // this first payment 1.
            Assert.Contains("\"ReturnCode\":\"0\",\"ResultDesc\":\"success\",\"PayResp\":{\"ResultCode\":\"000000\",\"ResultTxt\":\"OK\",\"RefNum\":\"1\",\"ApprovedAmount\":\"15.0\"}", lines.Last());
        }

        [Fact]
        public void BatchClose()
        {
            Pos("DEBIT SALE 10 0 1001");
            Assert.Contains("\"TotalCount\":1,\"TotalAmount\":10.0", Pos("BATCH 0 0 0 0").Single());
        }

        [Fact]
        public void ReportAll()
        {
            Pos("CREDIT SALE 12.5 0 1001 1 1");
            Pos("DEBIT SALE 10 0 1002");
            // 15.0 from the tipped credit sale plus 10 from the debit sale gives 25.0.
            Assert.Contains("\"TotalCount\":2,\"TotalAmount\":25.0", Pos("REPORTALL 0 0 0 0").Single());
        }

        [Fact]
        public void ReportDetailByRefNumAndEcrRefNum()
        {
            Pos("CREDIT SALE 12.5 0 1001");
            Pos("DEBIT SALE 10 0 1002");
            var detail = Pos("REPORTDETAIL 0 0 2 1002").Single();
            Assert.Contains("\"Records\":[{\"RefNum\":\"2\",\"ECRRefNum\":\"1002\",\"EDCType\":\"DEBIT\",\"PaymentType\":\"SALE\",\"Amount\":10.0}]", detail);
            // RefNum 2 belongs to ECRRefNum 1002 and the terminal needs both filters to match, so
            // this pair finds no record.
            Assert.Contains("\"TotalCount\":0", Pos("REPORTDETAIL 0 0 2 1001").Single());
        }

        [Fact]
        public void GetSignatureWritesPng()
        {
            // Asks for a signature without a tip, so the terminal keeps the content of sig.txt as
            // its last signature for the GETSIGNATURE call.
            Pos("CREDIT SALE 12.5 0 1001 1 0");
            Assert.Contains("\"ResultCode\":\"000000\"", Pos("GETSIGNATURE 0 0 0 0").Single());
            Assert.Single(Directory.GetFiles(folder, "*.png"));
        }

        [Fact]
        public void TooFewArgumentsIsAnInputError()
        {
            Assert.Equal("[[[{\"ReturnCode\":\"9999\",\"ResultDesc\":\"input error\",\"PayResp\":null}]]]", Pos("CREDIT SALE 12.5 0").Single());
        }

        [Fact]
        public void NothingListening()
        {
            // A port that was just free, so the connection is refused.
            var closedPort = FreePort();
            Assert.Contains("\"ReturnCode\":\"103\",\"ResultDesc\":\"Error Processing Payment:Connection refused\"", Pos("CREDIT SALE 12.5 0 1001", closedPort).Last());
            Assert.Equal("[[[{\"ReturnCode\":\"9999\",\"ResultCode\":\"9999\"}]]]", Pos("REPORTALL 0 0 0 0", closedPort).Single());
            Assert.Equal("[[[{\"ReturnCode\":\"9999\",\"ResultCode\":\"9999\"}]]]", Pos("GETSIGNATURE 0 0 0 0", closedPort).Single());
        }
    }
}
