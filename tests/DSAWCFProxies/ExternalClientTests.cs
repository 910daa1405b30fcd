/*
 * Drives the generated External client against the running service: one scan returns a device with
 * its newer driver, and the new session is then polled. A session that has just been scanned has
 * no downloads or installs, and an unknown session id raises a fault.
 */
using System.Linq;
using System.ServiceModel;
using DSAWCFProxies;
using Tests.DsaService;
using Xunit;

namespace Tests.DsaWcfProxies
{
    /// <summary>
    /// 014's generated client of External, as a client program uses it: ExternalClient over the service's binding,
    /// against DSAService.exe started as the README starts it.
    /// </summary>
    [Collection("DSAService")]
    public class ExternalClientTests : IClassFixture<RunningService>
    {
        [Fact]
        public void ExternalClientScansAndPollsTheNewSession()
        {
            // No transport security, with a 16 MiB limit (1 << 24 bytes) on received messages.
            var binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = 1 << 24 };
            using (var client = new ExternalClient(binding, new EndpointAddress("net.tcp://127.0.0.1:28382/DSAExternalService/External")))
            {
                var result = client.GetProductsAndDownloads("en", "us");
                var device = result.Devices.Single();
                Assert.Equal(new[] { "Iris Xe Graphics", "30421", "31.0.101.4502" },
                    new[] { device.Name, device.UpdatedDriver.Id.ToString(), device.UpdatedDriver.Version });
                Assert.NotEmpty(result.Inventory.Children);
                Assert.Empty(client.DownloadProgress(result.SessionId));
                Assert.Empty(client.InstallProgress(result.SessionId));
                // An id 1000 above the scan's is taken to be unknown to the service.
                Assert.Throws<FaultException>(() => client.DownloadProgress(result.SessionId + 1000));
            }
        }
    }
}
