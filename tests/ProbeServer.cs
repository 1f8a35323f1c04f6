using System;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Monitoring;
using SCOMIintegration;
using Xunit;

namespace NorneNex.Tests
{
    /// <summary>
    /// A running stand-in server, named by the test, with the probe's class and its object on
    /// probe1.corp, one more class with an object, and the account CORP\probeuser / secret.
    /// </summary>
    internal sealed class ProbeServer : IDisposable
    {
        public readonly ManagementServer Server;
        public readonly MonitoringObject Probe;
        public readonly MonitoringObject Other;

        public ProbeServer(string serverName, bool withProbeClass = true)
        {
            Server = new ManagementServer(serverName, "Group of " + serverName, "7.1.0", "PID-" + serverName, "CORP", "probeuser", "secret");
            if (withProbeClass)
            {
                Probe = Server.AddObject(Server.AddClass("NorneNex.SLAON.Base.SLAONService", "SLAON Service", "Probe service"), "SLAONService", "SLAON on probe1", "probe1.corp");
            }
            Other = Server.AddObject(Server.AddClass("Other.Computer", null, "Another class"), "Computer", "Computer 2", "host2.corp");
            Server.Start();
        }

        /// <summary>
        /// A SCOMIClass for probe1.corp, connected and with the probe object looked up.
        /// </summary>
        public SCOMIClass ConnectedScomi()
        {
            SCOMIClass scomi = new SCOMIClass { SDKServerName = Server.ServerName, AgentManagedComputer = "probe1.corp" };
            Assert.True(scomi.Connect(), scomi.LastErrorText);
            Assert.True(scomi.CheckNornenexMonitoringObject(), scomi.LastErrorText);
            return scomi;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
