using Microsoft.EnterpriseManagement.Monitoring;

namespace SCOMIintegration
{
  /// <summary>
  /// Monitoring class collection interface definition
  /// </summary>
  public interface IPLMSCOMMonitoringClassCollection
  {
    //
    // collection
    //
    int Count
    {
      get;
    }
    //
    // indexer
    //
    object this[int nIndex]
    {
      set;
      get;
    }
    //
    // Methods
    //
    void Add(IPLMSCOMMonitoringClassObject pIPLMSCOMMonitoringClassObject);
  }
}
