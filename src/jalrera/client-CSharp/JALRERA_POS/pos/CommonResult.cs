/*
 * Fallback JSON payload that Program.msgOut prints, with both codes set to 9999, when the object
 * to print serializes to null.
 */
using System;

namespace pos
{
    class CommonResult
    {
        private String returnCode;
        private String resultCode;

        public String ReturnCode
        {
            get { return returnCode; }
            set { returnCode = value; }
        }

        public String ResultCode
        {
            get { return resultCode; }
            set { resultCode = value; }
        }
    }
}
