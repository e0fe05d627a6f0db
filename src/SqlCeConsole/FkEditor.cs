/*
 * Wraps foreign key schema objects in read-only views for display. FkColumnEditor pairs a foreign
 * key column with the primary key column it refers to and returns their names. FkEditor forwards a
 * foreign key's name, table names, delete and update actions, and CREATE and DROP SQL, tagged with
 * category and description attributes.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
    /// <summary>
    /// Holds the two columns of one foreign key mapping; its properties return only their names.
    /// </summary>
    public class FkColumnEditor
    {
        public FkColumnEditor( DbEditor dbEditor, SqlCeColumn colFk, SqlCeColumn colPk )
        {
            m_dbEditor = dbEditor;
            m_colFk = colFk;
            m_colPk = colPk;
        }

        protected DbEditor m_dbEditor;
        protected SqlCeColumn m_colFk;
        protected SqlCeColumn m_colPk;

        public string FKColumn
        {
            get { return m_colFk.Name; }
        }

        public string PKColumn
        {
            get { return m_colPk.Name; }
        }
    }

    /// <summary>
    /// Each property reads the wrapped foreign key on every call, so the values reflect that
    /// object's current state; no property has a setter.
    /// </summary>
    public class FkEditor
    {
        public FkEditor( DbEditor dbEditor, SqlCeForeignKey fk )
        {
            m_dbEditor = dbEditor;
            m_fk = fk;
        }

        /// <summary>
        /// A method rather than a property, so it stays out of the attributed property list while
        /// giving callers the wrapped object.
        /// </summary>
        public SqlCeForeignKey GetForeignKey()
        {
            return m_fk;
        }

        protected DbEditor m_dbEditor;
        protected SqlCeForeignKey m_fk;

        /// <summary>
        /// Category groups the properties into Schema and SQL sections for components that read
        /// these attributes.
        /// </summary>
        [CategoryAttribute("Schema"), DescriptionAttribute("Foreign key name.")]
        public string Name
        {
            get { return m_fk.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Source table name.")]
        public string Table
        {
            get { return m_fk.Table.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Reference table name.")]
        public string RefTable
        {
            get { return m_fk.RefTable.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("ON DELETE action.")]
        public string OnDelete
        {
            get { return m_fk.OnDelete; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("ON UPDATE action.")]
        public string OnUpdate
        {
            get { return m_fk.OnUpdate; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to CREATE this foreign key.")]
        public string CreateCommand
        {
            get { return m_fk.CreateCommand; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to DROP this foreign key.")]
        public string DropCommand
        {
            get { return m_fk.DropCommand; }
        }

    }
}
