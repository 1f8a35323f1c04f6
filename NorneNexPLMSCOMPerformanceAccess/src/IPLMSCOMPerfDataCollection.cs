/*
 * Count, an object-typed indexer and Add for raw performance values.
 */
namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public interface IPLMSCOMPerfDataCollection
    {
        int Count { get; }
        object this[int nIndex] { get; set; }
        void Add(IPLMSCOMPerfDataValue pIPLMSCOMPerfDataValue);
    }
}
