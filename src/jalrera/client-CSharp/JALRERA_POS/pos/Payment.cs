using System;
using POSLink;
using System.Threading;
using Newtonsoft.Json;

namespace pos
{
    /// <summary>
    /// Runs one payment. ProcessTrans blocks while a background thread prints each status the
    /// terminal reports, and then the outcome is printed with ReturnCode 0, 101, 102 or 103.
    /// </summary>
    class Payment
    {
        //POSLink's payment function interface  
        PosLink pg = new PosLink();

        //Parameters which are used for processing 
        PaymentRequest paymentRequest;

        //Receiving parameters that the client transmits 
        ReqPayment req;

        //create a process to query the status of POSLink
        private Thread process;

        //POSLink result  
        ProcessTransResult result = new ProcessTransResult();

        //Query the status of POSLink
        private void Run()
        {
            // This loop never ends by itself; only stopping the thread after ProcessTrans returns
            // ends it. Any status outside 0 to 4 prints nothing.
            while (true)
            {
                //Poll the POSLink status
                //0 - POSLink is waiting a card input (SWIPED/INSERTED/TAPPED) or other kinds of input (e.g. ManualInputAccount)
                //1 - POSLink is waiting an online PIN input
                //2 - POSLink is waiting a signature input
                //3 - POSLink is online processing
                //4 - POSLink is waiting for a second card input
                int resultStatus = pg.GetReportedStatus();

                RespPayment resultMsg = new RespPayment();
                // Progress lines carry ReturnCode 9, so the caller can tell them apart from the
                // final result codes 0, 1, 101–103.
                resultMsg.ReturnCode = "9";  //9 is something unuseful 

                if (resultStatus == 0)
                {
                    resultMsg.ResultDesc = "Ready for swipe card/input account.";
                    Program.msgOut(resultMsg);
                }
                else if (resultStatus == 1)
                {
                    resultMsg.ResultDesc = "Ready for PIN entry.";
                    Program.msgOut(resultMsg);
                }
                else if (resultStatus == 2)
                {
                    resultMsg.ResultDesc = "Ready for Signature.";
                    Program.msgOut(resultMsg);
                }
                else if (resultStatus == 3)
                {
                    resultMsg.ResultDesc = "Ready for Online Processing.";
                    Program.msgOut(resultMsg);
                }
                else if (resultStatus == 4)
                {
                    resultMsg.ResultDesc = "Ready for second card input.";
                    Program.msgOut(resultMsg);
                }

                // The status is polled every 100 ms, so a status that lasts several polls is
                // printed several times.
                Thread.Sleep(100);
            }
        }

        //initConfig(POSLink part)
        private void initConfig(String ip, String port, String timeOut)
        {
            CommSetting cs = new CommSetting();
            cs.DestPort = port;
            cs.DestIP = ip;
            cs.TimeOut = "-1";
            cs.CommType = "TCP";
            cs.BaudRate = "9600";
            cs.SerialPort = "COM1";
            pg.CommSetting = cs;
        }



        //initPayment(We need to define our own class，because there are too many parameters）) 
        public void initPayment(ReqPayment req)
        {
            initConfig(req.Ip, req.Port, req.TimeOut); //Parameters related to PosLink(e. g. ipAddress,port)
            this.req = req;


            RespPayment resultMsg = new RespPayment();
            // This line always comes out first, before any contact with the terminal, whatever the
            // outcome.
            resultMsg.ReturnCode = "1";
            resultMsg.ResultDesc = "POSLink Is Processing, Please Wait";
            Program.msgOut(resultMsg);

            paymentRequest = new PaymentRequest();
            //Transaction type (1) 交易类型, (8) 支付渠道, 这里都是必传的字段
            paymentRequest.TenderType = paymentRequest.ParseTenderType(req.TenderType);
            // TransType is null when the caller passed "0".
            paymentRequest.TransType = paymentRequest.ParseTransType(req.TransType);

             //Parameters related to the transaction 金额和退货的时候单号必传

            if (req.Amount == "")
            {
                paymentRequest.Amount = "";
            }
            else
            {
                // A null Amount (the caller passed "0") converts to 0 and is sent as "0". "12.50"
                // becomes "12.5". Text that is not a number throws FormatException out of
                // initPayment.
                paymentRequest.Amount = Convert.ToString(Convert.ToDouble(req.Amount));
            }
           
            // Null when the caller passed "0" as orderNo.
            paymentRequest.OrigRefNum = req.OrderNo; //if this transaction is a return a refund, then this para 'OrigRefNum' must pass value
            paymentRequest.InvNum = ""; //can be null
            paymentRequest.UserID = ""; //can be null
            paymentRequest.PassWord = ""; //can be null
            paymentRequest.ClerkID = ""; //can be null
            paymentRequest.ServerID = ""; //can be null
            paymentRequest.ECRRefNum = req.RefNum; //must pass value
            paymentRequest.PONum = ""; //can be null
            paymentRequest.Street = ""; //if this transaction uses AVS, can be used
            paymentRequest.Street2 = ""; //if this transaction uses AVS, can be used
            paymentRequest.Zip = ""; //if this transaction uses AVS, can be used
            paymentRequest.CssPath = ""; //can be null
            paymentRequest.ExtData = ""; //can be null
            paymentRequest.AuthCode = ""; //can be null

            //Determine whether signature is required 
            if ("1".Equals(req.NeedSignature) && "SALE".Equals(req.TransType))
            {
                paymentRequest.ExtData = "<SignatureCapture>1</SignatureCapture>"; //1 is YES
            }

            //Determine whether tip is required 
            if ("1".Equals(req.NeedTip) && "SALE".Equals(req.TransType))
            {
                // With both flags set, ExtData is
                // "<SignatureCapture>1</SignatureCapture><TipRequest>1</TipRequest>".
                paymentRequest.ExtData += "<TipRequest>1</TipRequest>"; //1 is YES
            }

            //Default storage address of signature file
            String SigSavePath = "";
            if (SigSavePath.EndsWith(":")) //As like "D:", signature files should be saved in "D:/"
            {
                SigSavePath = SigSavePath + "\\";
            }
            paymentRequest.SigSavePath = SigSavePath; //SignSavePath, signature files will be saved in this path

            //go to next step
            doPayment();
        }


        //Start transaction (Pass parameters to POSLink) （）
        private void doPayment()
        {

            //Passing Payment request
            pg.PaymentRequest = paymentRequest;

            //create and start a POSLink's process to query the status of POSLink
            process = new Thread(Run);
            // A background thread does not keep the process alive once Main returns.
            process.IsBackground = true;
            // Started before ProcessTrans so that statuses reported while it blocks are printed.
            process.Start();

            // Blocks until the terminal answers, the call times out, or it fails.
            result = pg.ProcessTrans();

            //======================================================START=====================================================

            if (result.Code == ProcessTransResultCode.OK)
            {
                PaymentResponse pay = pg.PaymentResponse;
                // OK with no ResultCode is still reported as an error (101), not as success.
                if (null != pay && null != pay.ResultCode)
                {
                    //=============== Success ===============
                    RespPayment resultMsg = new RespPayment();
                    resultMsg.ReturnCode = "0";
                    resultMsg.ResultDesc = "success";
                    resultMsg.PayResp = pay;
                    Program.msgOut(resultMsg);
                }
                else
                {
                    RespPayment resultMsg = new RespPayment();
                    resultMsg.ReturnCode = "101";
                    resultMsg.ResultDesc = "Unknown error: pg.PaymentResponse is null.";
                    Program.msgOut(resultMsg);
                }
            }
            else if (result.Code == ProcessTransResultCode.TimeOut)
            {
                RespPayment resultMsg = new RespPayment();
                resultMsg.ReturnCode = "102";
                resultMsg.ResultDesc = "Action Timeout.";
                Program.msgOut(resultMsg);
            }
            else
            { //fail
                RespPayment resultMsg = new RespPayment();
                resultMsg.ReturnCode = "103";
                resultMsg.ResultDesc = "Error Processing Payment:" + result.Msg;
                Program.msgOut(resultMsg);
            }

            //Kills the process after transaction done
            process.Abort();
        }
    }
}
