// Stand-in of the PAX payment terminal (a device), so that pos.exe can run without one. It listens on 127.0.0.1:PORT,
// answers the JSON lines of the POSLink replacement one connection at a time and keeps the open batch in memory.
// SIGNATURE_FILE (strokes) and TIP stand for what a customer would sign and tip at the device.
//     mono Terminal.exe [PORT] [SIGNATURE_FILE] [TIP]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using POSLink;

namespace Terminal
{
    class Program
    {
        static readonly List<TransactionRecord> batch = new List<TransactionRecord>();
        static int lastRefNum;
        static string signatureFile, lastSignature;
        static decimal tip;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 10009;
            signatureFile = args.Length > 1 ? args[1] : null;
            tip = args.Length > 2 ? decimal.Parse(args[2], CultureInfo.InvariantCulture) : 0;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Terminal listening on 127.0.0.1:" + port);
            while (true)
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    {
                        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
                        var request = new StreamReader(client.GetStream()).ReadLine();
                        if (request == null) continue;
                        var answer = JsonConvert.SerializeObject(Answer(JsonConvert.DeserializeObject<Packet>(request), writer));
                        writer.WriteLine(answer);
                        Console.WriteLine(request + " => " + answer);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Connection failed: " + e.Message);
                }
            }
        }

        static Packet Answer(Packet request, StreamWriter writer)
        {
            if (request.PaymentRequest != null) return new Packet { PaymentResponse = Pay(request.PaymentRequest, writer) };
            if (request.BatchRequest != null && request.BatchRequest.TransType == Types.Parse(Types.Batch, "BATCHCLOSE"))
            {
                var closed = Totals(batch.ToList());
                batch.Clear();
                return new Packet { BatchResponse = closed };
            }
            var report = request.ReportRequest;
            if (report != null && report.TransType == Types.Parse(Types.Report, "LOCALTOTALREPORT"))
                return new Packet { ReportResponse = Totals(batch) };
            if (report != null && report.TransType == Types.Parse(Types.Report, "LOCALDETAILREPORT"))
                return new Packet { ReportResponse = Totals(batch.Where(p => (string.IsNullOrEmpty(report.RefNum) || p.RefNum == report.RefNum)
                    && (string.IsNullOrEmpty(report.ECRRefNum) || p.ECRRefNum == report.ECRRefNum)).ToList()) };
            if (request.ManageRequest != null && request.ManageRequest.TransType == Types.GetSignature)
                return lastSignature == null
                    ? new Packet { ManageResponse = new ManageResponse { ResultCode = "100001", ResultTxt = "NO SIGNATURE CAPTURED" } }
                    : new Packet { ManageResponse = new ManageResponse { ResultCode = "000000", ResultTxt = "OK" }, Signature = lastSignature };
            return new Packet();
        }

        static PaymentResponse Pay(PaymentRequest request, StreamWriter writer)
        {
            string extData = request.ExtData ?? "";
            Report(writer, 0);
            if (extData.Contains("<SignatureCapture>1</SignatureCapture>"))
            {
                Report(writer, 2);
                if (signatureFile != null) lastSignature = File.ReadAllText(signatureFile);
            }
            Report(writer, 3);
            string tender = request.TenderType > 0 ? Types.EDC[request.TenderType] : null;
            string trans = request.TransType > 0 ? Types.Payment[request.TransType] : null;
            decimal amount;
            decimal.TryParse(request.Amount, NumberStyles.Number, CultureInfo.InvariantCulture, out amount);
            var original = batch.Find(p => p.RefNum == request.OrigRefNum);
            string decline = tender == null ? "UNKNOWN TENDER TYPE"
                : trans == null ? "UNKNOWN TRANS TYPE"
                : trans != "VOID" && amount <= 0 ? "AMOUNT REQUIRED"
                : (trans == "RETURN" || trans == "VOID") && original == null ? "ORIGINAL TRANSACTION NOT FOUND"
                : null;
            if (decline != null) return new PaymentResponse { ResultCode = "100023", ResultTxt = decline };
            if (extData.Contains("<TipRequest>1</TipRequest>")) amount += tip;
            var payment = new TransactionRecord { RefNum = (++lastRefNum).ToString(), ECRRefNum = request.ECRRefNum, EDCType = tender, PaymentType = trans, Amount = amount };
            if (trans == "VOID") batch.Remove(original);
            else batch.Add(payment);
            return new PaymentResponse { ResultCode = "000000", ResultTxt = "OK", RefNum = payment.RefNum, ApprovedAmount = amount.ToString(CultureInfo.InvariantCulture) };
        }

        static void Report(StreamWriter writer, int status)
        {
            writer.WriteLine(JsonConvert.SerializeObject(new Packet { Status = status }));
            Thread.Sleep(300);
        }

        static ReportResponse Totals(List<TransactionRecord> payments)
        {
            return new ReportResponse
            {
                ResultCode = "000000",
                ResultTxt = "OK",
                TotalCount = payments.Count,
                TotalAmount = payments.Sum(p => p.PaymentType == "RETURN" ? -p.Amount : p.Amount),
                Records = payments
            };
        }
    }
}
