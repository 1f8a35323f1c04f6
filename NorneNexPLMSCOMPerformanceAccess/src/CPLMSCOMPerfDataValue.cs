/*
 * Stores one raw sample copied from the SDK: its source entry id, its value and its two
 * timestamps.
 */
using System;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public class CPLMSCOMPerfDataValue : IPLMSCOMPerfDataValue
    {
        /// <summary>
        /// The only link back to the entry that produced this sample, because samples from many
        /// entries share one collection.
        /// </summary>
        protected int m_nMonitoringPerformanceDataId;
        protected double m_flSampleValue;
        /// <summary>
        /// Both timestamps are copied exactly as the SDK returns them. They are not converted back
        /// from UTC.
        /// </summary>
        protected System.DateTime m_dtTimeAdded;
        protected System.DateTime m_dtTimeSampled;

        public int MonitoringPerformanceDataId
        {
            get { return m_nMonitoringPerformanceDataId; }
            set { m_nMonitoringPerformanceDataId = value; }
        }
        public double SampleValue
        {
            get { return m_flSampleValue; }
            set { m_flSampleValue = value; }
        }
        public System.DateTime TimeAdded
        {
            get { return m_dtTimeAdded; }
            set { m_dtTimeAdded = value; }
        }
        public System.DateTime TimeSampled
        {
            get { return m_dtTimeSampled; }
            set { m_dtTimeSampled = value; }
        }
        public CPLMSCOMPerfDataValue()
        {
        }
    }
}
