using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace DBUtility
{
    /// <summary>
    /// The site's only way to SQL Server. Each call opens its own connection, from the connection
    /// strings of Web.config, one per database.
    /// </summary>
    public static class DBHelper
    {
        public static string TreasureDBConnStr
        {
            get { return ConfigurationManager.ConnectionStrings["TreasureDBConnStr"].ConnectionString; }
        }

        public static string GameUserDBConnStr
        {
            get { return ConfigurationManager.ConnectionStrings["GameUserDBConnStr"].ConnectionString; }
        }

        public static string ServerInfoDBConnStr
        {
            get { return ConfigurationManager.ConnectionStrings["ServerInfoDBConnStr"].ConnectionString; }
        }

        public static string CXAgentDBConnStr
        {
            get { return ConfigurationManager.ConnectionStrings["CXAgentDBConnStr"].ConnectionString; }
        }

        /// <summary>
        /// The reader owns the connection and closes it when it is closed. The parameters stay on
        /// the command, so return and output values can be read once the reader is closed.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            try
            {
                return CreateCommand(connection, commandType, commandText, parameters).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand command = CreateCommand(connection, commandType, commandText, parameters);
                int rows = command.ExecuteNonQuery();
                command.Parameters.Clear();
                return rows;
            }
        }

        public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                SqlCommand command = CreateCommand(connection, commandType, commandText, parameters);
                object result = command.ExecuteScalar();
                command.Parameters.Clear();
                return result;
            }
        }

        public static DataSet ExecuteDate(string connectionString, CommandType commandType, string commandText)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet dataSet = new DataSet();
                new SqlDataAdapter(CreateCommand(connection, commandType, commandText, null)).Fill(dataSet);
                return dataSet;
            }
        }

        private static SqlCommand CreateCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] parameters)
        {
            connection.Open();
            SqlCommand command = new SqlCommand(commandText, connection);
            command.CommandType = commandType;
            if (parameters != null)
            {
                foreach (SqlParameter parameter in parameters)
                {
                    // An input left null is sent as SQL NULL rather than left out.
                    if ((parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput) && parameter.Value == null)
                        parameter.Value = DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }
    }
}
