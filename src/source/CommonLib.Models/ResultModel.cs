/*
 * Serializable result pairing an unsigned return code with an optional output string, which stays
 * null when omitted.
 */
using System;

namespace TELVIRIX.CommonLib.Models
{
    [Serializable]
    public class ResultModel
    {
        public ulong ReturnCode { get; set; }
        public string Output { get; set; }

        public ResultModel() { }
        public ResultModel(ulong returnCode, string output = null)
        {
            this.ReturnCode = returnCode;
            this.Output = output;
        }
    }
}
