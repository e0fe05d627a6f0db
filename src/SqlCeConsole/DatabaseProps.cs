/*
 * Wraps the open SqlCeDatabase so a property grid shows its file, format version, encryption,
 * temporary folder and table count. Each getter reads the database anew, so a refreshed grid shows
 * its current values.
 */
using System.ComponentModel;
using Dallerex.DesktopSqlCe;

namespace Dallerex.SqlCeConsole
{
    /// <summary>
    /// Read-only view of the open database for the property grid.
    /// </summary>
    public class DatabaseProps
    {
        public DatabaseProps( SqlCeDatabase db )
        {
            // The database is not null-checked; every getter dereferences it.
            m_db = db;
        }

        protected SqlCeDatabase m_db;

        [CategoryAttribute("Database"), DescriptionAttribute("Database file on the device.")]
        public string FileName
        {
            get { return m_db.FileName; }
        }

        [CategoryAttribute("Database"), DescriptionAttribute("Database format version.")]
        public int Version
        {
            get { return m_db.Version; }
        }

        [CategoryAttribute("Database"), DescriptionAttribute("Whether the database is encrypted.")]
        public bool Encrypted
        {
            get { return m_db.Encrypted; }
        }

        [CategoryAttribute("Database"), DescriptionAttribute("Temporary folder on the device.")]
        public string TempPath
        {
            get { return m_db.TempPath; }
        }

        [CategoryAttribute("Schema"), DescriptionAttribute("Number of tables.")]
        public int Tables
        {
            // Shows the count of the Tables collection, not the tables themselves.
            get { return m_db.Tables.Count; }
        }
    }
}
