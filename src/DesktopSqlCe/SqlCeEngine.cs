namespace Dallerex.DesktopSqlCe
{
    /// <summary>
    /// Has no members besides the default constructor.
    /// </summary>
    public class SqlCeEngine  
    {

        #region Constructors

        /// <summary>
        /// Default constructor. For example:
        /// 
        ///		SqlCeEngine eng = new SqlCeEngine();
        /// </summary>
        public SqlCeEngine() 		{		}

        #endregion
    }
}
