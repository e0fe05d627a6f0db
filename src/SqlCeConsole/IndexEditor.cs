/*
 * Wraps one SqlCeIndex so a property grid shows its name, owning table, primary and unique flags
 * and its CREATE and DROP statements, each a read-only pass-through to the index on every get.
 */
using System.ComponentModel;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
    /// <summary>
    /// Read-only view of one index or primary key for the property grid.
    /// </summary>
    public class IndexEditor
    {
        /// <summary>
        /// Neither argument is checked; a null index makes each getter throw.
        /// </summary>
        public IndexEditor( DbEditor dbEditor, SqlCeIndex index )
        {
            m_dbEditor = dbEditor;
            m_index = index;
        }

        public SqlCeIndex GetIndex()
        {
            // Returns the wrapped index object itself.
            return m_index;
        }

        protected DbEditor m_dbEditor;
        protected SqlCeIndex m_index;

        [CategoryAttribute("Schema"), DescriptionAttribute("Index name.")]
        public string Name
        {
            get { return m_index.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Table name.")]
        public string Table
        {
            // Reads the name through the index's Table reference, so an index with no table would
            // throw here.
            get { return m_index.Table.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Primary key.")]
        public bool Primary
        {
            get { return m_index.Primary; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Unique index.")]
        public bool Unique
        {
            get { return m_index.Unique; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to CREATE this index.")]
        public string CreateCommand
        {
            get { return m_index.CreateCommand; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to DROP this index.")]
        public string DropCommand
        {
            get { return m_index.DropCommand; }
        }
    }
}
