/*
 * xUnit tests that drive SCOMIClass against a ProbeServer started fresh for each test under its
 * own name and stopped when the `using` scope ends. Each test checks the bool that a SCOMIClass
 * call returns and the text it leaves in LastErrorText, then reads back what reached the server's
 * probe object. Connect must come before any other call, and CheckNornenexMonitoringObject must
 * succeed before data or events can be passed. ConnectedScomi does both steps for the tests that
 * need them.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.EnterpriseManagement.Monitoring;
using SCOMIintegration;
using Xunit;

namespace NorneNex.Tests
{
    public class SCOMIClassTests
    {
        /// <summary>
        /// Looks up the probe object's counters by a criteria string on CounterName. Assert.Single
        /// requires exactly one match, so repeated samples for one counter must collect under a
        /// single counter entry.
        /// </summary>
        private static MonitoringPerformanceData ProbeCounter(ProbeServer server, string counterName)
        {
            ReadOnlyCollection<MonitoringPerformanceData> counters = server.Probe.GetMonitoringPerformanceData(new MonitoringPerformanceDataCriteria("CounterName = '" + counterName + "'"));
            Assert.Single(counters);
            return counters[0];
        }

        [Fact]
        public void Connect_AsCurrentIdentityAndWithAccount()
        {
            using ProbeServer server = new ProbeServer("scomi-connect");
            // The server was started as "scomi-connect", so this upper-case name shows that the
            // server name is matched without regard to case. No account is set, so the connection
            // uses the current identity.
            SCOMIClass scomi = new SCOMIClass { SDKServerName = "SCOMI-CONNECT" };
            Assert.True(scomi.Connect(), scomi.LastErrorText);
            Assert.True(scomi.IsConnected());

            // The domain "corp" matches the account's "CORP", so the domain is also compared
            // without regard to case.
            scomi = new SCOMIClass { SDKServerName = "scomi-connect", UserName = "probeuser", UserDomain = "corp", UserPassword = "secret" };
            Assert.True(scomi.Connect(), scomi.LastErrorText);
            // A successful Connect leaves this exact text, not an empty string.
            Assert.Equal("Connection succeeded.", scomi.LastErrorText);
        }

        [Fact]
        public void Connect_FailsWithReason_ForUnknownServerAndWrongPassword()
        {
            using ProbeServer server = new ProbeServer("scomi-connect-fail");
            // No server runs under this name, so Connect fails and the failure text carries the
            // name that was tried.
            SCOMIClass scomi = new SCOMIClass { SDKServerName = "nothing-runs-here" };
            Assert.False(scomi.Connect());
            Assert.Contains("nothing-runs-here", scomi.LastErrorText);
            Assert.False(scomi.IsConnected());

            // The account is correct but the password is not. The failure is reported with a
            // distinct leading phrase.
            scomi = new SCOMIClass { SDKServerName = "scomi-connect-fail", UserName = "probeuser", UserDomain = "CORP", UserPassword = "wrong" };
            Assert.False(scomi.Connect());
            Assert.StartsWith("Unauthorized Access.", scomi.LastErrorText);
        }

        [Fact]
        public void Reconnect_FailsWhileServerIsDown_AndSucceedsOnceItRuns()
        {
            using ProbeServer server = new ProbeServer("scomi-reconnect");
            // Reconnect on a live connection succeeds without reconnecting and reports that it is
            // already connected.
            SCOMIClass scomi = server.ConnectedScomi();
            Assert.True(scomi.Reconnect());
            Assert.Equal("Already connected.", scomi.LastErrorText);

            // Stopping the server drops the connection. Reconnect then fails while the server is
            // down.
            server.Server.Stop();
            Assert.False(scomi.IsConnected());
            Assert.False(scomi.Reconnect());
            server.Server.Start();
            // Restarting the server does not restore the old connection by itself; only the
            // Reconnect call below does.
            Assert.False(scomi.IsConnected());
            Assert.True(scomi.Reconnect(), scomi.LastErrorText);
            Assert.True(scomi.IsConnected());
            // A SCOMIClass with no server name and no earlier connection cannot reconnect.
            Assert.False(new SCOMIClass().Reconnect());
        }

        [Fact]
        public void GetManagementGroupInfo_GivesNameVersionAndProductId_OnlyAfterConnect()
        {
            using ProbeServer server = new ProbeServer("scomi-info");
            SCOMIClass scomi = new SCOMIClass { SDKServerName = "scomi-info" };
            // Returns false until Connect has created the management group.
            Assert.False(scomi.GetManagementGroupInfo());
            Assert.True(scomi.Connect());
            Assert.True(scomi.GetManagementGroupInfo());
            // The expected values follow from ProbeServer's constructor: "Group of " plus the
            // name, version "7.1.0" and "PID-" plus the name.
            Assert.Contains("Management Group Name: Group of scomi-info", scomi.LastErrorText);
            Assert.Contains("Management Group Version: 7.1.0", scomi.LastErrorText);
            Assert.Contains("Product ID: PID-scomi-info", scomi.LastErrorText);
        }

        [Fact]
        public void CheckNornenexMonitoringObject_MatchesPathIgnoringCase()
        {
            using ProbeServer server = new ProbeServer("scomi-check");
            // "PROBE1.Corp" still finds the probe object whose path is "probe1.corp".
            SCOMIClass scomi = new SCOMIClass { SDKServerName = "scomi-check", AgentManagedComputer = "PROBE1.Corp" };
            Assert.True(scomi.Connect());
            Assert.True(scomi.CheckNornenexMonitoringObject(), scomi.LastErrorText);

            // host2.corp has an object, but only of the other class, so the lookup fails.
            scomi.AgentManagedComputer = "host2.corp";
            Assert.False(scomi.CheckNornenexMonitoringObject());
            Assert.Equal("Expected NorneNex Probe monitoring object for agent-managed computer.", scomi.LastErrorText);
            // After the failed lookup, passing data also fails. The LIKE '%' query then shows that
            // no counter was written to the probe.
            Assert.False(scomi.PassPerformanceData("Probe", "", "Response time", 1, 2026, 3, 1, 10, 20, 30));
            Assert.Empty(server.Probe.GetMonitoringPerformanceData(new MonitoringPerformanceDataCriteria("CounterName LIKE '%'")));
        }

        [Fact]
        public void CheckNornenexMonitoringObject_FailsWhenTheClassIsMissing()
        {
            using ProbeServer server = new ProbeServer("scomi-check-noclass", withProbeClass: false);
            SCOMIClass scomi = new SCOMIClass { SDKServerName = "scomi-check-noclass", AgentManagedComputer = "host2.corp" };
            Assert.True(scomi.Connect());
            Assert.False(scomi.CheckNornenexMonitoringObject());
            Assert.Equal("Expected one NorneNex Probe monitoring class.", scomi.LastErrorText);
        }

        [Fact]
        public void PassPerformanceData_LandsOnTheProbeObjectsCounter()
        {
            using ProbeServer server = new ProbeServer("scomi-pass");
            SCOMIClass scomi = server.ConnectedScomi();
            // The last six arguments are year, month, day, hour, minute and second, and they
            // become the sample time 2026-03-01 10:20:30.
            Assert.True(scomi.PassPerformanceData("Probe", "Site A", "Response time", 2.5, 2026, 3, 1, 10, 20, 30), scomi.LastErrorText);

            MonitoringPerformanceData counter = ProbeCounter(server, "Response time");
            // The first argument becomes the counter's object name and the second its instance
            // name.
            Assert.Equal("Probe", counter.ObjectName);
            Assert.Equal("Site A", counter.InstanceName);
            MonitoringPerformanceDataValue sample = Assert.Single(counter.GetValues(DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(2.5, sample.SampleValue);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 20, 30), sample.TimeSampled);
        }

        [Fact]
        public void PassPerformanceData_FailsBeforeConnect_AndForAnInvalidDate()
        {
            using ProbeServer server = new ProbeServer("scomi-pass-fail");
            // Without Connect, the call fails with the text about the missing management group.
            SCOMIClass scomi = new SCOMIClass();
            Assert.False(scomi.PassPerformanceData("Probe", "", "Response time", 1, 2026, 3, 1, 10, 20, 30));
            Assert.Equal("ManagementGroup object has not been created.", scomi.LastErrorText);

            scomi = server.ConnectedScomi();
            // Month 13 is not a valid date, so building the time throws. The exception is caught,
            // reported as text and the call returns false, and nothing is written.
            Assert.False(scomi.PassPerformanceData("Probe", "", "Response time", 1, 2026, 13, 1, 10, 20, 30));
            Assert.StartsWith("Exeption in PassPerformanceData().", scomi.LastErrorText);
            Assert.Empty(server.Probe.GetMonitoringPerformanceData(new MonitoringPerformanceDataCriteria("CounterName LIKE '%'")));
        }

        [Fact]
        public void PerformanceDataCollection_SendsTheBatchUntilFreed()
        {
            using ProbeServer server = new ProbeServer("scomi-batch");
            SCOMIClass scomi = server.ConnectedScomi();
            // Adds two samples at 10:00:00 and 10:01:00. The third sample, on 30 February, is
            // rejected with false and is not added to the batch.
            Assert.True(scomi.AddPerformanceDataToCollection("Probe", "", "Hits", 1, 2026, 3, 1, 10, 0, 0));
            Assert.True(scomi.AddPerformanceDataToCollection("Probe", "", "Hits", 2, 2026, 3, 1, 10, 1, 0));
            Assert.False(scomi.AddPerformanceDataToCollection("Probe", "", "Hits", 3, 2026, 2, 30, 10, 2, 0));

            // Sends both queued samples. LastSampledValue is 2 because the 10:01 sample is the
            // later one.
            Assert.True(scomi.PassPerformanceDataCollection(), scomi.LastErrorText);
            MonitoringPerformanceData counter = ProbeCounter(server, "Hits");
            Assert.Equal(2, counter.GetValues(DateTime.MinValue, DateTime.MaxValue).Count);
            Assert.Equal(2, counter.LastSampledValue);

            // Passing again sends the same two samples once more, which makes four, so passing
            // does not empty the batch.
            Assert.True(scomi.PassPerformanceDataCollection());
            Assert.Equal(4, counter.GetValues(DateTime.MinValue, DateTime.MaxValue).Count);
            // Once the batch is freed, passing it still returns true but adds nothing.
            scomi.FreePerformanceDataCollection();
            Assert.True(scomi.PassPerformanceDataCollection());
            Assert.Equal(4, counter.GetValues(DateTime.MinValue, DateTime.MaxValue).Count);
        }

        [Fact]
        public void PassCustomMonitoringEvent_LandsOnTheProbeObject()
        {
            using ProbeServer server = new ProbeServer("scomi-event");
            SCOMIClass scomi = server.ConnectedScomi();
            // Arguments in order: level, source, channel, event number, message, logging computer,
            // then year through second for the time generated.
            Assert.True(scomi.PassCustomMonitoringEvent(3, "alertSchedulerService", "Application", 4711, "Probe failed", "probe1.corp", 2026, 3, 1, 10, 20, 30), scomi.LastErrorText);

            CustomMonitoringEvent monitoringEvent = Assert.Single(server.Server.GetEvents(server.Probe));
            Assert.Equal(3, monitoringEvent.LevelId);
            Assert.Equal("alertSchedulerService", monitoringEvent.Source);
            Assert.Equal(4711, monitoringEvent.EventNumber);
            Assert.Equal("Application", monitoringEvent.Channel);
            Assert.Equal("Probe failed", monitoringEvent.Message.Text);
            Assert.Equal("probe1.corp", monitoringEvent.LoggingComputer);
            Assert.Equal(new DateTime(2026, 3, 1, 10, 20, 30), monitoringEvent.TimeGenerated);
            // The event is attached only to the probe object; the other object receives none.
            Assert.Empty(server.Server.GetEvents(server.Other));
        }

        [Fact]
        public void GetMonitoringClassCollection_ListsEveryClass_AndNullBeforeConnect()
        {
            using ProbeServer server = new ProbeServer("scomi-classes");
            SCOMIClass scomi = new SCOMIClass { SDKServerName = "scomi-classes" };
            // Before Connect, the method returns null rather than an empty collection.
            Assert.Null(scomi.GetMonitoringClassCollection());
            Assert.Equal("ManagementGroup object has not been created.", scomi.LastErrorText);

            Assert.True(scomi.Connect());
            IPLMSCOMMonitoringClassCollection classes = scomi.GetMonitoringClassCollection();
            // Both classes come back in the order ProbeServer added them.
            Assert.Equal(2, classes.Count);
            IPLMSCOMMonitoringClassObject probe = (IPLMSCOMMonitoringClassObject)classes[0];
            Assert.Equal(("NorneNex.SLAON.Base.SLAONService", "SLAON Service", "Probe service"), (probe.Name, probe.DisplayName, probe.Description));
            IPLMSCOMMonitoringClassObject other = (IPLMSCOMMonitoringClassObject)classes[1];
            // This class was added with a null display name, and it comes back with its name as
            // the display name.
            Assert.Equal(("Other.Computer", "Other.Computer", "Another class"), (other.Name, other.DisplayName, other.Description));
        }
    }
}
