// A caller of both libraries, run against the stand-ins in stubs/: it plays the host's part by
// starting a stand-in management server, writes the probe's samples and an event through
// SCOMIClass, and reads them back through CPLMSCOMPerformanceAccessor.
using System;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using NorneNex.PLMSCOMPerformanceAccessor;
using PLDBSERVICELOGCOMPONENTLib;
using SCOMIintegration;

ManagementServer server = new ManagementServer("sdk.example", "Example Group", "6.1.7221.0", "EXAMPLE-PRODUCT-ID");
// The object added next is this class's only object, and the accessor's class criteria near the
// end selects this class by Name.
MonitoringClass probeClass = server.AddClass("NorneNex.SLAON.Base.SLAONService", "SLAON Service", "The NorneNex probe's service");
server.AddObject(probeClass, "SLAONService", "SLAON Service on probe1", "probe1.example");
// A second class with no display name; the criteria at the end leaves it out.
server.AddClass("Microsoft.Windows.Computer", null, "A Windows computer");
// Until Start the name is not registered, so every connection attempt before it throws
// ServiceNotRunningException.
server.Start();

SCOMIClass scomi = new SCOMIClass();
scomi.SDKServerName = "sdk.example";
scomi.AgentManagedComputer = "PROBE1.example";
// The arguments are evaluated before Show runs, so LastErrorText is read after the call it reports
// on.
void Show(string call, object result) => Console.WriteLine(call + ": " + result + " | " + scomi.LastErrorText);

Show("Connect", scomi.Connect());
Show("GetManagementGroupInfo", scomi.GetManagementGroupInfo());
Show("CheckNornenexMonitoringObject", scomi.CheckNornenexMonitoringObject());
DateTime now = DateTime.UtcNow;
// Drops the sub-second part, since the calls take whole seconds, then goes back ten minutes:
// 12:34:56.789 becomes 12:24:56.
DateTime sampled = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddMinutes(-10);
// The three strings go to object name, instance name and counter name, in that order, as the
// tests' reading of a passed sample shows.
Show("PassPerformanceData", scomi.PassPerformanceData("Probe", "Site A", "Response time", 1.5, sampled.Year, sampled.Month, sampled.Day, sampled.Hour, sampled.Minute, sampled.Second));
for (int i = 1; i <= 2; i++)
{
    // Samples one and two minutes after the first, with values 2.5 and 3.5, so the last sample
    // added also has the latest time sampled.
    DateTime t = sampled.AddMinutes(i);
    Show("AddPerformanceDataToCollection", scomi.AddPerformanceDataToCollection("Probe", "Site A", "Response time", 1.5 + i, t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second));
}
Show("PassPerformanceDataCollection", scomi.PassPerformanceDataCollection());
scomi.FreePerformanceDataCollection();
Show("PassCustomMonitoringEvent", scomi.PassCustomMonitoringEvent(2, "mediaCommandService", "Application", 4711, "Probe restarted", "probe1.example", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second));
IPLMSCOMMonitoringClassCollection classes = scomi.GetMonitoringClassCollection();
Show("GetMonitoringClassCollection", classes.Count);
for (int i = 0; i < classes.Count; i++)
{
    IPLMSCOMMonitoringClassObject monitoringClass = (IPLMSCOMMonitoringClassObject)classes[i];
    Console.WriteLine("  class " + monitoringClass.Name + " | " + monitoringClass.DisplayName + " | " + monitoringClass.Description);
}

CPLMSCOMPerformanceAccessor accessor = new CPLMSCOMPerformanceAccessor();
// Assigning Log at once writes a line saying that logging is enabled, so it is set before the
// calls whose lines should appear.
accessor.Log = new PLDBServiceLog(Console.Out);
accessor.ServerName = "sdk.example";
// Criteria compare names ignoring case.
accessor.MonitoringClassCriteria = "Name = 'NorneNex.SLAON.Base.SLAONService'";
// The Get calls need an open connection; after CloseConnection they throw.
accessor.OpenConnection();
IPLMSCOMMetricsCollection metrics = accessor.GetMetricsCollection();
for (int i = 0; i < metrics.Count; i++)
{
    IPLMSCOMMetrics metric = (IPLMSCOMMetrics)metrics[i];
    Console.WriteLine("counter " + metric.ObjectName + "/" + metric.CounterName + "/" + metric.InstanceName + " on " + metric.MonitoringObjectPath + ", last value " + metric.LastSampledValue);
}
IPLMSCOMPerfDataCollection samples = accessor.GetPerfDataCollection();
for (int i = 0; i < samples.Count; i++)
{
    IPLMSCOMPerfDataValue sample = (IPLMSCOMPerfDataValue)samples[i];
    Console.WriteLine("sample of counter " + sample.MonitoringPerformanceDataId + ": " + sample.SampleValue + " sampled " + sample.TimeSampled + ", added " + sample.TimeAdded);
}
// Closing comes first; stopping the server sets its run number to zero, which leaves any group
// still connected to it disconnected.
accessor.CloseConnection();
server.Stop();
