/*
 * Holds one column data type as an OLE DB type code plus two flags, fixed-length and long, and
 * translates it to and from a .NET Type, a SqlDbType, a DbType and a SQL type name. The getters
 * derive their answers from m_type, and for BYTES and WSTR also from the flags. The setters first
 * reset the flags and the argument count to a baseline and then adjust them per case. A type built
 * through one setter can be read through any getter, so the flags decide which name a shared OLE
 * DB type such as WSTR comes out as. Unmapped values throw from every conversion.
 */
using System;

namespace Dallerex.DesktopSqlCe
{

    public class SqlCeColumnType
    {
        //  Constructor
        public SqlCeColumnType() {}

        //  Constructor
        public SqlCeColumnType(OleDbType oleDbType, bool bFixed, bool bLong)
        {
            // The flags are stored exactly as given; only the argument count is derived from them
            // below.
            m_type = oleDbType;
            m_bFixed = bFixed;
            m_bLong = bLong;
            m_nArgs = 0;

            // Only non-long WSTR and BYTES take one argument, and every other OLE DB type keeps
            // zero. For example, (WSTR, false, false) gives NumArgs 1 and SqlTypeName "nvarchar",
            // while (WSTR, false, true) gives 0 and "ntext".
            if (oleDbType == OleDbType.WSTR || oleDbType == OleDbType.BYTES)
            {
                if (!bLong)
                    m_nArgs = 1;
            }
        }

        //  Constructor
        public SqlCeColumnType(string strSqlType)
        {
            // Parsing goes through the SqlTypeName setter, so only the names listed there are
            // accepted. Any other name makes construction throw ArgumentOutOfRangeException.
            SqlTypeName = strSqlType;
        }

        //  Get the OLE DB type.
        public OleDbType OleDbType
        {
            get { return m_type; }
        }

        //  Return a text description of the type.
        public override string ToString()
        {
            // Returns the enumeration member name, such as "WSTR", not the SQL name; SqlTypeName
            // gives that.
            return m_type.ToString();
        }

        //  Is this a BLOB type?
        public bool IsLong
        {
            // Returns the stored flag as given. The conversions consult it only for BYTES and
            // WSTR, so an I4 built with bLong true still reads as int.
            get { return m_bLong; }
        }

        //  Is this a fixed-size type?
        public bool IsFixed
        {
            get { return m_bFixed; }
        }

        //  Get the number of arguments needed.
        public int NumArgs
        {
            // The constructor and the three setters make this 1 only for non-long BYTES and WSTR
            // types, and 0 for all others.
            get { return m_nArgs; }
        }

        //  Get the DotNet type.
        public Type Type
        {
            get
            {
                // The .NET type depends only on the OLE DB type, and the flags are ignored. So
                // nchar, nvarchar and ntext all give string, and every BYTES variant gives byte[].
                switch (m_type)
                {
                case OleDbType.BOOL:
                    return typeof(bool);
					
                case OleDbType.BYTES:
                    return typeof(byte[]);
					
                // Both CY and NUMERIC map to decimal, so the .NET type alone cannot tell a money
                // column from a numeric one.
                case OleDbType.CY:
                    return typeof(decimal);
					
                case OleDbType.DBTIMESTAMP:
                    return typeof(DateTime);
					
                case OleDbType.GUID:
                    return typeof(System.Guid);
					
                case OleDbType.I2:
                    return typeof (short);

                case OleDbType.I4:
                    return typeof(int);
        
                case OleDbType.I8:
                    return typeof(long);
					
                case OleDbType.R4:
                    return typeof(float);
					
                case OleDbType.R8:
                    return typeof(double);

                case OleDbType.UI1:
                    return typeof(byte);
					
                case OleDbType.WSTR:
                    return typeof(string);
                    
                case OleDbType.NUMERIC:
                    return typeof(decimal);

                // Any other code, including a raw Int16 that the column record constructor cast to
                // OleDbType, throws instead of yielding a type.
                default:
        			throw new InvalidOperationException(
                        "Cannot convert to .NET type: " + m_type.ToString());
                }
            }
        }

        //  Get or set the Sql type.
        public System.Data.SqlDbType SqlDbType
        {
            get
            {
                switch (m_type)
                {
                case OleDbType.BOOL:
                    return System.Data.SqlDbType.Bit;
                    
                // The long flag wins over the fixed flag, so a BYTES type with both set reads as
                // Image. For example, (BYTES, true, false) reads as Binary and (BYTES, false,
                // false) as VarBinary.
                case OleDbType.BYTES:
                    if (m_bLong)
                        return System.Data.SqlDbType.Image;

                    if (m_bFixed)
                        return System.Data.SqlDbType.Binary;

                    return System.Data.SqlDbType.VarBinary;
                    
                case OleDbType.CY:
                    return System.Data.SqlDbType.Money;
                    
                case OleDbType.DBTIMESTAMP:
                    return System.Data.SqlDbType.DateTime;
                    
                case OleDbType.GUID:
                    return System.Data.SqlDbType.UniqueIdentifier;
                    
                case OleDbType.I2:
                    return System.Data.SqlDbType.SmallInt;
                    
                case OleDbType.I4:
                    return System.Data.SqlDbType.Int;
                    
                case OleDbType.I8:
                    return System.Data.SqlDbType.BigInt;
                    
                case OleDbType.NUMERIC:
                    return System.Data.SqlDbType.Decimal;
                    
                case OleDbType.R4:
                    return System.Data.SqlDbType.Real;
                    
                case OleDbType.R8:
                    return System.Data.SqlDbType.Float;
                    
                case OleDbType.UI1:
                    return System.Data.SqlDbType.TinyInt;
                    
                case OleDbType.WSTR:
                    if (m_bLong)
                        return System.Data.SqlDbType.NText;

                    if (m_bFixed)
                        return System.Data.SqlDbType.NChar;

                    return System.Data.SqlDbType.NVarChar;

                default:
        			throw new InvalidOperationException(
                        "Cannot convert to SqlDbType: " + m_type.ToString());
                }
            }
            set
            {
                // This is the baseline for every case: not long, fixed, and no arguments. Each
                // case overrides only what differs, so a case that sets nothing else, such as
                // BigInt, ends fixed with zero arguments.
                m_bLong = false;
                m_bFixed = true;
                m_nArgs = 0;
                
                switch (value)
                {
                case System.Data.SqlDbType.BigInt:
                    m_type = OleDbType.I8;
                    break;

                case System.Data.SqlDbType.Binary:
                    m_type = OleDbType.BYTES;
                    m_nArgs = 1;
                    break;
                    
                case System.Data.SqlDbType.Bit:
                    m_type = OleDbType.BOOL;
                    break;
                    
                case System.Data.SqlDbType.DateTime:
                    m_type = OleDbType.DBTIMESTAMP;
                    break;
                    
                case System.Data.SqlDbType.Decimal:
                    m_type = OleDbType.NUMERIC;
                    break;
                    
                case System.Data.SqlDbType.Float:
                    m_type = OleDbType.R8;
                    break;
                    
                // Only the long flag changes, so the baseline fixed flag stays true. The getters
                // still report Image because they test the long flag first.
                case System.Data.SqlDbType.Image:
                    m_type = OleDbType.BYTES;
                    m_bLong = true;
                    break;
                    
                case System.Data.SqlDbType.Int:
                    m_type = OleDbType.I4;
                    break;
                    
                case System.Data.SqlDbType.Money:
                    m_type = OleDbType.CY;
                    break;
                    
                case System.Data.SqlDbType.NChar:
                    m_type = OleDbType.WSTR;
                    m_bFixed = true;
                    m_nArgs = 1;
                    break;
                    
                // Clears fixed and sets long with no arguments, so the type reads back as
                // SqlDbType.NText, DbType.String and "ntext".
                case System.Data.SqlDbType.NText:
                    m_type = OleDbType.WSTR;
                    m_bFixed = false;
                    m_bLong = true;
                    break;
                    
                case System.Data.SqlDbType.NVarChar:
                    m_type = OleDbType.WSTR;
                    m_bFixed = false;
                    m_bLong = false;
                    m_nArgs = 1;
                    break;
                    
                case System.Data.SqlDbType.Real:
                    m_type = OleDbType.R4;
                    break;
                    
                case System.Data.SqlDbType.SmallInt:
                    m_type = OleDbType.I2;
                    break;
                    
                case System.Data.SqlDbType.TinyInt:
                    m_type = OleDbType.UI1;
                    break;
                    
                case System.Data.SqlDbType.UniqueIdentifier:
                    m_type = OleDbType.GUID;
                    break;

                case System.Data.SqlDbType.VarBinary:
                    m_type = OleDbType.BYTES;
                    m_bFixed = false;
                    m_nArgs = 1;
                    break;
                    
                // An unsupported value throws after the three flag fields have been reset, while
                // m_type keeps its previous value.
                default:
        			throw new ArgumentOutOfRangeException(
                        "Invalid SqlDbType value: " + value.ToString());
                }
            }
        }

        //  Get or set the DbType.
        public System.Data.DbType DbType
        {
            get
            {
                // Each of BYTES and WSTR uses just one flag here: BYTES tests the long flag and
                // WSTR tests the fixed flag.
                switch (m_type)
                {
                case OleDbType.BOOL:
                    return System.Data.DbType.Boolean;
                    
                case OleDbType.BYTES:
                    // A long BYTES type reads as Object and any other BYTES type as Binary, so
                    // binary and varbinary both come out as Binary.
                    if (m_bLong)
                        return System.Data.DbType.Object;

                    return System.Data.DbType.Binary;
                    
                case OleDbType.CY:
                    return System.Data.DbType.Currency;
                    
                case OleDbType.DBTIMESTAMP:
                    return System.Data.DbType.DateTime;
                    
                case OleDbType.GUID:
                    return System.Data.DbType.Guid;
                    
                case OleDbType.I2:
                    return System.Data.DbType.Int16;
                    
                case OleDbType.I4:
                    return System.Data.DbType.Int32;
                    
                case OleDbType.I8:
                    return System.Data.DbType.Int64;
                    
                case OleDbType.R4:
                    return System.Data.DbType.Single;
                    
                case OleDbType.R8:
                    return System.Data.DbType.Double;
                    
                case OleDbType.UI1:
                    return System.Data.DbType.Byte;
                    
                case OleDbType.NUMERIC:
                    return System.Data.DbType.Decimal;
                    
                // The long flag is ignored for WSTR, so an ntext type, which is not fixed, reads
                // as String just like nvarchar.
                case OleDbType.WSTR:
                    if (m_bFixed)
                        return System.Data.DbType.StringFixedLength;

                    return System.Data.DbType.String;

                default:
        			throw new InvalidOperationException(
                        "Cannot convert to DbType: " + m_type.ToString());
                }
            }
            set
            {
                // Applies the same baseline reset as the SqlDbType setter before the switch runs.
                m_bLong = false;
                m_bFixed = true;
                m_nArgs = 0;
                
                switch (value)
                {
                // Binary is taken as variable length. A fixed binary type read out as
                // DbType.Binary and set back therefore becomes varbinary, with IsFixed false.
                case System.Data.DbType.Binary:
                    m_type = OleDbType.BYTES;
                    m_bFixed = false;
                    m_nArgs = 1;
                    break;
                    
                case System.Data.DbType.Boolean:
                    m_type = OleDbType.BOOL;
                    break;
                    
                case System.Data.DbType.Byte:
                    m_type = OleDbType.UI1;
                    break;
                    
                case System.Data.DbType.Currency:
                    m_type = OleDbType.CY;
                    break;
                    
                case System.Data.DbType.DateTime:
                    m_type = OleDbType.DBTIMESTAMP;
                    break;
                    
                case System.Data.DbType.Double:
                    m_type = OleDbType.R8;
                    break;
                    
                case System.Data.DbType.Guid:
                    m_type = OleDbType.GUID;
                    break;
                    
                case System.Data.DbType.Int16:
                    m_type = OleDbType.I2;
                    break;
                    
                case System.Data.DbType.Int32:
                    m_type = OleDbType.I4;
                    break;
                    
                case System.Data.DbType.Int64:
                    m_type = OleDbType.I8;
                    break;
                    
                case System.Data.DbType.Single:
                    m_type = OleDbType.R4;
                    break;
                    
                case System.Data.DbType.String:
                    m_type = OleDbType.WSTR;
                    m_bFixed = false;
                    m_nArgs = 1;
                    break;

                // No DbType case sets the long flag, so ntext and image cannot be produced through
                // this setter.
                case System.Data.DbType.StringFixedLength:
                    m_type = OleDbType.WSTR;
                    m_bFixed = true;
                    m_nArgs = 1;
                    break;
                    
                default:
        			throw new ArgumentOutOfRangeException(
                        "Invalid DbType value: " + value.ToString());
                }
            }
        }

        //  Get the SQL type name.
        public string SqlTypeName
        {
            get
            {
                // Each name returned here is accepted by the setter below and maps back to the
                // same OLE DB type.
                switch (m_type)
                {
                case OleDbType.BOOL:
                    return "bit";

                case OleDbType.BYTES:
                    if (m_bLong)
                        return "image";

                    if (m_bFixed)
                        return "binary";

                    return "varbinary";

                case OleDbType.CY:
                    return "money";

                case OleDbType.DBTIMESTAMP:
                    return "datetime";

                case OleDbType.GUID:
                    return "uniqueidentifier";

                case OleDbType.I2:
                    return "smallint";

                case OleDbType.I4:
                    return "int";

                case OleDbType.I8:
                    return "bigint";

                case OleDbType.NUMERIC:
                    return "numeric";

                case OleDbType.R4:
                    return "real";

                case OleDbType.R8:
                    return "float";

                case OleDbType.UI1:
                    return "tinyint";

                case OleDbType.WSTR:
                    if (m_bLong)
                        return "ntext";

                    // "nchar" set through the setter keeps the baseline fixed flag, so this getter
                    // returns "nchar" again. "nvarchar" clears the fixed flag and falls through to
                    // the last return.
                    if (m_bFixed)
                        return "nchar";

                    return "nvarchar";

                default:
                        throw new InvalidOperationException(
                            "Cannot convert to SQL type name: " + m_type.ToString());
                }
            }
            set
            {
                // Lower-casing makes "NVarChar" and "nvarchar" equal. A null value throws
                // NullReferenceException here. Same baseline as the SqlDbType setter.
                string strType = value.ToLower();

                m_bLong = false;
                m_bFixed = true;
                m_nArgs = 0;
            
                // The match is exact on the lower-cased text. A name carrying a length such as
                // "nvarchar(100)", surrounding spaces, or an alias such as "decimal" falls to the
                // default and throws.
                switch (strType)
                {
                case "bigint":
                    m_type = OleDbType.I8;
                    break;
                        
                case "binary":
                    m_type = OleDbType.BYTES;
                    m_nArgs = 1;
                    break;
                    
                case "bit":
                    m_type = OleDbType.BOOL;
                    break;
                    
                case "datetime":
                    m_type = OleDbType.DBTIMESTAMP;
                    break;
                    
                case "real":
                    m_type = OleDbType.R4;
                    break;
                    
                case "float":
                    m_type = OleDbType.R8;
                    break;
                    
                // Clears the fixed flag as well as setting long, whereas the SqlDbType.Image case
                // leaves fixed set.
                case "image":
                    m_type = OleDbType.BYTES;
                    m_bLong = true;
                    m_bFixed = false;
                    break;
                    
                case "int":
                    m_type = OleDbType.I4;
                    break;
                    
                case "tinyint":
                    m_type = OleDbType.UI1;
                    break;
                    
                case "money":
                    m_type = OleDbType.CY;
                    break;
                    
                // Keeps the baseline fixed flag and sets one argument, the counterpart of nvarchar
                // below, which clears fixed.
                case "nchar":
                    m_type = OleDbType.WSTR;
                    m_nArgs = 1;
                    break;
                    
                case "ntext":
                    m_type = OleDbType.WSTR;
                    m_bLong = true;
                    m_bFixed = false;
                    break;
                    
                case "numeric":
                    m_type = OleDbType.NUMERIC;
                    break;
                    
                case "nvarchar":
                    m_type = OleDbType.WSTR;
                    m_bFixed = false;
                    m_nArgs = 1;
                    break;
                    
                case "smallint":
                    m_type = OleDbType.I2;
                    break;
                    
                case "varbinary":
                    m_type = OleDbType.BYTES;
                    m_bFixed = false;
                    m_nArgs = 1;
                    break;
                    
                case "uniqueidentifier":
                    m_type = OleDbType.GUID;
                    break;

                default:
        			// Unknown names throw after the flags have been reset, with m_type
        			// unchanged.
        			throw new ArgumentOutOfRangeException(
                        "Invalid SQL type name: " + value);
                }
            }
        }

        //----------------------------------------
        //	Data members
        //----------------------------------------    

        private OleDbType m_type = OleDbType.I4;
        /// <summary>
        /// The SqlDbType and SqlTypeName getters test this flag before m_bFixed, so long decides
        /// first between ntext or image and the shorter kinds.
        /// </summary>
        private bool m_bLong = false;
        /// <summary>
        /// Together with the default I4 and a cleared long flag, a type made by the parameterless
        /// constructor reads as "int", SqlDbType.Int and DbType.Int32.
        /// </summary>
        private bool m_bFixed = true;
        private int m_nArgs = 0;

    } // SqlCeColumnType

} // Dallerex.DesktopSqlCe
