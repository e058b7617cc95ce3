using System;
using System.Diagnostics;
using TELVIRIX.CommonLib;
using Xunit;

namespace TELVIRIX.Tests
{
    public class ClientTests
    {
        [Fact]
        public void CallWithoutHostAnswersHostIsNotRunning()
        {
            // The expected code holds only when no host process is running, so that is checked
            // first.
            Assert.Empty(Process.GetProcessesByName("IntelGraphicsTELVIRIX"));
            using (var client = new TELVIRIXClient())
            {
                Assert.Equal((IntPtr)ReturnCode.TELVIRIX_HOST_IS_NOT_RUNNING, client.RunExternalExecutable("/bin/true"));
            }
        }
    }
}
