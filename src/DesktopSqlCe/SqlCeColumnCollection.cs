using System;
using System.Collections;

namespace Dallerex.DesktopSqlCe
{

    /// <summary>
    /// Columns are kept in insertion order in a list. A name-to-position map with lower-cased keys
    /// sits beside it, so name lookups ignore case.
    /// </summary>
    public class SqlCeColumnCollection : ICollection
    {
        private System.Collections.Hashtable m_mapIndex;
        private System.Collections.ArrayList m_arrColumn;

        //  Constructor
        public SqlCeColumnCollection()
        {
            m_mapIndex = new System.Collections.Hashtable();
            m_arrColumn = new System.Collections.ArrayList();
        }

        //  Remove all items from the collection.
        public void Clear()
        {
            // Both stores are cleared together, since the map holds positions into the list.
            m_mapIndex.Clear();
            m_arrColumn.Clear();
        }

        //  Add an item to the collection.
        public void Add(SqlCeColumn column)
        {
            // ToLower uses the current culture. The map entry is added before the list entry, so a
            // duplicate name (in any case) makes Hashtable.Add throw before the list is touched
            // and both stay in step.
            string    strName = column.Name.ToLower();
            int       nIndex = m_arrColumn.Count;

            m_mapIndex.Add(strName, nIndex);
            m_arrColumn.Add(column);
        }

        //  Get.Set an item by index.
        public SqlCeColumn this[int iIndex]
        {
            get
            {
                return (SqlCeColumn) m_arrColumn[iIndex];
            }
            set
            {
                string    strName = value.Name.ToLower();

                // The replaced column's name no longer maps to this position.
                m_mapIndex.Remove(((SqlCeColumn) m_arrColumn[iIndex]).Name.ToLower());
                m_mapIndex[strName] = iIndex;
                m_arrColumn[iIndex] = value;
            }
        }

        //  Get.Set an item by column name.
        public SqlCeColumn this[string strColName]
        {
            get
            {
                string strName = strColName.ToLower();
                // An unknown name gives a null map value, and the unboxing cast throws
                // NullReferenceException rather than returning null. Check Contains first.
                int nIndex = (int) m_mapIndex[strName];

                return (SqlCeColumn) m_arrColumn[nIndex];
            }
            set
            {
                string strName = strColName.ToLower();
                int nIndex = (int) m_mapIndex[strName];

                // Replaced by position, so the map follows the new column's name.
                this[nIndex] = value;
            }
        }

        //  Does the collection contain a column with the specified column
        //  name?
        public bool Contains(string strColumnName)
        {
            return m_mapIndex.Contains(strColumnName.ToLower());
        }

        //  Is the collection synchronized?
        public bool IsSynchronized
        {
            get { return m_arrColumn.IsSynchronized; }
        }

        //  Get the collection item count.
        public int Count
        {
            get { return m_arrColumn.Count; }
        }

        //  Copy the collection to an array.
        public void CopyTo(Array array, int index)
        {
            m_arrColumn.CopyTo(array, index);
        }

        //  Get the sync object used for synchronization.
        public object SyncRoot
        {
            get { return m_arrColumn.SyncRoot; }
        }

        //  Get an enumerator for the collection.      
        public IEnumerator GetEnumerator()
        {
            return m_arrColumn.GetEnumerator();
        }

    } // SqlCeColumnCollection

} // Dallerex.DesktopSqlCe
