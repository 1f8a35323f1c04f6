using System;
using System.IO;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Monitoring;
using NorneNex.PLMSCOMPerformanceAccessor;
using PLDBSERVICELOGCOMPONENTLib;
using Xunit;

namespace NorneNex.Tests
{
    public class PerformanceAccessorTests
    {
        /// <summary>
        /// Fixed in UTC so that sample times and the window do not depend on when the test runs.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);

        private static CPLMSCOMPerformanceAccessor Accessor(string serverName, TextWriter log = null)
        {
            // The window is T0 to T0 plus one hour; the time tests show that both ends are
            // included.
            CPLMSCOMPerformanceAccessor accessor = new CPLMSCOMPerformanceAccessor { ServerName = serverName, TimeStart = T0, TimeEnd = T0.AddHours(1) };
            if (log != null)
            {
                accessor.Log = new PLDBServiceLog(log);
            }
            return accessor;
        }

        private static void Sample(MonitoringObject monitoringObject, string counterName, double value, DateTime timeSampled)
        {
            monitoringObject.InsertCustomMonitoringPerformanceData(new CustomMonitoringPerformanceData("Probe", counterName, value) { InstanceName = "", TimeSampled = timeSampled });
        }

        /// <summary>
        /// The collection's indexer gives object, so each item is cast to its interface.
        /// </summary>
        private static IPLMSCOMMetrics Metric(IPLMSCOMMetricsCollection metrics, int index)
        {
            return (IPLMSCOMMetrics)metrics[index];
        }

        private sealed class GroupAccessor : CPLMSCOMPerformanceAccessor
        {
            /// <summary>
            /// Reads the accessor's protected group so a test can check whether that group is still
            /// connected after a reopen or a close.
            /// </summary>
            public ManagementGroup Group { get { return m_ManagementGroup; } }
        }

        [Fact]
        public void OpenConnection_AsCurrentIdentityAndWithAccount_UntilClosed()
        {
            using ProbeServer server = new ProbeServer("accessor-open");
            GroupAccessor accessor = new GroupAccessor { ServerName = "accessor-open" };
            accessor.OpenConnection();
            // A fresh server has no counters, so the collection is empty rather than an error.
            Assert.Equal(0, accessor.GetMetricsCollection().Count);
            ManagementGroup first = accessor.Group;

            // The account's user name is upper case here and lower case in the failure test;
            // Authenticate compares user and domain ignoring case, so only the password decides
            // there.
            accessor.UserName = "PROBEUSER";
            accessor.Domain = "CORP";
            accessor.Password = "secret";
            accessor.OpenConnection();
            Assert.Equal(0, accessor.GetPerfDataCollection().Count);
            // Opening again with an account leaves the first group disconnected.
            Assert.False(first.IsConnected);
            ManagementGroup second = accessor.Group;
            accessor.CloseConnection();
            Assert.False(second.IsConnected);
            // After CloseConnection a Get call throws NullReferenceException rather than
            // ServerDisconnectedException.
            Assert.Throws<NullReferenceException>(() => accessor.GetMetricsCollection());
        }

        [Fact]
        public void OpenConnection_ThrowsAndLogs_ForUnknownServerAndWrongPassword()
        {
            using ProbeServer server = new ProbeServer("accessor-open-fail");
            StringWriter log = new StringWriter();
            CPLMSCOMPerformanceAccessor accessor = Accessor("nothing-runs-here", log);
            // No server runs under this name, so ManagementServer.Find throws; the accessor logs
            // the failure with the exception's full type name and still lets the exception
            // through.
            Assert.Throws<ServiceNotRunningException>(() => accessor.OpenConnection());
            Assert.Contains("OpenConnection: Failed to open connection: " + typeof(ServiceNotRunningException).FullName, log.ToString());

            // The same writer is reused, so the second Contains searches the lines of both failed
            // openings.
            accessor = Accessor("accessor-open-fail", log);
            accessor.UserName = "probeuser";
            accessor.Domain = "CORP";
            accessor.Password = "wrong";
            Assert.Throws<UnauthorizedAccessMonitoringException>(() => accessor.OpenConnection());
            Assert.Contains("OpenConnection: Failed to open connection: " + typeof(UnauthorizedAccessMonitoringException).FullName, log.ToString());
        }

        [Fact]
        public void GetMetricsCollection_CopiesEachMatchingCounterOfEachMatchingClass()
        {
            using ProbeServer server = new ProbeServer("accessor-metrics");
            // 2026-03-01 10:20:00 is T0 plus 20 minutes, inside the window. The SLAON object's
            // first counter is made here, so it comes first in the collection.
            Assert.True(server.ConnectedScomi().PassPerformanceData("Probe", "Site A", "Response time", 2.5, 2026, 3, 1, 10, 20, 0));
            MonitoringPerformanceData idle = server.Server.AddCounter(server.Probe, "Probe", "Idle", "");
            Sample(server.Other, "Response time", 9, T0);
            CPLMSCOMPerformanceAccessor accessor = Accessor("accessor-metrics");
            // Lower case still matches the class name, since criteria ignore case. This leaves out
            // the other object's class, so two counters remain: Response time and Idle.
            accessor.MonitoringClassCriteria = "Name = 'nornenex.slaon.base.slaonservice'";
            accessor.OpenConnection();

            IPLMSCOMMetricsCollection metrics = accessor.GetMetricsCollection();
            Assert.Equal(2, metrics.Count);
            IPLMSCOMMetrics sampled = Metric(metrics, 0);
            Assert.Equal(("Probe", "Response time", "Site A", 2.5), (sampled.ObjectName, sampled.CounterName, sampled.InstanceName, sampled.LastSampledValue));
            Assert.Equal(("SLAONService", "SLAON on probe1", "probe1.corp"), (sampled.MonitoringObjectName, sampled.MonitoringObjectDisplayName, sampled.MonitoringObjectPath));
            Assert.Equal(idle.MonitoringClassId, sampled.MonitoringClassId);
            Assert.Equal(idle.MonitoringObjectId, sampled.MonitoringObjectId);
            IPLMSCOMMetrics unsampled = Metric(metrics, 1);
            Assert.Equal(idle.Id, unsampled.Id);
            Assert.Equal(1e+308, unsampled.LastSampledValue);
            Assert.Equal(Guid.Empty, unsampled.LearningMonitoringRuleId);

            accessor.MonitoringClassCriteria = "Name LIKE '%'";
            // Every class now matches. The probe's Response time counter has instance "Site A" and
            // fails InstanceName = '', while the other object's counter has an empty instance and
            // matches, so the one result carries that object's 9.
            accessor.MonitoringPerformanceDataCriteria = "CounterName LIKE 'resp%' AND InstanceName = ''";
            metrics = accessor.GetMetricsCollection();
            Assert.Equal(1, metrics.Count);
            Assert.Equal(9, Metric(metrics, 0).LastSampledValue);
        }

        [Fact]
        public void GetMetricsCollection_FilteredByTime_KeepsCountersWithASampleInTheWindow()
        {
            using ProbeServer server = new ProbeServer("accessor-metrics-time");
            // Exactly at the window's end, so it counts as inside.
            Sample(server.Probe, "At window end", 1, T0.AddHours(1));
            // One second before T0, so it is outside the window.
            Sample(server.Probe, "Before window", 2, T0.AddSeconds(-1));
            server.Server.AddCounter(server.Probe, "Probe", "Idle", "");
            CPLMSCOMPerformanceAccessor accessor = Accessor("accessor-metrics-time");
            accessor.OpenConnection();
            // Without the time filter, all three counters are returned, including the one with no
            // sample.
            Assert.Equal(3, accessor.GetMetricsCollection().Count);

            // With the filter, only the counter with a sample between T0 and T0 plus one hour
            // remains; the sample-less Idle counter and the one sampled before the window drop
            // out.
            accessor.IsFilterMetricsCollectionByTime = true;
            IPLMSCOMMetricsCollection metrics = accessor.GetMetricsCollection();
            Assert.Equal("At window end", Metric(metrics, 0).CounterName);
            Assert.Equal(1, metrics.Count);
        }

        [Fact]
        public void GetCalls_Throw_ForNoMatchingClassAndMalformedCriteria()
        {
            using ProbeServer server = new ProbeServer("accessor-criteria");
            CPLMSCOMPerformanceAccessor accessor = Accessor("accessor-criteria");
            accessor.OpenConnection();
            accessor.MonitoringClassCriteria = "Name = 'Missing.Class'";
            // A class criteria that matches no class makes both Get calls throw
            // ApplicationException rather than return empty collections.
            Assert.Throws<ApplicationException>(() => accessor.GetMetricsCollection());
            Assert.Throws<ApplicationException>(() => accessor.GetPerfDataCollection());

            // "~" is not an operator the criteria parser knows, so building the criteria throws
            // ArgumentException.
            accessor.MonitoringClassCriteria = "Name ~ 'x'";
            Assert.Throws<ArgumentException>(() => accessor.GetMetricsCollection());
            accessor.MonitoringClassCriteria = "Name LIKE '%'";
            // After the first clause, the next one must start with AND; "OR 1" does not match the
            // clause pattern, so ArgumentException follows.
            accessor.MonitoringPerformanceDataCriteria = "CounterName LIKE '%' OR 1 = 1";
            Assert.Throws<ArgumentException>(() => accessor.GetPerfDataCollection());
        }

        [Fact]
        public void GetPerfDataCollection_GivesEachSampleInTheWindowInOrder()
        {
            using ProbeServer server = new ProbeServer("accessor-samples");
            // Taken before inserting, to bound each sample's TimeAdded below.
            DateTime before = DateTime.UtcNow;
            // Inserted out of time order, with one sample a second before the window and one a
            // second after it. The Response time counter is made here, before Hits, so all of its
            // samples come first.
            Sample(server.Probe, "Response time", 2, T0.AddMinutes(40));
            Sample(server.Probe, "Response time", 1, T0);
            Sample(server.Probe, "Response time", 0, T0.AddSeconds(-1));
            Sample(server.Probe, "Response time", 3, T0.AddHours(1).AddSeconds(1));
            Sample(server.Probe, "Hits", 5, T0.AddMinutes(20));
            CPLMSCOMPerformanceAccessor accessor = Accessor("accessor-samples");
            accessor.MonitoringClassCriteria = "Name = 'NorneNex.SLAON.Base.SLAONService'";
            accessor.OpenConnection();

            IPLMSCOMPerfDataCollection samples = accessor.GetPerfDataCollection();
            Assert.Equal(3, samples.Count);
            // Within a counter, samples come in time-sampled order, and counters in the order they
            // were made. This puts Hits at T0 plus 20 minutes after Response time at T0 plus 40
            // minutes.
            IPLMSCOMPerfDataValue first = (IPLMSCOMPerfDataValue)samples[0], second = (IPLMSCOMPerfDataValue)samples[1], hits = (IPLMSCOMPerfDataValue)samples[2];
            Assert.Equal((1.0, T0), (first.SampleValue, first.TimeSampled));
            Assert.Equal((2.0, T0.AddMinutes(40)), (second.SampleValue, second.TimeSampled));
            Assert.Equal((5.0, T0.AddMinutes(20)), (hits.SampleValue, hits.TimeSampled));
            Assert.Equal(first.MonitoringPerformanceDataId, second.MonitoringPerformanceDataId);
            // Each counter takes the next number from its server, so two counters never share an
            // id, while all samples of one counter carry that counter's id.
            Assert.NotEqual(first.MonitoringPerformanceDataId, hits.MonitoringPerformanceDataId);
            // TimeAdded is the time of insertion, not the sample's own time.
            Assert.InRange(first.TimeAdded, before, DateTime.UtcNow);
        }

        [Fact]
        public void Log_ReceivesEveryCallsLines_WithMaskAndLevel()
        {
            using ProbeServer server = new ProbeServer("accessor-log");
            Sample(server.Probe, "Hits", 5, T0);
            StringWriter log = new StringWriter();
            CPLMSCOMPerformanceAccessor accessor = Accessor("accessor-log", log);
            // Assigning Log writes exactly one line, with mask 2 and level 1, before any call is
            // made.
            Assert.Equal("[mask 2, level 1] Logging is enabled" + Environment.NewLine, log.ToString());

            accessor.OpenConnection();
            accessor.GetPerfDataCollection();
            accessor.CloseConnection();
            string written = log.ToString();
            Assert.Contains("[mask 1, level 1] CPLMSCOMPerformanceAccessor::OpenConnection: Succeeded to open connection with MOM", written);
            // Exactly one sample, Hits at T0, lies in the window, hence size 1; each sample's
            // value is logged at level 3, the other lines at level 1.
            Assert.Contains("[mask 1, level 1] CPLMSCOMPerformanceAccessor::GetPerfDataCollection: DataValues coll size: 1", written);
            Assert.Contains("[mask 1, level 3] CPLMSCOMPerformanceAccessor::GetPerfDataCollection: SampleValue: 5", written);
            Assert.Contains("[mask 1, level 1] CPLMSCOMPerformanceAccessor::CloseConnection: Closing connection with MOM", written);
        }
    }
}
