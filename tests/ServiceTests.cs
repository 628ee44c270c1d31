using System;
using System.Reflection;
using Dalrania.MediaCenter.Remoting;
using Dalrania.MediaCenter.Service;
using Dalrania.Stubs;
using Xunit;

namespace Dalrania.Tests
{
    /// <summary>The support service, started in this process as mono-service starts it.</summary>
    public static class ServiceHost
    {
        public static readonly MediaCenterSupportService Service;

        static ServiceHost()
        {
            Sandbox.Ensure();
            Service = new MediaCenterSupportService();
            typeof(MediaCenterSupportService).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Service, new object[] { new string[0] });
        }

        public static void Ensure() { }
    }

    [Collection("Service")]
    public class ServiceTests
    {
        [Fact]
        public void StartedServersAnswerThroughTheRemotingClients()
        {
            ServiceHost.Ensure();
            Guid upgradeCode = Guid.NewGuid();
            Setup.RecordInstalled(upgradeCode, Guid.NewGuid(), "Installed Product", "2.0.0");
            Assert.True(RegisteredProducts.IsServiceAvailable);
            Assert.True(RegisteredProducts.IsProductInstalled(upgradeCode));
            Assert.False(RegisteredProducts.IsProductInstalled(Guid.NewGuid()));
            Assert.True(LocalMachineRegistryWriter.IsServiceAvailable);
        }
    }
}
