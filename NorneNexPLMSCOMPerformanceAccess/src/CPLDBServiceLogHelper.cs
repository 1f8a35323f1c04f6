/*
 * Wraps a log object so that each message is prefixed with a function name and written with a
 * stored mask and a default level. Callers create one helper per method and call WriteLine many
 * times. When the helper is given no log object, both WriteLine overloads do nothing.
 */
using System;

using PLDBSERVICELOGCOMPONENTLib;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public class CPLDBServiceLogHelper
    {
        protected IPLDBServiceLog4 m_pIPLDBServiceLog4;
        protected string m_strFuncName;
        protected Int64 m_lMask;
        protected Int64 m_lLogLevel;
        public CPLDBServiceLogHelper(IPLDBServiceLog4 pIPLDBServiceLog4, Int64 lMask, Int64 lLogLevel, string strFuncName)
        {
            m_pIPLDBServiceLog4 = pIPLDBServiceLog4;
            m_lLogLevel = lLogLevel;
            m_lMask = lMask;
            m_strFuncName = strFuncName;
        }
        private string FuncName
        {
            get { return m_strFuncName; }
            set { m_strFuncName = value; }
        }
        public Int64 Mask
        {
            get { return m_lMask; }
            set { m_lMask = value; }
        }
        public Int64 LogLevel
        {
            get { return m_lLogLevel; }
            set { m_lLogLevel = value; }
        }

        /// <summary>
        /// Joins the stored function name, a colon and a space, and the message; for example, name
        /// "A::B" and message "x" give "A::B: x".
        /// </summary>
        protected string PrepareMsg(string strMsg)
        {
            return m_strFuncName + ": " + strMsg;
        }
        /// <summary>
        /// Writes with the stored mask and the stored level. The 64-bit values are cast to int
        /// because that is what WriteLn takes.
        /// </summary>
        public void WriteLine(string strMsg)
        {                     
            if (m_pIPLDBServiceLog4 != null)
            {
                m_pIPLDBServiceLog4.WriteLn(PrepareMsg(strMsg), (int)m_lMask, (int)m_lLogLevel);
            }
        }
        /// <summary>
        /// Uses the given level for this one message only, keeps the stored mask, and leaves the
        /// LogLevel property unchanged.
        /// </summary>
        public void WriteLine(string strMsg, Int64 lLogLevel)
        {
            if (m_pIPLDBServiceLog4 != null)
            {
                m_pIPLDBServiceLog4.WriteLn(PrepareMsg(strMsg), (int)m_lMask, (int)lLogLevel);
            }
        }


    }
}
