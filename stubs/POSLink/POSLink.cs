// Replacement of the PAX POSLink SDK (outside code that no registry serves), with only the members that pos.exe calls.
// ProcessTrans sends the request as one JSON line over TCP to the terminal at CommSetting.DestIP:DestPort, keeps the
// status lines that the terminal reports while it works and fills the response from its answer; ConvertSigToPic draws
// a signature file (one stroke a line, points "x,y" separated by spaces) into a picture with System.Drawing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json;

namespace POSLink
{
    public enum ProcessTransResultCode { OK = 1, TimeOut = 2, ERROR = 3 }

    public class ProcessTransResult
    {
        public ProcessTransResultCode Code;
        public string Msg;
    }

    public class CommSetting
    {
        public string DestIP, DestPort, TimeOut, CommType, BaudRate, SerialPort;
    }

    /// <summary>The library's lists of names: a type's number is its index, and an empty name is 0 ("all" or "not set").</summary>
    public static class Types
    {
        public static readonly string[] EDC = { "ALL", "CREDIT", "DEBIT", "CHECK", "EBT", "GIFT", "LOYALTY", "CASH" };
        public static readonly string[] Payment = { "", "SALE", "RETURN", "AUTH", "VOID" };
        public static readonly string[] Batch = { "", "BATCHCLOSE" };
        public static readonly string[] Report = { "", "LOCALTOTALREPORT", "LOCALDETAILREPORT" };
        public const int GetSignature = 5;

        public static int Parse(string[] names, string name)
        {
            return string.IsNullOrEmpty(name) ? 0 : Array.IndexOf(names, name);
        }
    }

    public class PaymentRequest
    {
        public int TenderType, TransType;
        public string Amount, OrigRefNum, InvNum, UserID, PassWord, ClerkID, ServerID, ECRRefNum, PONum, Street, Street2,
            Zip, CssPath, ExtData, AuthCode, SigSavePath;
        public int ParseTenderType(string name) { return Types.Parse(Types.EDC, name); }
        public int ParseTransType(string name) { return Types.Parse(Types.Payment, name); }
    }

    public class BatchRequest
    {
        public int EDCType, TransType;
        public string Timestamp, SAFIndicator, ExtData;
        public int ParseEDCType(string name) { return Types.Parse(Types.EDC, name); }
        public int ParseTransType(string name) { return Types.Parse(Types.Batch, name); }
    }

    public class ReportRequest
    {
        public int TransType, EDCType;
        public string RefNum, ECRRefNum;
        public int ParseTransType(string name) { return Types.Parse(Types.Report, name); }
        public int ParseEDCType(string name) { return Types.Parse(Types.EDC, name); }
    }

    public class ManageRequest
    {
        public int TransType;
        public string SigSavePath;

        /// <summary>Draws the strokes of sigFile black on white into picFile, in the ImageFormat named; -1 when there is no sigFile.</summary>
        public int ConvertSigToPic(string sigFile, string format, string picFile)
        {
            if (!File.Exists(sigFile)) return -1;
            var strokes = File.ReadAllLines(sigFile).Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(',')).Select(xy => new Point(int.Parse(xy[0]), int.Parse(xy[1]))).ToArray()).ToList();
            var points = strokes.SelectMany(s => s).ToList();
            using (var picture = new Bitmap(points.Max(p => p.X) + 10, points.Max(p => p.Y) + 10))
            using (var g = Graphics.FromImage(picture))
            {
                g.Clear(Color.White);
                foreach (var stroke in strokes.Where(s => s.Length > 1)) g.DrawLines(Pens.Black, stroke);
                var imageFormat = typeof(ImageFormat).GetProperty(format, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                picture.Save(picFile, (ImageFormat)imageFormat.GetValue(null));
            }
            return 0;
        }
    }

    public class PaymentResponse
    {
        public string ResultCode, ResultTxt, RefNum, ApprovedAmount;
    }

    public class BatchResponse
    {
        public string ResultCode, ResultTxt;
        public int TotalCount;
        public decimal TotalAmount;
    }

    /// <summary>One payment of the terminal's open batch.</summary>
    public class TransactionRecord
    {
        public string RefNum, ECRRefNum, EDCType, PaymentType;
        public decimal Amount;
    }

    public class ReportResponse : BatchResponse
    {
        public List<TransactionRecord> Records;
    }

    public class ManageResponse
    {
        public string ResultCode, ResultTxt, SigFileName;
    }

    /// <summary>One JSON line between ProcessTrans and the terminal: a request, a status report, or an answer.</summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Packet
    {
        public PaymentRequest PaymentRequest;
        public BatchRequest BatchRequest;
        public ReportRequest ReportRequest;
        public ManageRequest ManageRequest;
        public int? Status;
        public PaymentResponse PaymentResponse;
        public BatchResponse BatchResponse;
        public ReportResponse ReportResponse;
        public ManageResponse ManageResponse;
        public string Signature;
    }

    public class PosLink
    {
        public CommSetting CommSetting;
        public PaymentRequest PaymentRequest;
        public PaymentResponse PaymentResponse;
        public BatchRequest BatchRequest;
        public BatchResponse BatchResponse;
        public ReportRequest ReportRequest;
        public ReportResponse ReportResponse;
        public ManageRequest ManageRequest;
        public ManageResponse ManageResponse;
        private volatile int status = -1;

        /// <summary>The latest status that the terminal reported during ProcessTrans, -1 while there is none.</summary>
        public int GetReportedStatus() { return status; }

        public ProcessTransResult ProcessTrans()
        {
            status = -1;
            int timeOut = string.IsNullOrEmpty(CommSetting.TimeOut) ? -1 : int.Parse(CommSetting.TimeOut);
            var watch = Stopwatch.StartNew();
            try
            {
                // This stub always connects over TCP and ignores CommType, BaudRate and
                // SerialPort, whereas the POSLink SDK picks the channel from CommType.
                using (var client = new TcpClient(CommSetting.DestIP, int.Parse(CommSetting.DestPort)))
                {
                    var reader = new StreamReader(client.GetStream());
                    new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine(JsonConvert.SerializeObject(new Packet
                    { PaymentRequest = PaymentRequest, BatchRequest = BatchRequest, ReportRequest = ReportRequest, ManageRequest = ManageRequest }));
                    while (true)
                    {
                        var line = reader.ReadLineAsync();
                        if (!line.Wait(timeOut < 0 ? -1 : (int)Math.Max(0, timeOut - watch.ElapsedMilliseconds)))
                            return Result(ProcessTransResultCode.TimeOut, "No answer within " + timeOut + " ms");
                        if (line.Result == null) return Result(ProcessTransResultCode.ERROR, "The terminal closed the connection");
                        var answer = JsonConvert.DeserializeObject<Packet>(line.Result);
                        if (answer.Status != null)
                        {
                            status = answer.Status.Value;
                            continue;
                        }
                        PaymentResponse = answer.PaymentResponse;
                        BatchResponse = answer.BatchResponse;
                        ReportResponse = answer.ReportResponse;
                        ManageResponse = answer.ManageResponse;
                        if (answer.Signature != null)
                        {
                            ManageResponse.SigFileName = Path.Combine(ManageRequest.SigSavePath ?? "", "Sig" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
                            File.WriteAllText(ManageResponse.SigFileName, answer.Signature);
                        }
                        return Result(ProcessTransResultCode.OK, "OK");
                    }
                }
            }
            catch (Exception e)
            {
                return Result(ProcessTransResultCode.ERROR, e is AggregateException ? e.InnerException.Message : e.Message);
            }
        }

        private static ProcessTransResult Result(ProcessTransResultCode code, string msg)
        {
            return new ProcessTransResult { Code = code, Msg = msg };
        }
    }
}
