/*
 * Wraps one SqlCeColumn so a property grid can show its schema facts. Each public property reads
 * straight through to the column on every get, so the grid shows current values and nothing is
 * cached. The Category attributes group them into Schema, Identity and SQL sections. With no
 * setters, the grid shows every property read-only.
 */
using System.ComponentModel;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
    /// <summary>
    /// Read-only view of one column for the property grid.
    /// </summary>
    public class ColumnEditor
    {
        /// <summary>
        /// Neither argument is checked for null; a null column makes every property getter throw
        /// once the grid reads it.
        /// </summary>
        public ColumnEditor( DbEditor dbEditor, SqlCeColumn column )
        {
            m_dbEditor = dbEditor;
            m_column = column;
        }

        /// <summary>
        /// Returns the same column object handed to the constructor.
        /// </summary>
        public SqlCeColumn GetColumn()
        {
            return m_column;
        }

        /// <summary>
        /// Protected, so subclasses can reach both the editor and the column.
        /// </summary>
        protected DbEditor m_dbEditor;
        protected SqlCeColumn m_column;

        [CategoryAttribute("Schema"), DescriptionAttribute("Column name.")]
        public string Name
        {
            get { return m_column.Name; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("SQL type.")]
        public string Type
        {
            // Shows the SQL name of the type as a plain string rather than the type object.
            get { return m_column.Type.SqlTypeName; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Size of the type.")]
        public int Size
        {
            get { return m_column.Size; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Numeric precision.")]
        public short Precision
        {
            get { return m_column.Precision; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Numeric scale.")]
        public short Scale
        {
            get { return m_column.Scale; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Position in the table.")]
        public int Ordinal
        {
            get { return m_column.Ordinal; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Whether the column takes NULL.")]
        public bool Nullable
        {
            get { return m_column.IsNullable; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Default value.")]
        public string Default
        {
            get { return m_column.Default; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Part of the primary key.")]
        public bool PrimaryKey
        {
            get { return m_column.PrimaryKey; }
        }

        [CategoryAttribute("Identity"), DescriptionAttribute("Identity column.")]
        public bool Identity
        {
            get { return m_column.Identity; }
        }

        [CategoryAttribute("Identity"), DescriptionAttribute("Identity seed.")]
        public int Seed
        {
            // Seed and Increment are shown whatever Identity says, so the grid lists them for
            // non-identity columns too.
            get { return m_column.Seed; }
        }

        [CategoryAttribute("Identity"), DescriptionAttribute("Identity increment.")]
        public int Increment
        {
            get { return m_column.Increment; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Row GUID column.")]
        public bool RowGuid
        {
            get { return m_column.RowGuid; }
        }

        [CategoryAttribute("SQL"), DescriptionAttribute("SQL command to DROP this column.")]
        public string DropCommand
        {
            // The DROP statement is built by the column; this property only passes its text on.
            get { return m_column.DropCommand; }
        }
    }
}
