/*
 * Holds monitoring class objects in a list that is filled through Add and read back through Count
 * and an object-typed indexer. Add ignores null and casts to the concrete class, so any other
 * implementation of the interface throws InvalidCastException. The indexer setter casts the same
 * way.
 */
using System.Collections.Generic;

namespace SCOMIintegration
{
  //------------------------------
  // monitoring class collection
  //------------------------------
  public class CPLMSCOMMonitoringClassCollection : IPLMSCOMMonitoringClassCollection
  {
    // collection of monitoring class objects
    protected List<CPLMSCOMMonitoringClassObject> m_aMonitoringClassColl;

    public CPLMSCOMMonitoringClassCollection()
    {
      m_aMonitoringClassColl = new List<CPLMSCOMMonitoringClassObject>();
    }

    public int Count
    {
      get { return m_aMonitoringClassColl.Count; }
    }

    /// <summary>
    /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the list.
    /// </summary>
    public object this[int nIndex]
    {
      set { m_aMonitoringClassColl[nIndex] = (CPLMSCOMMonitoringClassObject)value; }
      get { return m_aMonitoringClassColl[nIndex]; }
    }

    public void Add(IPLMSCOMMonitoringClassObject pIPLMSCOMMonitoringClassObject)
    {
      if (pIPLMSCOMMonitoringClassObject != null)
        m_aMonitoringClassColl.Add((CPLMSCOMMonitoringClassObject)(pIPLMSCOMMonitoringClassObject));
    }
  }
}
