/*
 * Holds plain copies of performance-data entries in the metric type and in a list-backed
 * collection of them. The accessor in this document fills one metric per accepted entry and adds
 * it to the collection. Callers then read the entries back through Count and the object-typed
 * indexer. Both types only store values; they run no queries themselves.
 */
using System;
using System.Collections.Generic;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    /// <summary>
    /// One performance-data entry, copied field by field from the SDK object. It keeps no link back
    /// to its source.
    /// </summary>
    public class CPLMSCOMMetrics : IPLMSCOMMetrics
    {
        protected string m_strCounterName;
        protected string m_strInstanceName;        
        protected Guid m_guidID;
        protected string m_strMonitoringObjectDisplayName;        
        protected string m_strObjectName;        
        protected bool m_boolHasSignature;
        /// <summary>
        /// Set to 1e+308 by the accessor when the source entry has no last sample, so a real sample
        /// can be told apart from a missing one.
        /// </summary>
        protected double m_flLastSampledValue;
        /// <summary>
        /// Set to Guid.Empty by the accessor when the source entry has no learning rule.
        /// </summary>
        protected Guid m_guidLearningMonitoringRuleId;
        protected Guid m_guidMonitoringClassId;
        protected string m_strMonitoringObjectFullName;
        protected Guid m_guidMonitoringObjectId;
        protected string m_strMonitoringObjectName;
        protected string m_strMonitoringObjectPath;
        protected string m_strMonitoringRuleDescription;
        protected string m_strMonitoringRuleDisplayName;
        protected Guid m_guidMonitoringRuleId;
        protected double m_flScaleFactor;
        protected string m_strScaleLegend;

        public CPLMSCOMMetrics() { }
        public string CounterName
        {
            get { return m_strCounterName; }
            set { m_strCounterName = value; }
        }
        public string InstanceName
        {
            get { return m_strInstanceName; }
            set { m_strInstanceName = value; }
        }
        public bool HasSignature
        {
            get { return m_boolHasSignature; }
            set { m_boolHasSignature = value; }
        }
        public Guid Id
        {
            get { return m_guidID; }
            set { m_guidID = value; }
        }
        /// <summary>
        /// Read-only text form of Id, built from the same field on each read, so it always matches
        /// Id.
        /// </summary>
        public string Id2
        {
            get { return m_guidID.ToString(); }
        }
        public double LastSampledValue
        {
            get { return m_flLastSampledValue; }
            set { m_flLastSampledValue = value; }
        }
        public Guid LearningMonitoringRuleId
        {
            get { return m_guidLearningMonitoringRuleId; }
            set { m_guidLearningMonitoringRuleId = value; }
        }
        public Guid MonitoringClassId
        {
            get { return m_guidMonitoringClassId; }
            set { m_guidMonitoringClassId = value; }
        }
        public string MonitoringObjectDisplayName
        {
            get { return m_strMonitoringObjectDisplayName; }
            set { m_strMonitoringObjectDisplayName = value; }
        }
        public string MonitoringObjectFullName
        {
            get { return m_strMonitoringObjectFullName; }
            set { m_strMonitoringObjectFullName = value; }
        }
        public Guid MonitoringObjectId
        {
            get { return m_guidMonitoringObjectId; }
            set { m_guidMonitoringObjectId = value; }
        }
        public string MonitoringObjectName
        {
            get { return m_strMonitoringObjectName; }
            set { m_strMonitoringObjectName = value; }
        }
        public string MonitoringObjectPath
        {
            get { return m_strMonitoringObjectPath; }
            set { m_strMonitoringObjectPath = value; }
        }
        public string MonitoringRuleDescription
        {
            get { return m_strMonitoringRuleDescription; }
            set { m_strMonitoringRuleDescription = value; }
        }
        public string MonitoringRuleDisplayName
        {
            get { return m_strMonitoringRuleDisplayName; }
            set { m_strMonitoringRuleDisplayName = value; }
        }
        public Guid MonitoringRuleId
        {
            get { return m_guidMonitoringRuleId; }
            set { m_guidMonitoringRuleId = value; }
        }
        public string ObjectName
        {
            get { return m_strObjectName; }
            set { m_strObjectName = value; }
        }
        public double ScaleFactor
        {
            get { return m_flScaleFactor; }
            set { m_flScaleFactor = value; }
        }
        public string ScaleLegend
        {
            get { return m_strScaleLegend; }
            set { m_strScaleLegend = value; }
        }
    }
    /// <summary>
    /// Ordered list of metrics, kept in the order the accessor adds them, which follows the order
    /// of classes, then objects, then entries.
    /// </summary>
    public class CPLMSCOMMetricsCollection : IPLMSCOMMetricsCollection
    {
        protected List<CPLMSCOMMetrics> m_aMetricsColl;
        public CPLMSCOMMetricsCollection()
        {
            m_aMetricsColl = new List<CPLMSCOMMetrics>();
        }

        public int Count
        {
            get { return m_aMetricsColl.Count; }
        }

        /// <summary>
        /// The indexer is typed as object to match the interface. The setter casts to the concrete
        /// metric class, so assigning any other type throws InvalidCastException. An index outside
        /// 0 to Count-1 throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public object this[int nIndex]
        {
            get { return m_aMetricsColl[nIndex]; }
            set { m_aMetricsColl[nIndex] = (CPLMSCOMMetrics)value; }
        }

        /// <summary>
        /// Rejects null, then casts to the concrete class. Another IPLMSCOMMetrics implementation
        /// passes the null check but fails the cast with InvalidCastException. Duplicates are not
        /// checked and are stored again.
        /// </summary>
        public void Add(IPLMSCOMMetrics pIPLMSCOMMetrics)
        {
            if (pIPLMSCOMMetrics == null)
            {
                throw new ArgumentNullException("Failed, pIPLMSCOMMetrics is null");
            }

            m_aMetricsColl.Add((CPLMSCOMMetrics)pIPLMSCOMMetrics);
        }
    }
}
