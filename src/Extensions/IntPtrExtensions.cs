/*
 * Reads IntPtr return codes as ints: a negative value, or a remainder of 100 or more modulo 1000,
 * means error; anything else means OK.
 */
using System;

namespace TELVIRIX.CommonLib.Extensions
{
    public static class IntPtrExtensions
    {
        /// <summary>
        /// For example, 1150 leaves 150 and is an error, while 1050 leaves 50 and is OK.
        /// </summary>
        public static bool IsError(this IntPtr value) => (int)value < 0 || (int)value % 1000 >= 100;
        public static bool IsUnknownError(this IntPtr value) => (int)value < 0;
        public static bool IsOk(this IntPtr value) => (int)value >= 0 && (int)value % 1000 < 100;
        public static bool Is(this IntPtr value, ReturnCode returnCode) => value == (IntPtr)returnCode;
        public static bool IsNot(this IntPtr value, ReturnCode returnCode) => value != (IntPtr)returnCode;
    }
}
