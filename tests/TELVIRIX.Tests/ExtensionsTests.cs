using System;
using TELVIRIX.CommonLib;
using TELVIRIX.CommonLib.Extensions;
using Xunit;

namespace TELVIRIX.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void ReturnCodesAreSortedByTheirLastThreeDigits()
        {
            // Only the last three digits count: 0-99 are OK and 100-999 errors, so 1099 is OK,
            // 1100 an error and 2000 OK again; -1 is the unknown error.
            Assert.True(((IntPtr)0).IsOk());
            Assert.True(((IntPtr)1099).IsOk());
            Assert.False(((IntPtr)1099).IsError());
            Assert.True(((IntPtr)1100).IsError());
            Assert.False(((IntPtr)1100).IsOk());
            Assert.True(((IntPtr)1999).IsError());
            Assert.True(((IntPtr)2000).IsOk());
            Assert.True(((IntPtr)(-1)).IsError());
            Assert.True(((IntPtr)(-1)).IsUnknownError());
            Assert.False(((IntPtr)(-1)).IsOk());
            Assert.False(((IntPtr)1100).IsUnknownError());
            // Is compares exact values: 1401 matches, 1400 does not.
            Assert.True(((IntPtr)1401).Is(ReturnCode.TELVIRIX_HOST_IS_NOT_RUNNING));
            Assert.False(((IntPtr)1401).IsNot(ReturnCode.TELVIRIX_HOST_IS_NOT_RUNNING));
            Assert.True(((IntPtr)1400).IsNot(ReturnCode.TELVIRIX_HOST_IS_NOT_RUNNING));
            Assert.Equal("", ((object)null).ToNotNullString());
            Assert.Equal("OK", ReturnCode.OK.ToNotNullString());
        }
    }
}
