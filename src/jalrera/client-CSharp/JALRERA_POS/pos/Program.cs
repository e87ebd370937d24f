using System;
using Newtonsoft.Json;
using System.IO;

namespace pos
{
    /// <summary>
    /// Entry point. Every result goes to stdout as one "[[[json]]]" line and is also appended to a
    /// log file.
    /// </summary>
    class Program
    {
        /// <summary>
        /// 向quickServer端打印消息
        /// </summary>
        /// <param name="o"></param>
        public static void msgOut(Object o)
        {
            // SerializeObject(null) yields "null". A 9999 object takes its place, so the caller
            // always gets an object. This happens, for example, when a report or signature call
            // got no response.
            String msg = JsonConvert.SerializeObject(o);
            if (null == msg || "null".Equals(msg))
            {
                CommonResult commonResult = new CommonResult();
                commonResult.ReturnCode = "9999";
                commonResult.ResultCode = "9999";
                msg = JsonConvert.SerializeObject(commonResult);
            }

             //save output to file
            string strLog = "d:\\jalrera.log";
            // Logging failures, such as no D: drive or a locked file, are swallowed so the console
            // output below still happens.
            try
            {
                using (StreamWriter sw = new StreamWriter(strLog, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() +  msg);
                }
            }
            catch (Exception )
            {
            }

            //对内部指令[[[****]]]对输出
            Console.WriteLine("[[["+msg+"]]]");
        }


        /// <summary>
        /// 主要功能实现类
        /// </summary>
        /// <param name="args">参数</param>
        ///        {
        ///            tenderType,  必传参数   指定交易类型
        ///            transType,   选填参数   必要时传入
        ///            ip,         
        ///            port,
        ///            amount,      必要时传入
        ///            orderNo,     必要时传入
        ///            refNum       必传参数
        ///        }
        static void Main(string[] args)
        {
            //Step 1.0  入参数校验,  确保最少参数也能输出错误信息
            if (args.Length < 7)
            {
                // At least seven positional arguments are required: ip, port, tenderType,
                // transType, amount, orderNo, refNum. needSignature and needTip are optional 8th
                // and 9th arguments and default to "0".
                RespPayment resultMsg = new RespPayment();
                resultMsg.ReturnCode = "9999";
                resultMsg.ResultDesc = "input error";
                msgOut(resultMsg); //call quickserver's function "receive"
            }
            else {

                String ip = args[0];
                String port = args[1];
                String tenderType = args[2];
                String transType = args[3];
                String amount = args[4];
                String orderNo = args[5];
                String refNum = args[6];
                String needSignature = "0";
                String needTip = "0";
                if (args.Length > 7)
                {
                    needSignature = args[7];
                }
                if (args.Length > 8)
                {
                    needTip = args[8];
                }

                // A positional argument cannot be left out, so "0" is the placeholder. For
                // example, "BATCH 0 0 0 0" after ip and port sets none of the four.
                if (transType == "0")
                {   //If this parameter is "0", means it dose not be set.
                    transType = null;
                }
                if (amount == "0")
                {   //If this parameter is "0", means it dose not be set.
                    amount = null;
                }
                if (orderNo == "0")
                {   //If this parameter is "0", means it dose not be set.
                    orderNo = null;
                }
                if (refNum == "0")
                {   //If this parameter is "0", means it dose not be set.
                    refNum = null;
                }




                //Step 2.0 将参数封装成一个对象
                ReqPayment req = new ReqPayment();
                req.Ip = ip;
                req.Port = port;
                req.TenderType = tenderType;
                req.TransType = transType;
                req.OrderNo = orderNo;
                req.Amount = amount;
                req.RefNum = refNum;
                req.TimeOut = "100020"; //communication timeout (milliseconds)
                req.NeedSignature = needSignature; //whether need a signature
                req.NeedTip = needTip; //whether need a tip

                //Step 3.0 实际业务处理
                if (req.TenderType.Equals("BATCH"))
                {
                    new Batch().doBatch(req.Ip, req.Port, req.TimeOut); //batch transaction
                }
                else if (req.TenderType.Equals("REPORTALL"))
                {
                    new Report().getReportAll( req.Ip, req.Port, req.TimeOut); //Report data of all financial transactions tenders
                }
                else if (req.TenderType.Equals("REPORTDETAIL"))
                {
                    new Report().getReportDetail(req.Ip, req.Port, req.TimeOut, req.OrderNo, req.RefNum); //查询单笔交易信息
                }
                else if (req.TenderType.Equals("GETSIGNATURE"))
                {
                    new Manager().getSignature(req.Ip, req.Port, req.TimeOut); //gets the signature
                }
                else
                {
                    //常规的payment交易
                    //证书类型为Credit Card or Debit Card
                    new Payment().initPayment(req);
                }
            }
        }
    }
}
