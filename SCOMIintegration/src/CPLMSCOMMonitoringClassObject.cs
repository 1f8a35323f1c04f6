/*
 * Holds a monitoring class's name, display name and description as plain settable strings, and
 * only DisplayName adds logic, by falling back to Name.
 */
namespace SCOMIintegration
{
  /// <summary>
  /// Monitoring class object definition
  /// </summary>
  ///
  public class CPLMSCOMMonitoringClassObject : IPLMSCOMMonitoringClassObject
  {
    #region Private variables
    protected string m_strName;
    protected string m_strDisplayName;
    protected string m_strDescription;
    #endregion

    #region Constructor
    /// <summary>
    /// Constructor
    /// </summary>
    public CPLMSCOMMonitoringClassObject()
    {
    }
    #endregion

    public string Name
    {
      set { m_strName = value; }
      get { return m_strName; }
    }

    public string DisplayName
    {
      set { m_strDisplayName = value; }
      get
      {
        // Null and empty both fall back to Name: with DisplayName "" and Name "X", the getter
        // returns "X", and it returns null if Name is unset.
        if (!string.IsNullOrEmpty(m_strDisplayName))
          return m_strDisplayName;
        else
          return m_strName;
      }
    }

    public string Description
    {
      set { m_strDescription = value; }
      get { return m_strDescription; }
    }
  }
}
