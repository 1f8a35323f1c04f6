/*
 * One raw sample: its source entry id, its value and its added and sampled times.
 */
using System;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public interface IPLMSCOMPerfDataValue
    {
        int MonitoringPerformanceDataId { get; set; }
        double SampleValue { get; set; }
        System.DateTime TimeAdded { get; set; }
        System.DateTime TimeSampled { get; set; }
    }
}
