/*
 * Exception that wraps a failing NativeResult and keeps it available to catch blocks.
 */
using System;

namespace Solnoto.SmartCard
{
    public class NativeResultException : Exception
    {
        private NativeResult result;

        /// <summary>
        /// The message embeds both the result value and its Message() text, so logs show the code
        /// without further lookup.
        /// </summary>
        public NativeResultException(NativeResult result) : base(string.Format("Native result error: {0} ({1})", result, result.Message()))
        {
            this.result = result;
        }

        public NativeResult Result
        {
            get { return result; }
        }

        public string ResultMessage
        {
            get { return result.Message(); }
        }
    }
}
