/*
 * Gets the last signature from the terminal through PosLink. When the call succeeds and returns a
 * file name, it turns that file into a PNG next to it, then prints the manage response as JSON.
 */
using System;
using POSLink;

namespace pos
{
    class Manager
    {    
        PosLink pg = new PosLink();

        //gets the signature  
        public void getSignature(String ip, String port, String timeOut)
        {
            initConfig(ip, port, timeOut);
            POSLink.ManageRequest manageRequest = new POSLink.ManageRequest();
            manageRequest.TransType = 5; //Transaction Type = GETSIGNATURE
            manageRequest.SigSavePath = ""; //in which path to save the PNG picture of the signature
            pg.ManageRequest = manageRequest;   
            POSLink.ProcessTransResult result = pg.ProcessTrans();

            // Conversion needs all three conditions. Checking for a null response first keeps
            // SigFileName from being read on a failed call.
            if (result.Code == ProcessTransResultCode.OK && null != pg.ManageResponse && !String.IsNullOrEmpty(pg.ManageResponse.SigFileName))
            {
                // The picture name is the signature file name with ".png" added, so "sig" becomes
                // "sig.png".
                manageRequest.ConvertSigToPic(pg.ManageResponse.SigFileName, "PNG", pg.ManageResponse.SigFileName + ".png");
            }
            // Prints even after a failed call. A null ManageResponse comes out as the 9999
            // CommonResult in msgOut.
            Program.msgOut(pg.ManageResponse);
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
    }
}
