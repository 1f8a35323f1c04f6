/*
 * Connects to a management group through the Microsoft.EnterpriseManagement SDK and copies its
 * performance data into this document's own collection types. Callers set ServerName and, if
 * needed, UserName, Domain and Password, then call OpenConnection. After that they adjust the
 * criteria strings and the TimeStart/TimeEnd window, and call GetMetricsCollection or
 * GetPerfDataCollection. Both getters walk every class matching the class criteria, then every
 * object of each class, then each performance entry matching the data criteria. The open group is
 * state shared by all methods. Each method logs its steps through its own helper when a log object
 * has been set through Log.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Monitoring;
using System.Security;

using PLDBSERVICELOGCOMPONENTLib;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public class CPLMSCOMPerformanceAccessor : IPLMSCOMPerformanceAccessor
    {
        /// <summary>
        /// Stays null until the Log setter runs. While it is null, every helper write in this class
        /// does nothing.
        /// </summary>
        protected IPLDBServiceLog4 m_pIPLDBServiceLog4;
        protected string m_strUserName;
        protected string m_strPassword;
        protected string m_strDomain;
        protected string m_strServerName;
        /// <summary>
        /// Passed to MonitoringClassCriteria unchanged. The constructor's default selects classes
        /// by a match-all LIKE pattern.
        /// </summary>
        protected string m_strMonitoringClassCriteria;
        /// <summary>
        /// TimeStart and TimeEnd are treated as local times and are converted to UTC right before
        /// each SDK query.
        /// </summary>
        protected DateTime m_dtTimeStart;
        protected DateTime m_dtTimeEnd;
        /// <summary>
        /// When true, only GetMetricsCollection uses it: entries with no value inside the time
        /// window are left out.
        /// </summary>
        protected bool m_boolIsFilterMetricsCollectionByTime;
        /// <summary>
        /// Null before a successful OpenConnection and after CloseConnection. A getter called in
        /// that state throws NullReferenceException, which its catch block logs and rethrows.
        /// </summary>
        protected Microsoft.EnterpriseManagement.ManagementGroup m_ManagementGroup;
        protected string m_strMonitoringPerformanceDataCriteria;
        public CPLMSCOMPerformanceAccessor()
        {
            m_strServerName = "";
            m_strUserName = "";
            m_strPassword = "";
            m_strDomain = "";
            // The default window is the 24 hours ending at construction; for example, an object
            // built at 10:00 covers 10:00 the day before through 10:00. It does not move forward
            // by itself.
            TimeStart = System.DateTime.Now - new TimeSpan(24, 0, 0);
            TimeEnd = System.DateTime.Now;
            IsFilterMetricsCollectionByTime = false;
            // Both criteria start as match-all patterns, so the getters return everything until a
            // caller narrows them.
            MonitoringClassCriteria = "Name LIKE '%'";
            MonitoringPerformanceDataCriteria = "CounterName LIKE '%'";
        }
        public IPLMSCOMMetricsCollection GetMetricsCollection()
        {
            // Mask 1 and level 1 are used for every line of this method unless an overload gives
            // another level. The function name becomes each message's prefix.
            CPLDBServiceLogHelper logHelper = new CPLDBServiceLogHelper(this.m_pIPLDBServiceLog4, 0x00000001, 0x0000000001, "CPLMSCOMPerformanceAccessor::GetMetricsCollection");
            IPLMSCOMMetricsCollection pIPLMSCOMMetricsCollection = null;

            try
            {
                logHelper.WriteLine("Getting metrics collection...");
                logHelper.WriteLine("Filter criterias: ");
                logHelper.WriteLine("IsFilterMetricsCollectionByTime: " + (IsFilterMetricsCollectionByTime == true ? "TRUE" : "FALSE"));
                logHelper.WriteLine("TimeStart: " + TimeStart);
                logHelper.WriteLine("TimeEnd: " + TimeEnd);
                logHelper.WriteLine("Monitoring class criteria: " + MonitoringClassCriteria);

                ReadOnlyCollection<MonitoringClass> monitoringClasses;
                // The SDK parses the criteria string here. A string it rejects raises an exception
                // that the catch block logs and rethrows.
                MonitoringClassCriteria monitoringClassCriteria = new MonitoringClassCriteria(MonitoringClassCriteria);
                monitoringClasses = m_ManagementGroup.GetMonitoringClasses(monitoringClassCriteria);
                // Finding no class is treated as an error, not as an empty result, so callers
                // never get an empty collection for a criteria that matches nothing.
                if (monitoringClasses.Count == 0)
                {
                    throw new ApplicationException("Failed to find monitoring class for criteria: " + MonitoringClassCriteria);
                }

                logHelper.WriteLine("Number of monitoring classes: " + monitoringClasses.Count);
                // The collection is created only after at least one class is found. From then on,
                // objects or entries that match nothing just leave it smaller.
                pIPLMSCOMMetricsCollection = new CPLMSCOMMetricsCollection();

                // Enumerate the class's monitoring objects
                foreach (MonitoringClass monitoringClass in monitoringClasses)
                {
                    logHelper.WriteLine("Getting monitoring objects collection...");
                    ReadOnlyCollection<MonitoringObject> monitoringObjectCollection = m_ManagementGroup.GetMonitoringObjects(monitoringClass);

                    logHelper.WriteLine("Number of monitoring objects in collection: " + monitoringObjectCollection.Count);

                    // An empty object set is only logged, and the loop goes on to the next class.
                    if (monitoringObjectCollection.Count != 0)
                    {
                        foreach (MonitoringObject monitoringObject in monitoringObjectCollection)
                        {
                            // Enumerate object's performance data entries
                            logHelper.WriteLine("Monitor object: " + monitoringObject.Name);
                            logHelper.WriteLine("MonitoringPerformanceDataCriteria: " + MonitoringPerformanceDataCriteria);

                            // The criteria object is rebuilt from the same string for each
                            // monitoring object, so the data filter is the same for every object.
                            MonitoringPerformanceDataCriteria monitoringPerformanceDataCriteria = new MonitoringPerformanceDataCriteria(MonitoringPerformanceDataCriteria);
                            ReadOnlyCollection<MonitoringPerformanceData> monitoringPerformanceDataCollection = monitoringObject.GetMonitoringPerformanceData(monitoringPerformanceDataCriteria);
                            logHelper.WriteLine("Number of perf data in coll: " + monitoringPerformanceDataCollection.Count);
                            if (monitoringPerformanceDataCollection.Count != 0)
                            {
                                foreach (MonitoringPerformanceData monitoringPerformanceData in monitoringPerformanceDataCollection)
                                {
                                    logHelper.WriteLine("PerfData.Start=======");
                                    logHelper.WriteLine("CounterName: " + monitoringPerformanceData.CounterName);
                                    logHelper.WriteLine("Instance: " + monitoringPerformanceData.InstanceName);
                                    logHelper.WriteLine("ObjectName: " + monitoringPerformanceData.ObjectName);
                                    logHelper.WriteLine("ScaleLegend: " + monitoringPerformanceData.ScaleLegend);
                                    logHelper.WriteLine("ScaleFactor: " + monitoringPerformanceData.ScaleFactor);
                                    logHelper.WriteLine("Id: " + monitoringPerformanceData.Id);
                                    logHelper.WriteLine("LastSampledValue: " + monitoringPerformanceData.LastSampledValue);
                                    
                                    // Without time filtering, every entry that matches the data
                                    // criteria is added.
                                    bool boolAdd = true;
                                    if (IsFilterMetricsCollectionByTime == true)
                                    {
                                        // One successful Read is enough: it is true when at least
                                        // one value exists between the UTC-converted start and
                                        // end. The reader is then closed and disposed before the
                                        // next entry.
                                        MonitoringPerformanceDataValueReader monitoringPerformanceDataValueReader = monitoringPerformanceData.GetValueReader(TimeStart.ToUniversalTime(), TimeEnd.ToUniversalTime());
                                        boolAdd = monitoringPerformanceDataValueReader.Read();
                                        if (boolAdd == true)
                                        {
                                            logHelper.WriteLine("Metrics contains data.");
                                        }
                                        else
                                        {
                                            logHelper.WriteLine("Metrics doesn't contains data. Skipping metrics insertion into collection");
                                        }
                                        // release resources
                                        monitoringPerformanceDataValueReader.Close();
                                        monitoringPerformanceDataValueReader.Dispose();
                                    }

                                    // add performance data to coll. 
                                    if (boolAdd == true)
                                    {
                                        logHelper.WriteLine("Adding metrics into collection");
                                        CPLMSCOMMetrics pIPLMSCOMMetrics = new CPLMSCOMMetrics();
                                        pIPLMSCOMMetrics.CounterName = monitoringPerformanceData.CounterName;
                                        pIPLMSCOMMetrics.InstanceName = monitoringPerformanceData.InstanceName;
                                        pIPLMSCOMMetrics.Id = monitoringPerformanceData.Id;
                                        pIPLMSCOMMetrics.ObjectName = monitoringPerformanceData.ObjectName;
                                        pIPLMSCOMMetrics.HasSignature = monitoringPerformanceData.HasSignature;
                                        // The source value is nullable, but the target field is a
                                        // plain double. Null is stored as 1e+308, just below
                                        // double.MaxValue (about 1.797e+308).
                                        if (monitoringPerformanceData.LastSampledValue != null)
                                        {
                                            pIPLMSCOMMetrics.LastSampledValue = (double)monitoringPerformanceData.LastSampledValue;
                                        }
                                        else
                                        {
                                            pIPLMSCOMMetrics.LastSampledValue = 1e+308;
                                        }
                                        
                                        // A missing learning rule is stored as Guid.Empty, because
                                        // the target field cannot hold null.
                                        if (monitoringPerformanceData.LearningMonitoringRuleId != null)
                                        {
                                            pIPLMSCOMMetrics.LearningMonitoringRuleId = monitoringPerformanceData.LearningMonitoringRuleId.Value;
                                        }
                                        else
                                        {
                                            pIPLMSCOMMetrics.LearningMonitoringRuleId = System.Guid.Empty;
                                        }
                                        pIPLMSCOMMetrics.MonitoringClassId = monitoringPerformanceData.MonitoringClassId;
                                        pIPLMSCOMMetrics.MonitoringObjectDisplayName = monitoringPerformanceData.MonitoringObjectDisplayName;
                                        pIPLMSCOMMetrics.MonitoringObjectFullName = monitoringPerformanceData.MonitoringObjectFullName;
                                        pIPLMSCOMMetrics.MonitoringObjectId = monitoringPerformanceData.MonitoringObjectId;
                                        pIPLMSCOMMetrics.MonitoringObjectName = monitoringPerformanceData.MonitoringObjectName;
                                        pIPLMSCOMMetrics.MonitoringObjectPath = monitoringPerformanceData.MonitoringObjectPath;
                                        pIPLMSCOMMetrics.MonitoringRuleDescription = monitoringPerformanceData.MonitoringRuleDescription;
                                        pIPLMSCOMMetrics.MonitoringRuleDisplayName = monitoringPerformanceData.MonitoringRuleDisplayName;
                                        pIPLMSCOMMetrics.MonitoringRuleId = monitoringPerformanceData.MonitoringRuleId;
                                        pIPLMSCOMMetrics.ScaleFactor = monitoringPerformanceData.ScaleFactor;
                                        pIPLMSCOMMetrics.ScaleLegend = monitoringPerformanceData.ScaleLegend;

                                        // This always passes the concrete metric class, so the
                                        // cast inside Add succeeds.
                                        pIPLMSCOMMetricsCollection.Add(pIPLMSCOMMetrics);
                                    }

                                    logHelper.WriteLine("PerfData.End=======");
                                }
                            }
                            else
                            {
                                logHelper.WriteLine("Performance coll is empty for Object: " + monitoringObject.Name);
                            }
                        }
                    }
                    else
                    {
                        logHelper.WriteLine("Mon objects collection is empty");
                    }
                }
            }
            catch (Exception pException)
            {
                logHelper.WriteLine("Failed to get metrics collection: " + pException.ToString());
                throw pException;
            }

            // Reached only when no exception was thrown, so on success the result is never null.
            return pIPLMSCOMMetricsCollection;
        }
        /// <summary>
        /// Walks classes, objects and entries the same way GetMetricsCollection does, but copies
        /// every raw value inside the time window instead of one summary per entry.
        /// IsFilterMetricsCollectionByTime plays no part here. An entry with no values in the
        /// window simply adds nothing.
        /// </summary>
        public IPLMSCOMPerfDataCollection GetPerfDataCollection()
        {
            CPLDBServiceLogHelper logHelper = new CPLDBServiceLogHelper(this.m_pIPLDBServiceLog4, 0x00000001, 0x0000000001, "CPLMSCOMPerformanceAccessor::GetPerfDataCollection");
            IPLMSCOMPerfDataCollection pIPLMSCOMPerfDataCollection = null;

            try
            {
                logHelper.WriteLine("Getting perf data collection ...");
                logHelper.WriteLine("Filter criterias: ");
                logHelper.WriteLine("TimeStart: " + TimeStart);
                logHelper.WriteLine("TimeEnd: " + TimeEnd);
                logHelper.WriteLine("Monitoring class criteria: " + MonitoringClassCriteria);

                ReadOnlyCollection<MonitoringClass> monitoringClasses;
                MonitoringClassCriteria monitoringClassCriteria = new MonitoringClassCriteria(MonitoringClassCriteria);
                monitoringClasses = m_ManagementGroup.GetMonitoringClasses(monitoringClassCriteria);
                // As in GetMetricsCollection, finding no matching class throws instead of
                // returning an empty collection.
                if (monitoringClasses.Count == 0)
                {
                    throw new ApplicationException("Failed to find monitoring class: " + MonitoringClassCriteria);
                }

                pIPLMSCOMPerfDataCollection = new CPLMSCOMPerfDataCollection();

                // Enumerate the class's monitoring objects
                foreach (MonitoringClass monitoringClass in monitoringClasses)
                {
                    logHelper.WriteLine("Getting monitoring objects collection...");
                    ReadOnlyCollection<MonitoringObject> monitoringObjectCollection = m_ManagementGroup.GetMonitoringObjects(monitoringClass);

                    logHelper.WriteLine("Number of monitoring objects in collection: " + monitoringObjectCollection.Count);

                    if (monitoringObjectCollection.Count != 0)
                    {
                        foreach (MonitoringObject monitoringObject in monitoringObjectCollection)
                        {
                            // Enumerate object's performance data entries
                            logHelper.WriteLine("Monitor object: " + monitoringObject.Name);
                            logHelper.WriteLine("MonitoringPerformanceDataCriteria: " + MonitoringPerformanceDataCriteria);

                            MonitoringPerformanceDataCriteria monitoringPerformanceDataCriteria = new MonitoringPerformanceDataCriteria(MonitoringPerformanceDataCriteria);
                            ReadOnlyCollection<MonitoringPerformanceData> monitoringPerformanceDataCollection = monitoringObject.GetMonitoringPerformanceData(monitoringPerformanceDataCriteria);
                            logHelper.WriteLine("Number of perf data in coll: " + monitoringPerformanceDataCollection.Count);
                            if (monitoringPerformanceDataCollection.Count != 0)
                            {
                                foreach (MonitoringPerformanceData monitoringPerformanceData in monitoringPerformanceDataCollection)
                                {
                                    logHelper.WriteLine("PerfData.Start=======");
                                    logHelper.WriteLine("CounterName: " + monitoringPerformanceData.CounterName);
                                    logHelper.WriteLine("Instance: " + monitoringPerformanceData.InstanceName);
                                    logHelper.WriteLine("ObjectName: " + monitoringPerformanceData.ObjectName);
                                    logHelper.WriteLine("ScaleLegend: " + monitoringPerformanceData.ScaleLegend);
                                    logHelper.WriteLine("ScaleFactor: " + monitoringPerformanceData.ScaleFactor);
                                    logHelper.WriteLine("Id: " + monitoringPerformanceData.Id);
                                    logHelper.WriteLine("LastSampledValue: " + monitoringPerformanceData.LastSampledValue);
                                    // Read the values               
                                    ReadOnlyCollection<MonitoringPerformanceDataValue> monitoringPerformanceDataValueCollection =
                                        monitoringPerformanceData.GetValues(TimeStart.ToUniversalTime(), TimeEnd.ToUniversalTime());
                                    logHelper.WriteLine("DataValues coll size: " + monitoringPerformanceDataValueCollection.Count); 
                                    foreach (MonitoringPerformanceDataValue monitoringPerformanceDataValue in monitoringPerformanceDataValueCollection)
                                    {
                                        // Each sample is logged at level 3 instead of the helper's
                                        // default level 1, using the same mask.
                                        logHelper.WriteLine("SampleValue: " + monitoringPerformanceDataValue.SampleValue +
                                            " TimeAdded: " + monitoringPerformanceDataValue.TimeAdded +
                                            " TimeSampled: " + monitoringPerformanceDataValue.TimeSampled, 3);
                                        
                                        CPLMSCOMPerfDataValue pIPLMSCOMPerfDataValue = new CPLMSCOMPerfDataValue();
                                        pIPLMSCOMPerfDataValue.MonitoringPerformanceDataId = monitoringPerformanceDataValue.MonitoringPerformanceDataId;
                                        pIPLMSCOMPerfDataValue.SampleValue = (double)monitoringPerformanceDataValue.SampleValue;
                                        pIPLMSCOMPerfDataValue.TimeAdded = monitoringPerformanceDataValue.TimeAdded;
                                        pIPLMSCOMPerfDataValue.TimeSampled = monitoringPerformanceDataValue.TimeSampled;
                                        // Values go into one flat list across all entries; only
                                        // MonitoringPerformanceDataId shows which entry each value
                                        // came from.
                                        pIPLMSCOMPerfDataCollection.Add(pIPLMSCOMPerfDataValue);
                                    }
                                    logHelper.WriteLine("PerfData.End=======");
                                }
                            }
                            else
                            {
                                logHelper.WriteLine("Performance coll is empty for Object: " + monitoringObject.Name);
                            }
                        }
                    }
                    else
                    {
                        logHelper.WriteLine("Mon objects collection is empty");
                    }
                }
            }
            catch (Exception pException)
            {
                logHelper.WriteLine("Failed to get metrics collection: " + pException.ToString());
                throw pException;
            }
            return pIPLMSCOMPerfDataCollection;
        }
        public string ServerName
        {
            get { return m_strServerName; }
            set { m_strServerName = value; }
        }
        public string UserName
        {
            get { return m_strUserName; }
            set { m_strUserName = value; }
        }
        public string Domain
        {
            get { return m_strDomain; }
            set { m_strDomain = value; }
        }
        public string Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }
        /// <summary>
        /// An empty UserName selects the current user's credentials. Otherwise the domain, user
        /// name and password are sent through connection settings. The group that was open before
        /// is disposed only after the new group is created.
        /// </summary>
        public void OpenConnection()
        {
            CPLDBServiceLogHelper logHelper = new CPLDBServiceLogHelper(this.m_pIPLDBServiceLog4, 0x00000001, 0x0000000001, "CPLMSCOMPerformanceAccessor::OpenConnection");
            try
            {
                logHelper.WriteLine("Opening connection to: " + ServerName);
                logHelper.WriteLine("UserName: "+UserName);
                logHelper.WriteLine("Domain: " + Domain);
                // A group that is already open is disposed once the new one is made.
                Microsoft.EnterpriseManagement.ManagementGroup previousManagementGroup = m_ManagementGroup;
                // The constructor sets UserName to an empty string, so the current user's
                // credentials are used unless a caller sets a name.
                if (UserName.Length == 0)
                {
                    logHelper.WriteLine("Using current user credentials to access MOM SDK Server");
                    m_ManagementGroup = new Microsoft.EnterpriseManagement.ManagementGroup(ServerName);
                }
                else
                {
                    ManagementGroupConnectionSettings settings = new ManagementGroupConnectionSettings(ServerName);
                    settings.Domain = Domain;
                    settings.UserName = UserName;
                    // Define secure string for storing the password
                    char[] password = Password.ToCharArray();
                    settings.Password = new SecureString();
                    for (int i = 0; i < password.Length; i++)
                    {
                        settings.Password.AppendChar(password[i]);
                    }
                    m_ManagementGroup = new Microsoft.EnterpriseManagement.ManagementGroup(settings);

                }
                // If creating the new group throws, the code jumps to the catch block before this
                // point, so the old group stays assigned and open.
                if (previousManagementGroup != null)
                {
                    previousManagementGroup.Dispose();
                }
                logHelper.WriteLine("Succeeded to open connection with MOM");
            }
            catch (Exception pException)
            {
                logHelper.WriteLine("Failed to open connection: " + pException.ToString());
                throw pException;
            }
        }
        /// <summary>
        /// This disposes the group and drops the reference to it, and a later OpenConnection
        /// creates a new group.
        /// </summary>
        public void CloseConnection()
        {
            CPLDBServiceLogHelper logHelper = new CPLDBServiceLogHelper(this.m_pIPLDBServiceLog4, 0x00000001, 0x0000000001, "CPLMSCOMPerformanceAccessor::CloseConnection");

            try
            {
                logHelper.WriteLine("Closing connection with MOM");

                // When no group is open, nothing is disposed. A second call only writes the log
                // line.
                if (m_ManagementGroup != null)
                {
                    m_ManagementGroup.Dispose();
                    m_ManagementGroup = null;
                }
            }
            catch (Exception pException)
            {
                logHelper.WriteLine("Failed to close connection: " + pException.ToString());
                throw pException;
            }
        }
        /// <summary>
        /// The getter always throws. The setter casts the value to the log interface, so any other
        /// type throws InvalidCastException. The setter also writes a confirmation line with mask 2
        /// and level 1; assigning null passes the cast but then throws on that write.
        /// </summary>
        public object Log
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                m_pIPLDBServiceLog4 = (IPLDBServiceLog4)value;
                m_pIPLDBServiceLog4.WriteLn("Logging is enabled", 2, 1);
            }
        }
        /// <summary>
        /// Read fresh on each getter call, so changes made between calls apply to the next query.
        /// </summary>
        public string MonitoringClassCriteria
        {
            get { return m_strMonitoringClassCriteria; }
            set { m_strMonitoringClassCriteria = value; }
        }
        public string MonitoringPerformanceDataCriteria
        {
            get { return m_strMonitoringPerformanceDataCriteria; }
            set { m_strMonitoringPerformanceDataCriteria = value; }
        }
        /// <summary>
        /// ToUniversalTime treats values whose Kind is Unspecified as local time, and leaves values
        /// whose Kind is Utc unchanged.
        /// </summary>
        public System.DateTime TimeStart
        {
            get { return m_dtTimeStart; }
            set { m_dtTimeStart = value; }
        }
        public System.DateTime TimeEnd
        {
            get { return m_dtTimeEnd; }
            set { m_dtTimeEnd = value; }
        }
        /// <summary>
        /// Read only by GetMetricsCollection, where true adds one value-reader query per entry.
        /// </summary>
        public bool IsFilterMetricsCollectionByTime
        {
            get { return m_boolIsFilterMetricsCollectionByTime; }
            set { m_boolIsFilterMetricsCollectionByTime = value; }
        }
    }
}
