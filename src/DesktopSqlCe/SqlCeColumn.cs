using System;

namespace Dallerex.DesktopSqlCe
{

    /// <summary>
    /// Column metadata, filled either from a raw record or through the properties. Fixed-length,
    /// long, nullable, row-version, write and key status are all bits in Flags. PrimaryKey and
    /// RowGuid are separate fields.
    /// </summary>
    public class SqlCeColumn
    {
        //  Constructor
        public SqlCeColumn() {}

        //  Constructor
        public SqlCeColumn(string strName)
        {
            m_strName = strName;
        }

        //  Constructor
        public SqlCeColumn(byte[] data, int iIndex)
        {
            // Record layout relative to iIndex: name in bytes 0–127, default in 258–515, type
            // (Int16) at 516, flags 520, size 524, ordinal 528, precision 532, scale 534, identity
            // 536, seed 540, increment 544, row-guid 548. The record must hold at least iIndex +
            // 552 bytes or the reads throw.
            int       i = iIndex;
            short     iType;
            bool      bFixed;
            bool      bLong;
            char[]    trimChars = {' ', '\0'};
            string    str;

            // 128 bytes of UTF-16 is 64 characters, the name's limit; the default takes its whole
            // 258-byte field. Spaces and NULs are trimmed from both ends, so padding never reaches
            // Name or Default.
            str = System.Text.Encoding.Unicode.GetString(data, i, 128);
            m_strName = str.Trim(trimChars);
            str = System.Text.Encoding.Unicode.GetString(data, i + 258, 258);
            m_strDefault = str.Trim(trimChars);
            iType = BitConverter.ToInt16(data, 516 + i);
            m_dwFlags = BitConverter.ToUInt32(data, 520 + i);
            m_nSize = BitConverter.ToInt32(data, 524 + i);
            m_nOrdinal = BitConverter.ToInt32(data, 528 + i);
            m_nPrecision = BitConverter.ToInt16(data, 532 + i);
            m_nScale = BitConverter.ToInt16(data, 534 + i);
            // Identity is read as a 16-bit field but row-guid as 32 bits. In both, any nonzero
            // value counts as true.
            m_bIdentity = BitConverter.ToInt16(data, 536 + i) != 0;
            m_nSeed = BitConverter.ToInt32(data, 540 + i);
            m_nIncr = BitConverter.ToInt32(data, 544 + i);
            m_bRowGuid = BitConverter.ToInt32(data, 548 + i) != 0;

            bFixed = (m_dwFlags & DBCOLUMNFLAGS.ISFIXEDLENGTH) != 0;
            bLong = (m_dwFlags & DBCOLUMNFLAGS.ISLONG) != 0;
            
            // The type copies the fixed and long bits at this point. Later changes through
            // IsFixedLength or IsLong alter Flags only and do not reach Type.
            m_type = new SqlCeColumnType((OleDbType)iType, bFixed, bLong);
        }

        //  Return drop-column command.
        public string DropCommand
        {
            // Requires Table to be set. Both names are wrapped in double quotes, e.g. table Orders
            // and column Id give ALTER TABLE "Orders" DROP COLUMN "Id".
            get
            {
                if (m_table == null)
                    throw new InvalidOperationException(
                        "Column not attached to a table.");

                System.Text.StringBuilder b =
                    new System.Text.StringBuilder(1024);
                
                b.Append("ALTER TABLE \"");
                b.Append(m_table.Name);
                b.Append("\" DROP COLUMN \"");
                b.Append(m_strName);
                b.Append("\"");

                return b.ToString();
            }
        }

        //  Rename the column.
        public void Rename(string strNewName)
        {
            // Table must be set. The native rename runs first and the cached name changes only if
            // it succeeds, so on failure Name keeps the old value.
            SqlCeDatabase d = m_table.Database;

            if (!SqlCeApi.ColumnRename(d.Pipe.PipePtr, m_table.Name,
                m_strName, strNewName))
                throw new SqlCeException(d.Pipe);

            m_strName = strNewName;
        }

        //  Get.Set owning table.
        public SqlCeTable Table
        {
            get { return m_table;  }
            set { m_table = value; }
        }

        //  Get.Set column name.
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        //  Get.Set type.
        public SqlCeColumnType Type
        {
            get { return m_type;  }
            set { m_type = value; }
        }

        //  Get.Set flags.
        public System.UInt32 Flags
        {
            get { return m_dwFlags;  }
            set { m_dwFlags = value; }
        }

        //  Get.Set default value.
        public string Default
        {
            get { return m_strDefault;  }
            set { m_strDefault = value; }
        }

        //  Get.Set the column ordinal.
        public int Ordinal
        {
            get { return m_nOrdinal;  }
            set { m_nOrdinal = value; }
        }

        //  Get.Set the type size.
        public int Size
        {
            get { return m_nSize;  }
            set { m_nSize = value; }
        }

        //  Get.Set the identity status.
        public bool Identity
        {
            get { return m_bIdentity;  }
            set { m_bIdentity = value; }
        }

        //  Get.Set the identity seed value.
        public int Seed
        {
            get { return m_nSeed;  }
            set { m_nSeed = value; }
        }

        //  Get.Set the identity increment value.
        public int Increment
        {
            get { return m_nIncr;  }
            set { m_nIncr = value; }
        }

        //  Get.Set the nullable status.
        public bool IsNullable
        {
            // Nullability is the 0x20 bit of Flags. The setter changes only that bit.
            get { return (m_dwFlags & NULLABLE_FLAG) != 0; }
            set
            {
                if (value)
                    m_dwFlags |= NULLABLE_FLAG;
                else
                    m_dwFlags &= ~NULLABLE_FLAG;
            }
        }

        //  Get the read-only status.
        public bool IsReadOnly
        {
            // Read-only whenever the write bit is clear. That includes a column built without a
            // record, whose Flags start at 0.
            get { return (m_dwFlags & DBCOLUMNFLAGS.WRITE) == 0; }
        }

        //  Is a key column.
        public bool IsKey
        {
            // Taken from the flag bit only and independent of PrimaryKey.
            get { return (m_dwFlags & KEY_COLUMN_FLAG) != 0; }
        }

        //  Is a row guid.
        public bool RowGuid
        {
            // Set only by the raw-record constructor. There is no setter.
            get { return m_bRowGuid; }
        }

        //  Get whether the column contains fixed length data.
        public bool IsFixedLength
        {
            get { return (m_dwFlags & DBCOLUMNFLAGS.ISFIXEDLENGTH) != 0; }
            set
            {
                if (value)
                    m_dwFlags |= DBCOLUMNFLAGS.ISFIXEDLENGTH;
                else
                    m_dwFlags &= ~DBCOLUMNFLAGS.ISFIXEDLENGTH;
            }
        }

        //  Get whether the column is a BLOB.
        public bool IsLong
        {
            get { return (m_dwFlags & DBCOLUMNFLAGS.ISLONG) != 0; }
            set
            {
                if (value)
                    m_dwFlags |= DBCOLUMNFLAGS.ISLONG;
                else
                    m_dwFlags &= ~DBCOLUMNFLAGS.ISLONG;
            }
        }

        //  Get whether the column is a timestamp column.
        public bool IsRowVersion
        {
            get { return (m_dwFlags & DBCOLUMNFLAGS.ISROWVER) != 0; }
            set
            {
                if (value)
                    m_dwFlags |= DBCOLUMNFLAGS.ISROWVER;
                else
                    m_dwFlags &= ~DBCOLUMNFLAGS.ISROWVER;
            }
        }

        //  Get/set the numeric precision.
        public short Precision
        {
            get { return m_nPrecision;  }
            set { m_nPrecision = value; }
        }

        //  Get/set the scale.
        public short Scale
        {
            get { return m_nScale;  }
            set { m_nScale = value; }
        }

        //  Get/set the primary key status.
        public bool PrimaryKey
        {
            // Not read from the raw record. It stays false unless the caller sets it.
            get { return m_bPrimaryKey;  }
            set { m_bPrimaryKey = value; }
        }

        //  Geta description
        public override string ToString()
        {
            return m_strName;
        }

        //----------------------------------------
        //	Data members
        //----------------------------------------    

        private const UInt32 NULLABLE_FLAG = 0x20;
        private const UInt32 KEY_COLUMN_FLAG = 0x8000;

        private SqlCeTable m_table = null;
        private string m_strName = "";
        private string m_strDefault = "";
        private UInt32 m_dwFlags = 0;
        private int m_nSize = 0;
        private int m_nOrdinal = 0;
        private short m_nPrecision = 0;
        private short m_nScale = 0;
        private bool m_bPrimaryKey = false;
        private bool m_bIdentity = false;
        private int m_nSeed = 0;
        private int m_nIncr = 0;
        private bool m_bRowGuid = false;
        private SqlCeColumnType m_type = new SqlCeColumnType();

    } // SqlCeColumn

} // Dallerex.DesktopSqlCe
