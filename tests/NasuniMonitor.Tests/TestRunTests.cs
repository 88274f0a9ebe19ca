using MonitorService.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NasuniMonitor.Tests
{
    /// <summary>
    /// The agent's "test connection" job (its ConnectionTestTests run it against the filer stand-in): with no filer,
    /// NasuniMonitor.Test.Run reports the connection error.
    /// </summary>
    public class TestRunTests
    {
        [Fact]
        public void Run_FailsWithoutFiler()
        {
            FilerStandIn.WaitUntilPortIsFree(8443);
            var result = (TestNasuniResult)new Test().Run(new TestNasuniInput
            {
                Host = "127.0.0.1",
                ApiKeyName = "key",
                ApiKeyValue = "secret",
                HostApiProtocol = NasuniApiProtocol.HttpsIgnoreCertificateErrors
            });

            Assert.False(result.Successful);
            Assert.StartsWith("Error calling SysinfoGet: ", result.Message);
            Assert.Contains("refused", result.Message.ToLowerInvariant());
        }
    }
}
