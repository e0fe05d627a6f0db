/*
 * Exposes one table to a property grid. Each public property reads straight through to the wrapped
 * table, so the grid shows its name, the counts of its columns, indexes and foreign keys, and its
 * CREATE and DROP commands. No property has a setter, so the grid shows all of them read-only.
 */
using System.ComponentModel;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
    /// <summary>
    /// Read-only view of one table for the property grid; tree nodes of tables carry it.
    /// </summary>
    public class TableEditor
    {
        public TableEditor( DbEditor dbEditor, SqlCeTable table )
        {
            m_dbEditor = dbEditor;
            m_table = table;
        }

        /// <summary>
        /// This is a method rather than a property, so the grid doesn't list it. Callers use it to
        /// reach the table itself.
        /// </summary>
        public SqlCeTable GetTable()
        {
            return m_table;
        }

        protected DbEditor m_dbEditor;
        protected SqlCeTable m_table;

        [CategoryAttribute("Schema"), DescriptionAttribute("Table name.")]
        public string Name
        {
            get { return m_table.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Number of columns.")]
        public int Columns
        {
            // Counts are read on each get, so they follow the table's collections at that moment.
            get { return m_table.Columns.Count; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Number of indexes.")]
        public int Indexes
        {
            get { return m_table.Indexes.Count; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Number of foreign keys.")]
        public int ForeignKeys
        {
            get { return m_table.ForeignKeys.Count; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to CREATE this table.")]
        public string CreateCommand
        {
            get { return m_table.CreateCommand; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to DROP this table.")]
        public string DropCommand
        {
            get { return m_table.DropCommand; }
        }
    }
}
