/*
 * Implements IDbTransaction for one connection, reporting that connection and a fixed
 * ReadCommitted isolation level; disposing calls Rollback whenever a connection is set.
 */
using System;
using System.Data;
using System.Runtime;


namespace Dallerex.DesktopSqlCe
{
    public class SqlCeTransaction : IDbTransaction
    {
        SqlCeConnection m_conn;
        /// <summary>
        /// Internal, so only code in this assembly creates transactions.
        /// </summary>
        internal SqlCeTransaction(SqlCeConnection conn)
        {
            m_conn = conn;
        }
        public void Rollback()
        {
        }
        public void Commit()
        {
        }
        public IDbConnection Connection{ get{return m_conn;} }
        public IsolationLevel IsolationLevel{ get{return IsolationLevel.ReadCommitted;} }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } 
        void Dispose(bool bDisposing){
            if(bDisposing){
                if(Connection!=null){
                    Rollback();
                }
            }
        }

        #endregion
    }
}
