// Stand-in for the Operations Manager SDK's exceptions and criteria expressions, which no registry
// serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.EnterpriseManagement.Common
{
    /// <summary>
    /// These exceptions derive straight from Exception here, while the SDK derives them from its
    /// own exception base class, so a catch of that base class does not catch these.
    /// </summary>
    public class ServerDisconnectedException : Exception
    {
        public ServerDisconnectedException(string message) : base(message) { }
    }

    public class ServiceNotRunningException : Exception
    {
        public ServiceNotRunningException(string message) : base(message) { }
    }

    public class UnauthorizedAccessMonitoringException : Exception
    {
        public UnauthorizedAccessMonitoringException(string message) : base(message) { }
    }

    /// <summary>
    /// A criteria expression: clauses "Property = 'value'" or "Property LIKE 'pattern'" ('%' any
    /// run, '_' one character, '' a quote), joined by AND, on the public properties of one type.
    /// Names and values compare ignoring case. Anything else throws ArgumentException here.
    /// </summary>
    internal class Criteria
    {
        /// <summary>
        /// Only = and LIKE clauses joined by AND are accepted, whereas the SDK's criteria language
        /// also has OR, NOT, comparisons and parentheses.
        /// </summary>
        private static readonly Regex s_clause = new Regex(@"\G\s*(?<and>AND\s+)?(?<property>\w+)\s*(?<operator>=|LIKE\b)\s*'(?<value>(?:[^']|'')*)'\s*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        private readonly List<KeyValuePair<PropertyInfo, Regex>> m_clauses = new List<KeyValuePair<PropertyInfo, Regex>>();

        internal Criteria(string expression, Type target)
        {
            int at = 0;
            do
            {
                Match clause = s_clause.Match(expression ?? "", at);
                if (!clause.Success || clause.Groups["and"].Success != (m_clauses.Count > 0))
                {
                    throw new ArgumentException("Invalid criteria at position " + at + ": " + expression);
                }
                PropertyInfo property = target.GetProperty(clause.Groups["property"].Value, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    throw new ArgumentException("Unknown property in criteria: " + clause.Groups["property"].Value);
                }
                string value = clause.Groups["value"].Value.Replace("''", "'");
                bool like = clause.Groups["operator"].Value != "=";
                m_clauses.Add(new KeyValuePair<PropertyInfo, Regex>(property, new Regex("^" + (like ? LikeToRegex(value) : Regex.Escape(value)) + "$",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline)));
                at = clause.Index + clause.Length;
            } while (at < expression.Length);
        }

        internal bool Matches(object target)
        {
            foreach (KeyValuePair<PropertyInfo, Regex> clause in m_clauses)
            {
                if (!clause.Value.IsMatch(Convert.ToString(clause.Key.GetValue(target), CultureInfo.InvariantCulture) ?? ""))
                {
                    return false;
                }
            }
            return true;
        }

        private static string LikeToRegex(string pattern)
        {
            StringBuilder regex = new StringBuilder();
            foreach (char c in pattern)
            {
                regex.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
            }
            return regex.ToString();
        }
    }
}
