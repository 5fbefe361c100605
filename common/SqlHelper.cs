using System.Data;
using System.Data.SqlClient;

namespace common
{
    /// <summary>
    /// Runs SQL text on SQL Server; errors reach the caller as thrown.
    /// </summary>
    public static class SqlHelper
    {
        private static string connString = "";

        public static void SetConnString(string value)
        {
            connString = value;
        }

        /// <summary>
        /// An empty connString uses the one that SetConnString kept.
        /// </summary>
        public static DataSet ExecuteDataset(string connString, CommandType commandType, string sql)
        {
            using (SqlConnection conn = new SqlConnection(connString == "" ? SqlHelper.connString : connString))
            using (SqlCommand cmd = new SqlCommand(sql, conn) { CommandType = commandType })
            {
                DataSet ds = new DataSet();
                new SqlDataAdapter(cmd).Fill(ds);
                return ds;
            }
        }

        public static int ExecuteNonQuery(CommandType commandType, string sql)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            using (SqlCommand cmd = new SqlCommand(sql, conn) { CommandType = commandType })
            {
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
