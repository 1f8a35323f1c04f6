namespace SCOMIintegration
{
  #region public interface ISCOMI
  /// <summary>
  /// Every bool method also sets LastErrorText; on false, that text holds the reason.
  /// </summary>
  public interface ISCOMI
  {
    #region properties
    /// <summary>
    /// Overwritten by every method call, so it only describes the most recent one.
    /// </summary>
    string LastErrorText
    {
      set;
      get;
    }

    string SDKServerName
    {
      set;
      get;
    }

    string UserName
    {
      set;
      get;
    }

    string UserDomain
    {
      set;
      get;
    }

    /// <summary>
    /// Used only when UserName is non-empty; it is held as a plain string until Connect copies it.
    /// </summary>
    string UserPassword
    {
      set;
      get;
    }

    string AgentManagedComputer
    {
      set;
      get;
    }

    #endregion properties

    #region methods

    // connect to sdk service
    bool Connect();

    // reconnect
    bool Reconnect();

    // check monitoring object for NorneNex
    bool CheckNornenexMonitoringObject();

    // get some miscellaneous information
    bool GetManagementGroupInfo();

    // check if still connected
    bool IsConnected();

    // pass performance data
    bool PassPerformanceData(string sObjectName, string sInstanceName, string sCounterName, double dValue, int year, int month, int day, int hour, int minute, int second);

    // free performance data collection
    void FreePerformanceDataCollection();

    // add performance data into performance data collection
    bool AddPerformanceDataToCollection(string sObjectName, string sInstanceName, string sCounterName, double dValue, int year, int month, int day, int hour, int minute, int second);

    // pass performance data collection
    bool PassPerformanceDataCollection();

    // pass custom monitoring event
    bool PassCustomMonitoringEvent(int iLevel, string sSource, string sLogName, int iEventNumber, string sMessage, string sLoggingComputer, int year, int month, int day, int hour, int minute, int second);

    // get monitoring classes
    IPLMSCOMMonitoringClassCollection GetMonitoringClassCollection();

    #endregion methods
  }
  #endregion public interface ISCOMI
}
