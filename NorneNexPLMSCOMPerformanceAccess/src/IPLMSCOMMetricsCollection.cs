/*
 * Count, an object-typed indexer and Add for a metrics collection.
 */
namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public interface IPLMSCOMMetricsCollection
    {
        int Count { get; }
        object this[int nIndex] { get; set; }
        void Add(IPLMSCOMMetrics pIPLMSCOMMetrics);
    }
}
