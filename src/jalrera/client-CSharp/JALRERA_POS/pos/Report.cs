/*
 * Queries transaction reports from the terminal: local totals for all EDC types, or the detail of
 * one transaction. Each call first sets up the TCP connection on this instance's PosLink, runs the
 * report request and prints the ReportResponse as JSON through Program.msgOut, whether or not the
 * call succeeded.
 */
using System;
using POSLink;

namespace pos
{
    class Report
    {    
        PosLink pg = new PosLink();


        //Report data of all financial transactions tenders
        public void getReportAll(String ip, String port, String timeOut)
        {
            initConfig(ip, port, timeOut);
            POSLink.ReportRequest reportRequest = new POSLink.ReportRequest();
            reportRequest.TransType = reportRequest.ParseTransType("LOCALTOTALREPORT");
            reportRequest.EDCType = reportRequest.ParseEDCType("ALL");
            pg.ReportRequest = reportRequest;
            pg.ProcessTrans();

            Program.msgOut(pg.ReportResponse);

        }

        //Report data of single transaction. Query results based on the order number and the reference number
        public void getReportDetail(String ip, String port, String timeOut, String orderNo, String refNum)
        {

            initConfig(ip, port, timeOut);
            POSLink.ReportRequest reportRequest = new POSLink.ReportRequest();
            reportRequest.TransType = reportRequest.ParseTransType("LOCALDETAILREPORT");
            reportRequest.EDCType = reportRequest.ParseEDCType("ALL");
            // The caller's order number goes into RefNum and its reference number into ECRRefNum.
            // Program turns a "0" argument into null for both.
            reportRequest.RefNum = orderNo;
            reportRequest.ECRRefNum = refNum;

            pg.ReportRequest = reportRequest;
            pg.ProcessTrans();

            Program.msgOut(pg.ReportResponse);

        }

        //setting Request CommSetting
        private void initConfig(String ip, String port, String timeOut)
        {
            CommSetting cs = new CommSetting();
            cs.DestPort = port;
            cs.DestIP = ip;
            // Unlike Batch and Manager, this uses the timeout it is given. Program passes
            // "100020".
            cs.TimeOut = timeOut;
            cs.CommType = "TCP";
            cs.BaudRate = "9600";
            cs.SerialPort = "COM1";
            pg.CommSetting = cs;

        }
    }
}
