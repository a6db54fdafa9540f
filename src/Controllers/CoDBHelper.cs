/*
 * Wraps one SqlConnection, built from a connection string read from AppSettings, and runs text
 * commands and stored procedures on it, returning row counts, DataTables, DataSets or a scalar.
 * Every execute method builds a fresh SqlCommand in the shared command field, adds the caller's
 * parameters, runs it and disposes it in a finally block. Methods without the Open suffix also
 * close the connection afterwards, while the Open variants leave it open so several statements can
 * run in a row. A transaction from BeginTran is attached only by the non-query methods and ends
 * with CommitTran or RollBack.
 */
namespace JaldeTra.Controllers
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Configuration;

    /// <summary>
    /// Each call overwrites the command and adapter fields, so one instance serves one call at a
    /// time.
    /// </summary>
    public class CoDBHelper
    {
        private SqlDataAdapter adapter;
        /// <summary>
        /// Holds the most recent call's command, which is already disposed when that call returns.
        /// </summary>
        private SqlCommand command;
        /// <summary>
        /// The single connection every command uses; whether it is open carries over from one call
        /// to the next.
        /// </summary>
        private SqlConnection conn;
        private string ConnectionString;
        private bool isEnCode;
        /// <summary>
        /// Null until BeginTran runs; from then on the non-query methods enlist every command in
        /// it.
        /// </summary>
        private SqlTransaction tran;

        /// <summary>
        /// strConnStringKey names an appSettings entry. Because OpenConnection discards open
        /// failures, a missing or bad setting only shows up when the first command runs.
        /// </summary>
        public CoDBHelper(string strConnStringKey)
        {
            this.ConnectionString = ConfigurationManager.AppSettings[strConnStringKey];
            this.conn = new SqlConnection();
            this.conn.ConnectionString = this.ConnectionString;
            this.OpenConnection();
        }

        /// <summary>
        /// BeginTransaction needs an open connection, so call this after construction or
        /// OpenConnection and before any method that closes the connection.
        /// </summary>
        public void BeginTran()
        {
            this.tran = this.conn.BeginTransaction();
        }

        /// <summary>
        /// Only an open connection is closed, and exceptions from Close are discarded. Closing with
        /// a pending transaction rolls it back on the server, so inside a transaction use the Open
        /// variants until CommitTran or RollBack.
        /// </summary>
        public void CloseConnection()
        {
            if (this.conn.State == ConnectionState.Open)
            {
                try
                {
                    this.conn.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Throws NullReferenceException if BeginTran was never called, and needs the connection
        /// still open.
        /// </summary>
        public void CommitTran()
        {
            this.tran.Commit();
        }

        /// <summary>
        /// Returns the affected-row count from the server, or -1 for statements that report none.
        /// The connection is closed afterwards, so a second non-query on this instance needs
        /// OpenConnection first.
        /// </summary>
        public int ExecuteNonQuery(string strSQL)
        {
            int rows = 0;
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            // The finally block runs even when the statement throws, so a failed call still
            // disposes the command and closes the connection.
            try
            {
                rows = this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Dispose();
                this.CloseConnection();
            }
            return rows;
        }

        /// <summary>
        /// A null array throws on Length; an empty one runs the SQL with no parameters.
        /// </summary>
        public int ExecuteNonQuery(string strSQL, SqlParameter[] arrSqlParam)
        {
            int rows = 0;
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            try
            {
                rows = this.command.ExecuteNonQuery();
            }
            finally
            {
                // Clearing detaches the SqlParameter objects from this command so they can be
                // added to another command, because a parameter owned by one collection cannot
                // join a second.
                this.command.Parameters.Clear();
                this.command.Dispose();
                this.CloseConnection();
            }
            return rows;
        }

        /// <summary>
        /// Same as ExecuteNonQuery, but the connection stays open for further statements, such as
        /// the rest of a transaction, until CloseConnection.
        /// </summary>
        public int ExecuteNonQueryOpen(string strSQL)
        {
            int rows = 0;
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            try
            {
                rows = this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Dispose();
            }
            return rows;
        }

        public int ExecuteNonQueryOpen(string strSQL, SqlParameter[] arrSqlParam)
        {
            int rows = 0;
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            try
            {
                rows = this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
            }
            return rows;
        }

        /// <summary>
        /// Runs a stored procedure, discards its row count and closes the connection.
        /// </summary>
        public void ExecuteNonQuerySP(string strSPName)
        {
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            try
            {
                this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Dispose();
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Output values still reach these SqlParameter objects even without ref, because only the
        /// objects are updated and the array itself is never reassigned.
        /// </summary>
        public void ExecuteNonQuerySP(string strSPName, SqlParameter[] arrSqlParam)
        {
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            try
            {
                this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Output and return values are read back from the caller's parameter objects after the
        /// call. The parameters are detached from this command afterwards, so these objects can be
        /// added to another command.
        /// </summary>
        public void ExecuteNonQuerySP(string strSPName, ref SqlParameter[] arrSqlParam)
        {
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            foreach (SqlParameter parameter in arrSqlParam)
            {
                this.command.Parameters.Add(parameter);
            }
            try
            {
                this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Keeps the connection open, so it suits calls made between BeginTran and CommitTran or
        /// RollBack.
        /// </summary>
        public void ExecuteNonQuerySPOpen(string strSPName, SqlParameter[] arrSqlParam)
        {
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            try
            {
                this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
            }
        }

        /// <summary>
        /// Output values can be read from the array after the call, and the connection stays open.
        /// </summary>
        public void ExecuteNonQuerySPOpen(string strSPName, ref SqlParameter[] arrSqlParam)
        {
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            if (this.tran != null)
            {
                this.command.Transaction = this.tran;
            }
            foreach (SqlParameter parameter in arrSqlParam)
            {
                this.command.Parameters.Add(parameter);
            }
            try
            {
                this.command.ExecuteNonQuery();
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
            }
        }

        /// <summary>
        /// Returns only the first result table. If the SQL yields no result set, Fill adds no table
        /// and Tables[0] throws IndexOutOfRangeException.
        /// </summary>
        public DataTable ExecuteQuery(string strSQL)
        {
            return this.ExecuteQueryDS(strSQL).Tables[0];
        }

        public DataTable ExecuteQuery(string strSQL, SqlParameter[] arrParam)
        {
            return this.ExecuteQueryDS(strSQL, arrParam).Tables[0];
        }

        /// <summary>
        /// Fill opens a closed connection for itself, so queries work even after a closing method.
        /// The command is never enlisted in tran, and SqlClient rejects such a command while a
        /// transaction is pending, so run queries outside a transaction.
        /// </summary>
        public DataSet ExecuteQueryDS(string strSQL)
        {
            DataSet dataSet = new DataSet();
            this.adapter = new SqlDataAdapter();
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            this.adapter.SelectCommand = this.command;
            try
            {
                // Each result set becomes one table, named Table, Table1 and so on.
                this.adapter.Fill(dataSet);
            }
            finally
            {
                this.command.Dispose();
                this.CloseConnection();
            }
            return dataSet;
        }

        public DataSet ExecuteQueryDS(string strSQL, SqlParameter[] arrSqlParam)
        {
            DataSet dataSet = new DataSet();
            this.adapter = new SqlDataAdapter();
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            this.adapter.SelectCommand = this.command;
            try
            {
                this.adapter.Fill(dataSet);
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
                this.CloseConnection();
            }
            return dataSet;
        }

        public DataTable ExecuteQuerySP(string strSPName)
        {
            DataSet dataSet = new DataSet();
            this.adapter = new SqlDataAdapter();
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            this.adapter.SelectCommand = this.command;
            try
            {
                this.adapter.Fill(dataSet);
            }
            finally
            {
                this.command.Dispose();
                this.CloseConnection();
            }
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Parameters are added after SelectCommand is set. That is harmless because the adapter
        /// refers to this same command object.
        /// </summary>
        public DataTable ExecuteQuerySP(string strSPName, ref SqlParameter[] arrSqlParam)
        {
            DataSet dataSet = new DataSet();
            this.adapter = new SqlDataAdapter();
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            this.adapter.SelectCommand = this.command;
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            try
            {
                this.adapter.Fill(dataSet);
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
                this.CloseConnection();
            }
            return dataSet.Tables[0];
        }

        /// <summary>
        /// Returns every result set of the procedure, one DataTable each.
        /// </summary>
        public DataSet ExecuteQuerySPDS(string strSPName)
        {
            DataSet dataSet = new DataSet();
            this.adapter = new SqlDataAdapter();
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            this.adapter.SelectCommand = this.command;
            try
            {
                this.adapter.Fill(dataSet);
            }
            finally
            {
                this.command.Dispose();
                this.CloseConnection();
            }
            return dataSet;
        }

        public DataSet ExecuteQuerySPDS(string strSPName, ref SqlParameter[] arrSqlParam)
        {
            DataSet dataSet = new DataSet();
            this.adapter = new SqlDataAdapter();
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.StoredProcedure;
            this.command.CommandText = strSPName;
            this.command.Connection = this.conn;
            this.adapter.SelectCommand = this.command;
            for (int i = 0; i < arrSqlParam.Length; i++)
            {
                this.command.Parameters.Add(arrSqlParam[i]);
            }
            try
            {
                this.adapter.Fill(dataSet);
            }
            finally
            {
                this.command.Parameters.Clear();
                this.command.Dispose();
                this.CloseConnection();
            }
            return dataSet;
        }

        /// <summary>
        /// Returns the first column of the first row: null when no rows come back, DBNull.Value
        /// when that cell is SQL NULL. It is not enlisted in tran, and the connection is closed
        /// afterwards.
        /// </summary>
        public object ExecuteScalar(string strSQL)
        {
            object value = null;
            this.command = new SqlCommand();
            this.command.CommandType = CommandType.Text;
            this.command.CommandText = strSQL;
            this.command.Connection = this.conn;
            try
            {
                value = this.command.ExecuteScalar();
            }
            finally
            {
                this.command.Dispose();
                this.CloseConnection();
            }
            return value;
        }

        /// <summary>
        /// Acts only on the Closed state and discards any failure, so the caller learns of one only
        /// when the next command throws. Call it to reuse an instance after a closing method.
        /// </summary>
        public void OpenConnection()
        {
            if (this.conn.State == ConnectionState.Closed)
            {
                try
                {
                    this.conn.Open();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Like CommitTran, this needs BeginTran first and an open connection.
        /// </summary>
        public void RollBack()
        {
            this.tran.Rollback();
        }
    }
}
