/*
 * The metric contract, one getter and setter per copied field of an SDK performance-data entry.
 * GetMetricsCollection fills these fields.
 */
using System;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public interface IPLMSCOMMetrics
    {
        //Based on metricns in MOM API METRIC type
        //-----------------------------------------
        String CounterName { get; set; }
        String InstanceName { get; set; }        
        bool HasSignature { get; set; }
        Guid Id { get; set; }
        /// <summary>
        /// Read-only text form of Id; the implementation formats the same Guid on each read.
        /// </summary>
        String Id2 { get;}
        /// <summary>
        /// Holds 1e+308 when the source entry had no last sample.
        /// </summary>
        Double LastSampledValue { get;set; }
        /// <summary>
        /// Holds Guid.Empty when the source entry had no learning rule.
        /// </summary>
        Guid LearningMonitoringRuleId { get;set; }
        Guid MonitoringClassId { get;set; }
        String MonitoringObjectDisplayName { get; set; }        
        String MonitoringObjectFullName { get;set; }
        Guid MonitoringObjectId { get;set; }
        String MonitoringObjectName { get;set; }        
        String MonitoringObjectPath { get;set; }
        String MonitoringRuleDescription { get;set; }
        String MonitoringRuleDisplayName { get;set; }
        Guid MonitoringRuleId { get;set; }
        String ObjectName { get; set; }        
        Double ScaleFactor { get;set; }
        String ScaleLegend { get; set; }
    }
}
