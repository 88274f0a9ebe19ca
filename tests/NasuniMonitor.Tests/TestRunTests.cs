using MonitorService.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NasuniMonitor.Tests
{
    /// <summary>
    /// The agent's "test connection" job: NasuniMonitor.Test.Run reads sysinfo and volumes from the filer.
    /// </summary>
    public class TestRunTests
    {
        static TestNasuniResult Run(string password)
        {
            var input = new TestNasuniInput
            {
                Host = "127.0.0.1",
                ApiKeyName = "key",
                ApiKeyValue = password,
                HostApiProtocol = NasuniApiProtocol.HttpsIgnoreCertificateErrors
            };
            return (TestNasuniResult)new Test().Run(input);
        }

        [Fact]
        public void Run_ReadsSysinfoAndVolumes()
        {
            using (new FilerStandIn("key", "secret"))
            {
                var result = Run("secret");

                Assert.True(result.Successful, result.Message);
                Assert.Equal("filer1", result.Hostname);
                Assert.Equal("9.0", result.Version);
                Assert.Equal(new[] { "127.0.0.1" }, result.IpList);
                Assert.Equal(new[] { "vol-guid-1:vol1", "vol-guid-2:vol2" },
                    result.Volumes.ConvertAll(v => v.Guid + ":" + v.Name));
                Assert.Contains("Connected successfully to filer1", result.Message);
            }
        }

        [Fact]
        public void Run_FailsOnRefusedLogin()
        {
            using (new FilerStandIn("key", "secret"))
            {
                var result = Run("wrong");

                Assert.False(result.Successful);
                Assert.Contains("unauthorized", result.Message);
            }
        }

        [Fact]
        public void Run_FailsWithoutFiler()
        {
            var result = Run("secret");

            Assert.False(result.Successful);
            Assert.False(string.IsNullOrEmpty(result.Message));
        }
    }
}
