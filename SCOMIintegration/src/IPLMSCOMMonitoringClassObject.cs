using Microsoft.EnterpriseManagement;

namespace SCOMIintegration
{
  /// <summary>
  /// Monitoring class object interface definition
  /// </summary>
  public interface IPLMSCOMMonitoringClassObject
  {
    string Name
    {
      set;
      get;
    }

    string DisplayName
    {
      set;
      get;
    }

    string Description
    {
      set;
      get;
    }
  }
}
