/*
 * Keeps raw performance samples in insertion order for GetPerfDataCollection. Samples from every
 * matched entry share one flat list.
 */
using System;
using System.Collections.Generic;

namespace NorneNex.PLMSCOMPerformanceAccessor
{
    public class CPLMSCOMPerfDataCollection : IPLMSCOMPerfDataCollection
    {
        protected List<CPLMSCOMPerfDataValue> m_aPerfDataValueColl;
        public CPLMSCOMPerfDataCollection()
        {
            m_aPerfDataValueColl = new List<CPLMSCOMPerfDataValue>(); 
        }
        public int Count
        {
            get { return m_aPerfDataValueColl.Count; }
        }

        /// <summary>
        /// The getter returns object, and the setter casts to the concrete value class, so any
        /// other type throws InvalidCastException.
        /// </summary>
        public object this[int nIndex]
        {
            get { return m_aPerfDataValueColl[nIndex]; }
            set { m_aPerfDataValueColl[nIndex] = (CPLMSCOMPerfDataValue)value; }
        }

        /// <summary>
        /// Null throws ArgumentNullException. Any non-null value that is not the concrete class
        /// fails the cast.
        /// </summary>
        public void Add(IPLMSCOMPerfDataValue pIPLMSCOMPerfDataValue)
        {
            if (pIPLMSCOMPerfDataValue == null)
            {
                throw new ArgumentNullException("pIPLMSCOMPerfDataValue", "Failed, argument is null");
            }
            m_aPerfDataValueColl.Add((CPLMSCOMPerfDataValue)pIPLMSCOMPerfDataValue);
        }
    }
}
