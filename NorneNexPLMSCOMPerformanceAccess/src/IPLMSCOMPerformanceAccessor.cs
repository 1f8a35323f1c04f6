/*
 * Contract for the performance accessor. Connection settings, query criteria and the time window
 * are properties; OpenConnection must succeed before either getter builds a collection from the
 * current settings.
 */
using System;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public interface IPLMSCOMPerformanceAccessor
    {
        string ServerName { get; set; }
        string UserName { get; set; }
        string Domain { get; set; }
        string Password { get; set; }
        void OpenConnection();
        void CloseConnection();
        object Log { get; set; }
        string MonitoringClassCriteria { get; set; }
        string MonitoringPerformanceDataCriteria { get; set; }
        IPLMSCOMMetricsCollection GetMetricsCollection();
        System.DateTime TimeStart { get; set; }
        System.DateTime TimeEnd { get; set; }
        /// <summary>
        /// Affects GetMetricsCollection only; GetPerfDataCollection always filters by the time
        /// window.
        /// </summary>
        bool IsFilterMetricsCollectionByTime { get; set; }
        IPLMSCOMPerfDataCollection GetPerfDataCollection();
    }
}
