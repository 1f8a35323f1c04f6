// Stand-in for the log component's COM interop (PLDBSERVICELOGCOMPONENTLib), which no registry
// serves: the interface the libraries call, and one class standing in for the component itself.
using System.IO;

namespace PLDBSERVICELOGCOMPONENTLib
{
    public interface IPLDBServiceLog4
    {
        void WriteLn(string strMsg, int lMask, int lLevel);
    }

    /// <summary>
    /// Writes every line, with its mask and level, to the TextWriter it is handed.
    /// </summary>
    public class PLDBServiceLog : IPLDBServiceLog4
    {
        protected TextWriter m_writer;

        public PLDBServiceLog(TextWriter writer)
        {
            m_writer = writer;
        }

        public void WriteLn(string strMsg, int lMask, int lLevel)
        {
            lock (m_writer)
            {
                m_writer.WriteLine("[mask " + lMask + ", level " + lLevel + "] " + strMsg);
            }
        }
    }
}
