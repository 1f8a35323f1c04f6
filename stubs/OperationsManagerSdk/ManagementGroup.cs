// Stand-in for the Operations Manager SDK's connection to a management group, which no registry
// serves. It connects to a ManagementServer stand-in that runs in this process.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementGroupConnectionSettings
    {
        public ManagementGroupConnectionSettings(string serverName)
        {
            ServerName = serverName;
        }

        public string ServerName { get; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public SecureString Password { get; set; }
    }

    /// <summary>
    /// While its server is stopped, or after it has been started again, the group is not
    /// connected and every call throws ServerDisconnectedException until Reconnect succeeds.
    /// Dispose closes the connection in the same way.
    /// </summary>
    public class ManagementGroup : IDisposable
    {
        private readonly string m_strServerName;
        private readonly ManagementGroupConnectionSettings m_settings;
        private ManagementServer m_server;
        private int m_nRun;

        public ManagementGroup(string serverName)
        {
            m_strServerName = serverName;
            Reconnect();
        }

        public ManagementGroup(ManagementGroupConnectionSettings settings)
        {
            m_strServerName = settings.ServerName;
            m_settings = settings;
            Reconnect();
        }

        public static ManagementGroup Connect(string serverName)
        {
            return new ManagementGroup(serverName);
        }

        public static ManagementGroup Connect(ManagementGroupConnectionSettings settings)
        {
            return new ManagementGroup(settings);
        }

        public bool IsConnected
        {
            get { return m_nRun != 0 && m_server.m_nRun == m_nRun; }
        }

        public void Reconnect()
        {
            ManagementServer server = ManagementServer.Find(m_strServerName);
            server.Authenticate(m_settings);
            m_server = server;
            m_nRun = server.m_nRun;
        }

        public void Dispose()
        {
            m_nRun = 0;
        }

        public string Name
        {
            get { CheckConnected(); return m_server.GroupName; }
        }

        public string Version
        {
            get { CheckConnected(); return m_server.Version; }
        }

        public string ProductId
        {
            get { CheckConnected(); return m_server.ProductId; }
        }

        public ReadOnlyCollection<MonitoringClass> GetMonitoringClasses()
        {
            return GetMonitoringClasses(null);
        }

        public ReadOnlyCollection<MonitoringClass> GetMonitoringClasses(MonitoringClassCriteria criteria)
        {
            CheckConnected();
            lock (m_server.m_lock)
            {
                return m_server.m_classes.FindAll(c => criteria == null || criteria.m_criteria.Matches(c)).AsReadOnly();
            }
        }

        public ReadOnlyCollection<MonitoringObject> GetMonitoringObjects(MonitoringClass monitoringClass)
        {
            CheckConnected();
            List<MonitoringObject> objects = new List<MonitoringObject>();
            lock (m_server.m_lock)
            {
                foreach (MonitoringObject monitoringObject in m_server.m_objects)
                {
                    if (monitoringObject.m_class.Id == monitoringClass.Id)
                    {
                        objects.Add(monitoringObject.BoundTo(this));
                    }
                }
            }
            return objects.AsReadOnly();
        }

        internal void CheckConnected()
        {
            if (!IsConnected)
            {
                throw new ServerDisconnectedException("The connection to the management server '" + m_strServerName + "' is lost.");
            }
        }
    }
}
