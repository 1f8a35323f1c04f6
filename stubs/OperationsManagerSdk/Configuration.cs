// Stand-in for the Operations Manager SDK's monitoring classes and their criteria, which no
// registry serves.
using System;
using Microsoft.EnterpriseManagement.Common;

namespace Microsoft.EnterpriseManagement.Configuration
{
    public class MonitoringClass
    {
        internal MonitoringClass(string name, string displayName, string description)
        {
            Id = Guid.NewGuid();
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public Guid Id { get; }
        public string Name { get; }
        public string DisplayName { get; }
        public string Description { get; }
    }

    /// <summary>
    /// Matches on the properties of MonitoringClass; see Criteria for the syntax.
    /// </summary>
    public class MonitoringClassCriteria
    {
        internal readonly Criteria m_criteria;

        public MonitoringClassCriteria(string criteria)
        {
            m_criteria = new Criteria(criteria, typeof(MonitoringClass));
        }
    }
}
