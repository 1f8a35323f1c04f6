// Stand-in for an Operations Manager management server, which no registry serves. It runs in this
// process, under a server name, and holds one management group's classes, objects, counters and
// events. Only the host's side that the callers need is here: start and stop it, fill it, and read
// the events inserted on an object.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading;
using Microsoft.EnterpriseManagement.Common;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Monitoring;

namespace Microsoft.EnterpriseManagement
{
    public class ManagementServer
    {
        private static readonly Dictionary<string, ManagementServer> s_running = new Dictionary<string, ManagementServer>(StringComparer.OrdinalIgnoreCase);
        private static int s_nLastRun;

        internal readonly object m_lock = new object();
        internal readonly List<MonitoringClass> m_classes = new List<MonitoringClass>();
        internal readonly List<MonitoringObject> m_objects = new List<MonitoringObject>();
        private readonly string m_strDomain;
        private readonly string m_strUserName;
        private readonly string m_strPassword;
        private int m_nLastCounterId;
        // 0 while stopped; each start gives a new number, so groups connected to an earlier run stay
        // disconnected until they reconnect.
        internal volatile int m_nRun;

        /// <summary>
        /// Without an account, only connections as the current identity are accepted.
        /// </summary>
        public ManagementServer(string serverName, string groupName, string version, string productId, string domain = null, string userName = null, string password = null)
        {
            ServerName = serverName;
            GroupName = groupName;
            Version = version;
            ProductId = productId;
            m_strDomain = domain;
            m_strUserName = userName;
            m_strPassword = password;
        }

        public string ServerName { get; }
        public string GroupName { get; }
        public string Version { get; }
        public string ProductId { get; }

        public void Start()
        {
            lock (s_running)
            {
                if (s_running.TryGetValue(ServerName, out ManagementServer other) && other != this)
                {
                    throw new InvalidOperationException("Another management server runs under the name " + ServerName);
                }
                if (m_nRun == 0)
                {
                    s_running[ServerName] = this;
                    m_nRun = ++s_nLastRun;
                }
            }
        }

        public void Stop()
        {
            lock (s_running)
            {
                if (m_nRun != 0)
                {
                    s_running.Remove(ServerName);
                    m_nRun = 0;
                }
            }
        }

        public MonitoringClass AddClass(string name, string displayName = null, string description = null)
        {
            MonitoringClass monitoringClass = new MonitoringClass(name, displayName, description);
            lock (m_lock)
            {
                m_classes.Add(monitoringClass);
            }
            return monitoringClass;
        }

        public MonitoringObject AddObject(MonitoringClass monitoringClass, string name, string displayName, string path)
        {
            MonitoringObject monitoringObject = new MonitoringObject(this, monitoringClass, name, displayName, path);
            lock (m_lock)
            {
                m_objects.Add(monitoringObject);
            }
            return monitoringObject;
        }

        /// <summary>
        /// Adds a counter with no sample yet; it is the one that inserted samples of the same names
        /// go to.
        /// </summary>
        public MonitoringPerformanceData AddCounter(MonitoringObject monitoringObject, string objectName, string counterName, string instanceName)
        {
            return monitoringObject.Counter(objectName, counterName, instanceName);
        }

        public ReadOnlyCollection<CustomMonitoringEvent> GetEvents(MonitoringObject monitoringObject)
        {
            lock (m_lock)
            {
                return new List<CustomMonitoringEvent>(monitoringObject.m_events).AsReadOnly();
            }
        }

        internal int NextCounterId()
        {
            return Interlocked.Increment(ref m_nLastCounterId);
        }

        internal static ManagementServer Find(string serverName)
        {
            lock (s_running)
            {
                if (serverName == null || !s_running.TryGetValue(serverName, out ManagementServer server))
                {
                    throw new ServiceNotRunningException("No management server runs on '" + serverName + "'.");
                }
                return server;
            }
        }

        /// <summary>
        /// No settings means the current identity, which is accepted; an account must match the
        /// server's, domain and user ignoring case.
        /// </summary>
        internal void Authenticate(ManagementGroupConnectionSettings settings)
        {
            if (settings == null)
            {
                return;
            }
            string password = settings.Password == null ? "" : new NetworkCredential("", settings.Password).Password;
            if (m_strUserName == null
                || !string.Equals(settings.UserName, m_strUserName, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(settings.Domain ?? "", m_strDomain ?? "", StringComparison.OrdinalIgnoreCase)
                || password != (m_strPassword ?? ""))
            {
                throw new UnauthorizedAccessMonitoringException("The account " + settings.Domain + "\\" + settings.UserName + " is not allowed on '" + ServerName + "'.");
            }
        }
    }
}
