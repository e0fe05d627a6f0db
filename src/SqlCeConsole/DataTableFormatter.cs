/*
 * Turns a DataTable into delimited text for the clipboard by implementing IDataObject for two
 * formats: comma separated values, returned as a UTF-8 MemoryStream, and Unicode text, returned as
 * a string. Both builders write a header row of column names and then one line per row that is not
 * deleted, joining fields with the current culture's list separator and wrapping string values in
 * double quotes. The text is rebuilt from the table on every GetData call, so it reflects the
 * table as it is at that moment. Queries by Type report no data, and every SetData overload
 * ignores its input.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace Dallerex.SqlCeConsole
{
    /// <summary>
    /// Exposes a data table to the clipboard as comma separated and unicode text.
    /// </summary>
    public class DataTableFormatter : IDataObject
    {
        protected DataTable m_dataTable;
        /// <summary>
        /// Only the starting capacity of the StringBuilder in both builders; a larger table simply
        /// grows the builder, so this limits nothing.
        /// </summary>
        protected int m_nMaxBuf = 32768;
        /// <summary>
        /// Both constructors overwrite this through InitSeparator; under a culture whose list
        /// separator is ";" a header of columns a and b becomes "a;b".
        /// </summary>
        protected string m_strListSep = ",";

        public DataTableFormatter(DataTable table, int nMaxBuf)
        {
            m_dataTable = table;
            m_nMaxBuf = nMaxBuf;

            // Caputure the list separator
            InitSeparator();
        }

        public DataTableFormatter(DataTable table)
        {
            m_dataTable = table;
            // Caputure the list separator
            InitSeparator();
        }

        /// <summary>
        /// Reads the separator once, at construction, so a later change of the current culture does
        /// not affect this instance.
        /// </summary>
        private void InitSeparator()
        {
            CultureInfo ci = System.Globalization.CultureInfo.CurrentCulture;
            m_strListSep = ci.TextInfo.ListSeparator;
        }

        /// <summary>
        /// Returns the data string in unicode representtaion
        /// </summary>
        /// <returns>a string in unicode text format</returns>
        private string UnicodeText()
        {
            StringBuilder sb = new StringBuilder(m_nMaxBuf);

            // Get the column headers
            for (int i = 0; i < m_dataTable.Columns.Count; i++)
            {
                DataColumn col = m_dataTable.Columns[i];
                if (i > 0)
                {
                    sb.Append(m_strListSep);
                }
                sb.Append(col.ColumnName);
            }
            // The Unicode form ends each line with "\n", while the comma separated form uses
            // Environment.NewLine.
            sb.Append("\n");

            // Get each row
            for (int i = 0; i < m_dataTable.Rows.Count; i++)
            {
                DataRow row = m_dataTable.Rows[i];
                // Deleted rows are skipped because reading fields of a deleted DataRow throws.
                if (row.RowState == DataRowState.Deleted)
                    continue;
                for (int j = 0; j < m_dataTable.Columns.Count; j++)
                {
                    if (j > 0)
                    {
                        sb.Append(m_strListSep);
                    }
                    // Matches on the runtime type name, so a DBNull cell takes the else branch and
                    // prints as an empty, unquoted field; for example the values "ab", 5 and
                    // DBNull give "ab" in quotes, then 5, then an empty field, separated by
                    // commas.
                    if (row[j].GetType().ToString() == "System.String")
                    {
                        sb.Append("\"");
                        sb.Append(row[j].ToString());
                        sb.Append("\"");
                    }
                    else
                    {
                        sb.Append(row[j].ToString());
                    }
                }
                sb.Append("\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns the data string in comma seperated representtaion
        /// </summary>
        /// <returns>a string in comma seperated format</returns>
        private MemoryStream CommaSeparated()
        {
            StringBuilder sb = new StringBuilder(m_nMaxBuf);

            // Get the column headers
            for (int i = 0; i < m_dataTable.Columns.Count; i++)
            {
                DataColumn col = m_dataTable.Columns[i];
                if (i > 0)
                {
                    sb.Append(m_strListSep);
                }
                sb.Append(col.ColumnName);
            }
            sb.Append(System.Environment.NewLine);

            // Get each row
            for (int i = 0; i < m_dataTable.Rows.Count; i++)
            {
                DataRow row = m_dataTable.Rows[i];
                if (row.RowState == DataRowState.Deleted)
                    continue;
                for (int j = 0; j < m_dataTable.Columns.Count; j++)
                {
                    if (j > 0)
                    {
                        sb.Append(m_strListSep);
                    }
                    // Same quoting rule as the Unicode builder, written as a switch.
                    switch (row[j].GetType().ToString())
                    {
                        case "System.String":
                            sb.Append("\"");
                            sb.Append(row[j].ToString());
                            sb.Append("\"");
                            break;
                        default:
                            sb.Append(row[j].ToString());
                            break;
                    }
                }
                sb.Append(System.Environment.NewLine);
            }

            // Convert the string to a UTF-8 byte array
            byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());
            // The stream wraps the buffer and starts at position 0, ready for the reader.
            MemoryStream ms = new MemoryStream(buffer);
            return ms;
        }

        /// <summary>
        /// Answers false for every Type, so callers must ask by format name.
        /// </summary>
        public bool GetDataPresent(Type format)
        {
            return false;
        }

        bool IDataObject.GetDataPresent(string format)
        {
            // Only these two format names are reported as present; the autoConvert overload below
            // gives the same answers.
            if (format == DataFormats.CommaSeparatedValue)
            {
                return true;
            }

            if (format == DataFormats.UnicodeText)
            {
                return true;
            }

            return false;
        }

        bool IDataObject.GetDataPresent(string format, bool autoConvert)
        {
            if (format == DataFormats.CommaSeparatedValue)
            {
                return true;
            }

            if (format == DataFormats.UnicodeText)
            {
                return true;
            }

            return false;
        }

        public object GetData(Type format)
        {
            return null;
        }

        object IDataObject.GetData(string format)
        {
            if (format == DataFormats.CommaSeparatedValue)
            {
                // Each request builds a new stream or string, so the table is read again every
                // time.
                return CommaSeparated();
            }
            if (format == DataFormats.UnicodeText)
            {
                return UnicodeText();
            }
            // Any other format name yields null instead of throwing.
            return null;
        }

        object IDataObject.GetData(string format, bool autoConvert)
        {
            if (format == DataFormats.CommaSeparatedValue)
            {
                return CommaSeparated();
            }
            if (format == DataFormats.UnicodeText)
            {
                return UnicodeText();
            }
            return null;
        }

        public String[] GetFormats()
        {
            // Lists the comma separated format first and then Unicode text, the same two names
            // that GetDataPresent accepts.
            String[] formats = new String[2];
            formats[0] = DataFormats.CommaSeparatedValue;
            formats[1] = DataFormats.UnicodeText;
            return formats;
        }

        String[] IDataObject.GetFormats(bool autoConvert)
        {
            // Must return the same as above, since we don't do any autoconversion
            String[] formats = new String[2];
            formats[0] = DataFormats.CommaSeparatedValue;
            formats[1] = DataFormats.UnicodeText;
            return formats;
        }

        // Set methods should not be supported
        public void SetData(object data)
        {
        }

        void IDataObject.SetData(Type format, object data)
        {
        }

        /// <summary>
        /// Ignoring the data keeps the clipboard content tied to the table passed to the
        /// constructor.
        /// </summary>
        void IDataObject.SetData(string format, object data)
        {
        }

        void IDataObject.SetData(string format, bool autoConvert, object data)
        {
        }
    }
}
