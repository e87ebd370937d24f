/*
 * JSON status message from Program and Payment. ReturnCode 1 or 9 marks progress, 0 success, and
 * 101–103 or 9999 failures.
 */
using System;

namespace pos
{
    class RespPayment
    {
        private String returnCode;
        private String resultDesc;
        /// <summary>
        /// Set only on success, holding the terminal's whole PaymentResponse.
        /// </summary>
        private POSLink.PaymentResponse payResp;

        public String ReturnCode
        {
            get { return returnCode; }
            set { returnCode = value; }
        }

        public String ResultDesc
        {
            get { return resultDesc; }
            set { resultDesc = value; }
        }

        public POSLink.PaymentResponse PayResp
        {
            get { return payResp; }
            set { payResp = value; }
        }
    }
}
