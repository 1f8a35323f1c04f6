// Stand-in for the Operations Manager SDK's monitoring objects, performance counters, samples and
// custom events, which no registry serves. Their data lives in a ManagementServer stand-in of this
// process; the objects and counters handed out by a ManagementGroup share that data and go through
// the group's connection, while the server's own ones do not.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;

namespace Microsoft.EnterpriseManagement.Monitoring
{
    /// <summary>
    /// Only Name and Path are public here; the SDK's monitoring object also gives its Id,
    /// DisplayName and class, which this stub keeps in internal fields.
    /// </summary>
    public class MonitoringObject
    {
        internal readonly ManagementServer m_server;
        internal readonly MonitoringClass m_class;
        internal readonly Guid m_guidId;
        internal readonly string m_strDisplayName;
        internal readonly List<MonitoringPerformanceData> m_counters = new List<MonitoringPerformanceData>();
        internal readonly List<CustomMonitoringEvent> m_events = new List<CustomMonitoringEvent>();
        private ManagementGroup m_group;

        internal MonitoringObject(ManagementServer server, MonitoringClass monitoringClass, string name, string displayName, string path)
        {
            m_server = server;
            m_class = monitoringClass;
            m_guidId = Guid.NewGuid();
            m_strDisplayName = displayName;
            Name = name;
            Path = path;
        }

        public string Name { get; }
        public string Path { get; }

        /// <summary>
        /// The same object, with the same counters and events, seen through a group's connection.
        /// </summary>
        internal MonitoringObject BoundTo(ManagementGroup group)
        {
            MonitoringObject view = (MonitoringObject)MemberwiseClone();
            view.m_group = group;
            return view;
        }

        public ReadOnlyCollection<MonitoringPerformanceData> GetMonitoringPerformanceData(MonitoringPerformanceDataCriteria criteria)
        {
            m_group?.CheckConnected();
            List<MonitoringPerformanceData> counters = new List<MonitoringPerformanceData>();
            lock (m_server.m_lock)
            {
                foreach (MonitoringPerformanceData counter in m_counters)
                {
                    if (criteria.m_criteria.Matches(counter))
                    {
                        counters.Add(counter.BoundTo(m_group));
                    }
                }
            }
            return counters.AsReadOnly();
        }

        public void InsertCustomMonitoringPerformanceData(CustomMonitoringPerformanceData performanceData)
        {
            InsertCustomMonitoringPerformanceData(new[] { performanceData });
        }

        /// <summary>
        /// Each sample goes to this object's counter of the same object, counter and instance name,
        /// which is made on first use.
        /// </summary>
        public void InsertCustomMonitoringPerformanceData(IList<CustomMonitoringPerformanceData> performanceData)
        {
            m_group?.CheckConnected();
            DateTime timeAdded = DateTime.UtcNow;
            lock (m_server.m_lock)
            {
                foreach (CustomMonitoringPerformanceData sample in performanceData)
                {
                    Counter(sample.m_strObjectName, sample.m_strCounterName, sample.InstanceName).Add(sample.m_flValue, sample.TimeSampled, timeAdded);
                }
            }
        }

        public void InsertCustomMonitoringEvent(CustomMonitoringEvent monitoringEvent)
        {
            m_group?.CheckConnected();
            lock (m_server.m_lock)
            {
                m_events.Add(monitoringEvent);
            }
        }

        internal MonitoringPerformanceData Counter(string objectName, string counterName, string instanceName)
        {
            lock (m_server.m_lock)
            {
                MonitoringPerformanceData counter = m_counters.Find(c => c.ObjectName == objectName && c.CounterName == counterName && c.InstanceName == instanceName);
                if (counter == null)
                {
                    counter = new MonitoringPerformanceData(this, objectName, counterName, instanceName);
                    m_counters.Add(counter);
                }
                return counter;
            }
        }
    }

    /// <summary>
    /// Matches on the properties of MonitoringPerformanceData; see Criteria for the syntax.
    /// </summary>
    public class MonitoringPerformanceDataCriteria
    {
        internal readonly Criteria m_criteria;

        public MonitoringPerformanceDataCriteria(string criteria)
        {
            m_criteria = new Criteria(criteria, typeof(MonitoringPerformanceData));
        }
    }

    /// <summary>
    /// One counter of a monitoring object, with its samples in the order of their time sampled.
    /// Counters fed by custom samples have no rule, learning rule or signature.
    /// </summary>
    public class MonitoringPerformanceData
    {
        private readonly ManagementServer m_server;
        private readonly int m_nId;
        private readonly List<MonitoringPerformanceDataValue> m_values = new List<MonitoringPerformanceDataValue>();
        private ManagementGroup m_group;

        internal MonitoringPerformanceData(MonitoringObject monitoringObject, string objectName, string counterName, string instanceName)
        {
            m_server = monitoringObject.m_server;
            m_nId = m_server.NextCounterId();
            Id = Guid.NewGuid();
            ObjectName = objectName;
            CounterName = counterName;
            InstanceName = instanceName;
            MonitoringClassId = monitoringObject.m_class.Id;
            MonitoringObjectId = monitoringObject.m_guidId;
            MonitoringObjectName = monitoringObject.Name;
            MonitoringObjectDisplayName = monitoringObject.m_strDisplayName;
            MonitoringObjectPath = monitoringObject.Path;
            MonitoringObjectFullName = monitoringObject.m_class.Name + ":" + monitoringObject.Path;
        }

        public Guid Id { get; }
        public string ObjectName { get; }
        public string CounterName { get; }
        public string InstanceName { get; }
        public bool HasSignature { get; }
        public Guid MonitoringClassId { get; }
        public Guid MonitoringObjectId { get; }
        public string MonitoringObjectName { get; }
        public string MonitoringObjectDisplayName { get; }
        public string MonitoringObjectPath { get; }
        public string MonitoringObjectFullName { get; }
        public Guid MonitoringRuleId { get; }
        public string MonitoringRuleDisplayName { get; }
        public string MonitoringRuleDescription { get; }
        public Guid? LearningMonitoringRuleId { get; }
        public double ScaleFactor { get; }
        public string ScaleLegend { get; }

        /// <summary>
        /// The value of the sample with the newest time sampled, or null before the first sample.
        /// </summary>
        public double? LastSampledValue
        {
            get
            {
                lock (m_server.m_lock)
                {
                    return m_values.Count == 0 ? null : m_values[m_values.Count - 1].SampleValue;
                }
            }
        }

        internal MonitoringPerformanceData BoundTo(ManagementGroup group)
        {
            MonitoringPerformanceData view = (MonitoringPerformanceData)MemberwiseClone();
            view.m_group = group;
            return view;
        }

        internal void Add(double value, DateTime timeSampled, DateTime timeAdded)
        {
            int at = m_values.FindLastIndex(v => v.TimeSampled <= timeSampled) + 1;
            m_values.Insert(at, new MonitoringPerformanceDataValue(m_nId, value, timeAdded, timeSampled));
        }

        /// <summary>
        /// The samples whose time sampled lies between the two times, both included, in time order.
        /// </summary>
        public ReadOnlyCollection<MonitoringPerformanceDataValue> GetValues(DateTime startTime, DateTime endTime)
        {
            m_group?.CheckConnected();
            lock (m_server.m_lock)
            {
                return m_values.FindAll(v => v.TimeSampled >= startTime && v.TimeSampled <= endTime).AsReadOnly();
            }
        }

        public MonitoringPerformanceDataValueReader GetValueReader(DateTime startTime, DateTime endTime)
        {
            return new MonitoringPerformanceDataValueReader(GetValues(startTime, endTime));
        }
    }

    /// <summary>
    /// Reads forward through the samples that GetValueReader selected.
    /// </summary>
    public class MonitoringPerformanceDataValueReader : IDisposable
    {
        private IEnumerator<MonitoringPerformanceDataValue> m_values;

        internal MonitoringPerformanceDataValueReader(IEnumerable<MonitoringPerformanceDataValue> values)
        {
            m_values = values.GetEnumerator();
        }

        /// <summary>
        /// Only moves to the next sample: this stub gives no way to get the sample it stands on,
        /// while the SDK's reader hands it out through GetMonitoringPerformanceDataValue.
        /// </summary>
        public bool Read()
        {
            if (m_values == null)
            {
                throw new ObjectDisposedException(nameof(MonitoringPerformanceDataValueReader));
            }
            return m_values.MoveNext();
        }

        public void Close()
        {
            m_values?.Dispose();
            m_values = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class MonitoringPerformanceDataValue
    {
        internal MonitoringPerformanceDataValue(int monitoringPerformanceDataId, double? sampleValue, DateTime timeAdded, DateTime timeSampled)
        {
            MonitoringPerformanceDataId = monitoringPerformanceDataId;
            SampleValue = sampleValue;
            TimeAdded = timeAdded;
            TimeSampled = timeSampled;
        }

        public int MonitoringPerformanceDataId { get; }
        public double? SampleValue { get; }
        public DateTime TimeAdded { get; }
        public DateTime TimeSampled { get; }
    }

    public class CustomMonitoringPerformanceData
    {
        internal readonly string m_strObjectName;
        internal readonly string m_strCounterName;
        internal readonly double m_flValue;

        public CustomMonitoringPerformanceData(string objectName, string counterName, double value)
        {
            m_strObjectName = objectName;
            m_strCounterName = counterName;
            m_flValue = value;
            TimeSampled = DateTime.UtcNow;
        }

        public string InstanceName { get; set; }
        public DateTime TimeSampled { get; set; }
    }

    public class CustomMonitoringEvent
    {
        public CustomMonitoringEvent(string source, int eventNumber)
        {
            Source = source;
            EventNumber = eventNumber;
        }

        public string Source { get; }
        public int EventNumber { get; }
        public int LevelId { get; set; }
        public string Channel { get; set; }
        public CustomMonitoringEventMessage Message { get; set; }
        public string LoggingComputer { get; set; }
        public DateTime TimeGenerated { get; set; }
    }

    public class CustomMonitoringEventMessage
    {
        public CustomMonitoringEventMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
