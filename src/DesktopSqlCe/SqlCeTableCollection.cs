/*
 * Holds tables in insertion order, with a case-insensitive name index: a hashtable maps each
 * lower-cased name to the table's list position, and a lookup by name reads that position and then
 * the list.
 */
using System;
using System.Collections;

namespace Dallerex.DesktopSqlCe
{
	public class SqlCeTableCollection : ICollection
	{
        Hashtable m_mapIndex;
        ArrayList m_arrTable;
		public SqlCeTableCollection()
		{
            m_mapIndex = new Hashtable(257);
            m_arrTable = new ArrayList(256);
		}
        public void Add(SqlCeTable table)
        {
            // The stored position is Count before the add, which is the index the table receives.
            // Adding a second table with the same name points the name at the newer table, while
            // both stay in the list.
            m_mapIndex[table.Name.ToLower()] = Count;
            m_arrTable.Add(table);
        }
        public void Clear()
        {
            m_arrTable.Clear();
            m_mapIndex.Clear();
        }
        public SqlCeTable this[int iIndex]
        {
            get{return (SqlCeTable)m_arrTable[iIndex];}
        }
        public SqlCeTable this[string strTableName]
        {
            get
            {
                // A name that is not present gives null from the hashtable, which fails to unbox,
                // so callers check Contains first.
                int iIndex = (int)m_mapIndex[strTableName.ToLower()];
                return (SqlCeTable)m_arrTable[iIndex];
            }
        }
        public bool Contains(string strTableName)
        {
            return m_mapIndex.Contains(strTableName.ToLower());
        }
        #region ICollection Members

        public bool IsSynchronized
        {
            get
            {
                return m_arrTable.IsSynchronized;
            }
        }

        public int Count
        {
            get
            {
                return m_arrTable.Count;
            }
        }

        public void CopyTo(Array array, int index)
        {
            m_arrTable.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get
            {
                return m_arrTable.SyncRoot;
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return m_arrTable.GetEnumerator();
        }

        #endregion
    }
}
