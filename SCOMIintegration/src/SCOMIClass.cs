using System;
using System.Security;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;
using Microsoft.EnterpriseManagement.Common;

namespace SCOMIintegration
{
  /// <summary>
  /// Wraps one management-group connection and one monitoring object; Connect, then
  /// CheckNornenexMonitoringObject, must succeed before any Pass method, since those use m_mo.
  /// </summary>
  public class SCOMIClass : ISCOMI
  {
    private ManagementGroup m_mg;			// management group object of SSCOM
    /// <summary>
    /// Holds every instance of the looked-up class, and stays set after a failed match; only m_mo
    /// marks a successful lookup.
    /// </summary>
    ReadOnlyCollection<MonitoringObject> m_NorneNexEngines;
    private MonitoringObject m_mo;			// monitoring object of NorneNex agent-managed Computer
    /// <summary>
    /// Filled by AddPerformanceDataToCollection and sent as one batch; it is not cleared after
    /// sending, so FreePerformanceDataCollection must be called to avoid resending samples.
    /// </summary>
    private List<CustomMonitoringPerformanceData> m_PerformanceDataCollection; 	// store performance data in this collection
    /// <summary>
    /// Every public method overwrites this, so read it right after the call whose result it
    /// explains.
    /// </summary>
    private string m_sLastErrorText;		      // buffer for rc message
    private string m_sSDKServerName;        // name of SSCOM SDK server
    private string m_sUserDomain;           // for authentification on SSCOM server
    private string m_sUserName;             // for authentification on SSCOM server
    private string m_sPassword;             // for authentification on SSCOM server
    private string m_sAgentManagedComputer; // name of agent-managed computer

    // empty class constructor
    public SCOMIClass()
    {
      m_mg = null;
      m_NorneNexEngines = null;
      m_mo = null;
      // The collection is created here rather than on demand so Add and Free never meet a null
      // list.
      m_PerformanceDataCollection = new List<CustomMonitoringPerformanceData>();
      m_sLastErrorText = "";
      m_sSDKServerName = "";
      m_sUserName = "";
      m_sUserDomain = "";
      m_sPassword = "";
      m_sAgentManagedComputer = "";
    }

    #region public properties of class SCOMIClass
    public string LastErrorText { get { return m_sLastErrorText; } set { m_sLastErrorText = value; } }
    public string SDKServerName { get { return m_sSDKServerName; } set { m_sSDKServerName = value; } }
    public string UserName { get { return m_sUserName; } set { m_sUserName = value; } }
    public string UserDomain { get { return m_sUserDomain; } set { m_sUserDomain = value; } }
    public string UserPassword { get { return m_sPassword; } set { m_sPassword = value; } }
    public string AgentManagedComputer { get { return m_sAgentManagedComputer; } set { m_sAgentManagedComputer = value; } }
    #endregion


    /// <summary>
    /// Sets LastErrorText on both outcomes, so calling this replaces the text left by an earlier
    /// failure.
    /// </summary>
    public bool IsConnected()
      /* Description:
       *   return true, if connection to SSCOM exists
       * Return Value:
       *   <True>                   Connection OK
       *   <False>                  Not connected
       */
    {
      bool b = false;
      if (m_mg != null)
      {
        // ManagementGroup has been created. Now check IsConnected property.
        if (m_mg.IsConnected)
        {
          b = true;
          m_sLastErrorText = "No error";
        }
        else
        {
          m_sLastErrorText = "Not connected to an SDK Service.";
        }
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been created.";
      }
      return b;
    }


    public bool Connect()
      /* Description:
       *   Connect to SSCOM server.
       * Return Value:
       *   <True>                   Connect OK
       *   <False>                  Connect failed
       */
    {
      bool bStatus = false;
      try
      {
        // connect to the SDK service
        if (this.m_sUserName.Length == 0)
        {
          // create ManagementGroup object using default authentication settings:
          m_mg = ManagementGroup.Connect(m_sSDKServerName); // create ManagementGroup object using default authentication settings
        }
        else
        {
          // create ManagementGroup object using user-specified authentication settings:
          SecureString ssPassword = new SecureString();
          int i;
          // The password is copied char by char because the connection settings accept only a
          // SecureString; an empty password gives an empty SecureString.
          for (i = 0; i < this.m_sPassword.Length; i++) ssPassword.AppendChar(m_sPassword[i]);
          ManagementGroupConnectionSettings mgs = new ManagementGroupConnectionSettings(m_sSDKServerName);
          mgs.UserName = this.m_sUserName;
          mgs.Domain = this.m_sUserDomain;
          mgs.Password = ssPassword;
          m_mg = ManagementGroup.Connect(mgs); // create ManagementGroup object using user-specified authentication settings
        }
        // Connect can return without throwing yet be disconnected, so IsConnected is checked
        // instead of treating no exception as success.
        m_sLastErrorText = "";
        if (m_mg.IsConnected)
        {
          bStatus = true;
          m_sLastErrorText = "Connection succeeded.";
        }
        else
        {
          m_sLastErrorText = "Not connected to an SDK Service.";
        }
      }
      catch (ServerDisconnectedException ex)
      {
        m_sLastErrorText = "Connection failed. " + ex.Message;
        if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
      }
      catch (ServiceNotRunningException ex)
      {
        m_sLastErrorText = ex.Message;
      }
      catch (UnauthorizedAccessMonitoringException ex)
      {
        m_sLastErrorText = "Unauthorized Access. " + ex.Message;
        if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
      }
      catch (Exception ex) // all other unknown exceptions
      {
        m_sLastErrorText = "Connection failed. " + ex.ToString();
      }
      return bStatus;
    }


    /// <summary>
    /// Works only on a ManagementGroup made by an earlier Connect; when still connected it returns
    /// true without contacting the server.
    /// </summary>
    public bool Reconnect()
      /* Description:
       *   Reconnect to SSCOM server.
       * Return Value:
       *   <True>                   Reconnect OK
       *   <False>                  Reconnect failed
       */
    {
      bool b = false;
      if (m_mg != null)
      {
        // ManagementGroup has been created. Reconnect if disconnected.
        if (!m_mg.IsConnected)
        {
          try
          {
            m_mg.Reconnect();
            if (m_mg.IsConnected)
            {
              b = true;
              m_sLastErrorText = "Connection succeeded.";
            }
            else
            {
              m_sLastErrorText = "Not connected to an SDK Service.";
            }
          }
          catch (ServerDisconnectedException ex)
          {
            m_sLastErrorText = "Connection failed. " + ex.Message;
            if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
          }
          catch (ServiceNotRunningException ex)
          {
            m_sLastErrorText = ex.Message;
          }
          catch (UnauthorizedAccessMonitoringException ex)
          {
            m_sLastErrorText = "Unauthorized Access. " + ex.Message;
            if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
          }
          catch (Exception ex) // all other unknown exceptions
          {
            m_sLastErrorText = "Connection failed. " + ex.ToString();
          }
        }
        else
        {
          b = true;
          m_sLastErrorText = "Already connected.";
        }
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been created.";
      }
      return b;
    }


    /// <summary>
    /// Returns its result through LastErrorText, lines split by newline characters, rather than
    /// through a return value.
    /// </summary>
    public bool GetManagementGroupInfo()
      /* Description:
       *   Retrieve ManagementGroup info.
       * Return Value:
       *   <True>                   sucess
       *   <False>                  failed
       */
    {
      bool vb = false;
      if (m_mg != null && m_mg.IsConnected)
      {
        m_sLastErrorText = "Operations Manager components:";
        m_sLastErrorText = m_sLastErrorText + "\nManagement Group Name: " + m_mg.Name;
        m_sLastErrorText = m_sLastErrorText + "\nManagement Group Version: " + m_mg.Version;
        m_sLastErrorText = m_sLastErrorText + "\nProduct ID: " + m_mg.ProductId;
        vb = true;
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been connected.";
      }
      return vb;
    }


    /// <summary>
    /// Picks the instance whose Path equals AgentManagedComputer, ignoring case; for example
    /// "host1.example" matches "HOST1.EXAMPLE". The first match wins if several exist.
    /// </summary>
    public bool CheckNornenexMonitoringObject()
      /* Description:
       *   Look up the NorneNex Probe monitoring object of the agent-managed computer.
       * Return Value:
       *   <True>                   sucess
       *   <False>                  failed
       */
    {
      bool b = false;
      if (m_mg != null && m_mg.IsConnected)
      {
        // get monitoring classes
        string s = "Name = 'NorneNex.SLAON.Base.SLAONService'";
        MonitoringClassCriteria mcc = new MonitoringClassCriteria(s);
        try
        {
          ReadOnlyCollection<MonitoringClass> moclass = m_mg.GetMonitoringClasses(mcc);
          // Exactly one class must match the name; zero or several is an error.
          if (moclass.Count == 1)
          {
            // get monitoring objects of that class
            m_NorneNexEngines = m_mg.GetMonitoringObjects(moclass[0]);
            int i;
            int i_max = m_NorneNexEngines.Count - 1;
            for (i = 0; i <= i_max; i++)
            {
              if (m_NorneNexEngines[i].Path.ToUpper() == m_sAgentManagedComputer.ToUpper())
                break;
            }
            // The loop leaves i at i_max + 1 only when nothing matched, which also covers an empty
            // instance list.
            if (i > i_max)
            {
              m_sLastErrorText = "Expected NorneNex Probe monitoring object for agent-managed computer.";
              m_mo = null;
            }
            else
            {
              m_sLastErrorText = "NorneNex Probe monitoring object present for agent-managed computer.";
              m_mo = m_NorneNexEngines[i];
              b = true;
            }
          }
          else
          {
            m_sLastErrorText = "Expected one NorneNex Probe monitoring class.";
          }
        }
        catch (ServerDisconnectedException ex)
        {
          m_sLastErrorText = "Connection failed. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (ServiceNotRunningException ex)
        {
          m_sLastErrorText = ex.Message;
        }
        catch (UnauthorizedAccessMonitoringException ex)
        {
          m_sLastErrorText = "Unauthorized Access. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (Exception ex)
        {
          m_sLastErrorText = "Retrieving Data from sdk server failed. " + ex.ToString();
        }
      }
      else
      {
        // not created or not connected
        m_sLastErrorText = "ManagementGroup object has not been connected.";
      }
      return b;
    }


    /// <summary>
    /// Sends one sample at once; the timestamp parts go to DateTime, so an invalid date such as
    /// month 13 throws and lands in the general catch.
    /// </summary>
    public bool PassPerformanceData(string sObjectName, string sInstanceName, string sCounterName, double dValue, int year, int month, int day, int hour, int minute, int second)
      /* Description:
       *   Pass performance data.
       * Parameters:
       *   sObjectName               name of probe-discovered object
       *   sInstanceName             instance name if the instance contains performance data. Otherwise, empty string.
       *   sCounterName              displat name of counter
       *   dValue                    value
       *   iYear, month, day         timestamp
       *   iHour, minute, second     timestamp
       * Return Value:
       *   <True>                    sucess
       *   <False>                   failed
       */
    {
      bool b = false;
      // Only m_mg is checked, not the connection or m_mo; a missing lookup shows up as an
      // exception caught below.
      if (m_mg != null)
      {
        try
        {
          // create performance data entry
          CustomMonitoringPerformanceData cmpd = new CustomMonitoringPerformanceData(sObjectName, sCounterName, dValue);
          cmpd.InstanceName = sInstanceName;					// set the instance name
          cmpd.TimeSampled = new DateTime(year, month, day, hour, minute, second);	// set a valid time
          // write performance data entry into the database
          m_mo.InsertCustomMonitoringPerformanceData(cmpd);
          m_sLastErrorText = "No error.";
          b = true;
        }
        catch (ServerDisconnectedException ex)
        {
          m_sLastErrorText = "Server Disconnected. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (ServiceNotRunningException ex)
        {
          m_sLastErrorText = ex.Message;
        }
        catch (UnauthorizedAccessMonitoringException ex)
        {
          m_sLastErrorText = "Unauthorized Access. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (Exception ex)
        {
          m_sLastErrorText = "Exeption in PassPerformanceData(). " + ex.ToString();
        }
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been created.";
      }
      return b;
    }

    /// <summary>
    /// Must be called after a batch is sent, or the next PassPerformanceDataCollection sends the
    /// old samples again.
    /// </summary>
    public void FreePerformanceDataCollection()
      /* Description:
       *   Clears the performance data collection.
       */
    {
      m_PerformanceDataCollection.Clear();
      m_sLastErrorText = "No error.";
    }


    /// <summary>
    /// Only buffers locally with no server call, so it works without a connection; a bad timestamp
    /// throws and the sample is not added.
    /// </summary>
    public bool AddPerformanceDataToCollection(string sObjectName, string sInstanceName, string sCounterName, double dValue, int year, int month, int day, int hour, int minute, int second)
      /* Description:
       *   Add performance data into a performance data collection.
       * Parameters:
       *   sObjectName               name of probe-discovered object
       *   sInstanceName             instance name if the instance contains performance data. Otherwise, empty string.
       *   sCounterName              displat name of counter
       *   dValue                    value
       *   iYear, month, day         timestamp
       *   iHour, minute, second     timestamp
       * Return Value:
       *   <True>                    sucess
       *   <False>                   failed
       */
    {
      bool b = false;
      try
      {
        // create performance data entry
        CustomMonitoringPerformanceData cmpd = new CustomMonitoringPerformanceData(sObjectName, sCounterName, dValue);
        cmpd.InstanceName = sInstanceName;					// set the instance name
        cmpd.TimeSampled = new DateTime(year, month, day, hour, minute, second);	// set a valid time
        // add performance data entry to the collection
        m_PerformanceDataCollection.Add(cmpd);
        m_sLastErrorText = "No error.";
        b = true;
      }
      catch (Exception ex)
      {
        m_sLastErrorText = "Exeption in AddPerformanceDataToCollection(). " + ex.ToString();
      }
      return b;
    }

    /// <summary>
    /// Sends the whole buffer in one call and leaves it unchanged, whether the call succeeds or
    /// fails.
    /// </summary>
    public bool PassPerformanceDataCollection()
      /* Description:
       *   Pass performance data collection to the management server.
       * Return Value:
       *   <True>                    sucess
       *   <False>                   failed
       */
    {
      bool b = false;
      if (m_mg != null)
      {
        try
        {
          // pass performance data collection to the management server database
          m_mo.InsertCustomMonitoringPerformanceData(m_PerformanceDataCollection);
          b = true;
          m_sLastErrorText = "No error.";
        }
        catch (ServerDisconnectedException ex)
        {
          m_sLastErrorText = "Server Disconnected. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (ServiceNotRunningException ex)
        {
          m_sLastErrorText = ex.Message;
        }
        catch (UnauthorizedAccessMonitoringException ex)
        {
          m_sLastErrorText = "Unauthorized Access. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (Exception ex)
        {
          m_sLastErrorText = "Exeption in PassPerformanceDataCollection(). " + ex.ToString();
        }
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been created.";
      }
      return b;
    }


    /// <summary>
    /// iLevel and the timestamp are passed on without range checks; an invalid date throws before
    /// anything is sent.
    /// </summary>
    public bool PassCustomMonitoringEvent(int iLevel, string sSource, string sLogName, int iEventNumber, string sMessage, string sLoggingComputer, int year, int month, int day, int hour, int minute, int second)
      /* Description:
       *   Pass custom monitoring event.
       * Parameters:
       *   iLevel                    1=information, 2=warning, 3=error
       *   sSource                   (durationSchedulerService, caseAutomationService, alertSchedulerService, mediaCommandService)
       *   sLogName                  name of event log
       *   iEventNumber              number of event
       *   sMessage                  some additional text
       *   sLoggingComputer          logging computer
       *   iYear, month, day         timestamp
       *   iHour, minute, second     timestamp
       * Return Value:
       *   <True>                    sucess
       *   <False>                   failed
       */
    {
      bool b = false;
      if (m_mg != null)
      {
        try
        {
          // create custom monitoring event
          CustomMonitoringEvent cme = new CustomMonitoringEvent(sSource, iEventNumber);
          cme.LevelId = iLevel;
          cme.Channel = sLogName;
          cme.Message = new CustomMonitoringEventMessage(sMessage);
          cme.LoggingComputer = sLoggingComputer;
          cme.TimeGenerated = new DateTime(year, month, day, hour, minute, second);
          // pass custom monitoring event to the management server database
          m_mo.InsertCustomMonitoringEvent(cme);
          b = true;
          m_sLastErrorText = "No error.";
        }
        catch (ServerDisconnectedException ex)
        {
          m_sLastErrorText = "Server Disconnected. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (ServiceNotRunningException ex)
        {
          m_sLastErrorText = ex.Message;
        }
        catch (UnauthorizedAccessMonitoringException ex)
        {
          m_sLastErrorText = "Unauthorized Access. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (Exception ex)
        {
          m_sLastErrorText = "Exeption in PassCustomMonitoringEvent(). " + ex.ToString();
        }
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been created.";
      }
      return b;
    }


    /// <summary>
    /// Returns null on any failure, with the reason in LastErrorText; on success the collection may
    /// be empty.
    /// </summary>
    public IPLMSCOMMonitoringClassCollection GetMonitoringClassCollection()
      /* Description:
       *   Retrieves all monitoring classes available on the management server.
       * Return Value:
       *   Monitoring class collection
       */
    {
      IPLMSCOMMonitoringClassCollection pIPLMSCOMMonitoringClassCollection = null;
      if (m_mg != null)
      {
        try
        {
          // get monitoring classes
          ReadOnlyCollection<MonitoringClass> moclass = m_mg.GetMonitoringClasses();
          // fill in monitoring class collection
          pIPLMSCOMMonitoringClassCollection = new CPLMSCOMMonitoringClassCollection();
          foreach (MonitoringClass mc in moclass)
          {
            CPLMSCOMMonitoringClassObject cMonitoringClassObject = new CPLMSCOMMonitoringClassObject();
            cMonitoringClassObject.Name = mc.Name;
            cMonitoringClassObject.DisplayName = mc.DisplayName;
            cMonitoringClassObject.Description = mc.Description;
            // add one monitoring object
            pIPLMSCOMMonitoringClassCollection.Add(cMonitoringClassObject);
          }
          m_sLastErrorText = "No error.";
        }
        catch (ServerDisconnectedException ex)
        {
          m_sLastErrorText = "Server Disconnected. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (ServiceNotRunningException ex)
        {
          m_sLastErrorText = ex.Message;
        }
        catch (UnauthorizedAccessMonitoringException ex)
        {
          m_sLastErrorText = "Unauthorized Access. " + ex.Message;
          if (ex.InnerException != null) m_sLastErrorText = m_sLastErrorText + " " + ex.InnerException.Message;
        }
        catch (Exception ex)
        {
          m_sLastErrorText = "Exeption in GetMonitoringClassCollection(). " + ex.ToString();
        }
      }
      else
      {
        m_sLastErrorText = "ManagementGroup object has not been created.";
      }
      return pIPLMSCOMMonitoringClassCollection;
    }

  }
}
