/*
 * Carries the command-line arguments from Program.Main to the handler classes. Each value is a
 * string. Program turns "0" into null for TransType, Amount, OrderNo and RefNum.
 */
using System;

namespace pos
{
    class ReqPayment
    {
        private String ip;
        private String port;
        private String timeOut;
        private String tenderType;
        private String transType;
        private String amount;
        private String orderNo;
        private String refNum;
        /// <summary>
        /// Program sets needTip and needSignature from optional args[8] and args[7], defaulting to
        /// "0". Payment acts on them only when the value is "1" and TransType is "SALE".
        /// </summary>
        private String needTip;
        private String needSignature;

        public String Ip
        {
            get { return ip; }
            set { ip = value; }
        }

        public String Port
        {
            get { return port; }
            set { port = value; }
        }

        public String TimeOut
        {
            get { return timeOut; }
            set { timeOut = value; }
        }

        public String TenderType
        {
            get { return tenderType; }
            set { tenderType = value; }
        }

        public String TransType
        {
            get { return transType; }
            set { transType = value; }
        }

        public String Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        public String OrderNo
        {
            get { return orderNo; }
            set { orderNo = value; }
        }

        public String RefNum
        {
            get { return refNum; }
            set { refNum = value; }
        }

        public String NeedTip
        {
            get { return needTip; }
            set { needTip = value; }
        }

        public String NeedSignature
        {
            get { return needSignature; }
            set { needSignature = value; }
        }
    }
}
