/*
 * Closes the current batch on the payment terminal. It points this class's own PosLink at the
 * given IP and port over TCP, builds a BATCHCLOSE request, runs it and prints the batch response
 * as JSON through Program.msgOut.
 */
using System;
using POSLink;

namespace pos
{
    class Batch                                                                                                               
    {    
        PosLink pg = new PosLink();


        public void doBatch(String ip, String port, String timeOut)
        {
            // The connection settings must be on pg before ProcessTrans runs.
            initConfig(ip, port, timeOut);
            POSLink.BatchRequest batchRequest = new POSLink.BatchRequest();
            batchRequest.EDCType = batchRequest.ParseEDCType("");
            batchRequest.TransType = batchRequest.ParseTransType("BATCHCLOSE");
            batchRequest.Timestamp = "";
            batchRequest.SAFIndicator = "";
            batchRequest.ExtData = "";
            //将参数传入实际的交易请求
            pg.BatchRequest = batchRequest;

            // The result of ProcessTrans is not checked. Whatever BatchResponse holds is printed,
            // and a null one comes out as the 9999 CommonResult.
            pg.ProcessTrans();

            Program.msgOut(pg.BatchResponse);
        }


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
    }
}
