// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data, which NuGet does not serve (and no published version
// has CreateDatabase(string, bool)): it calls the stored procedures on MariaDB through MySqlConnector.
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }

    /// <summary>
    /// Concrete here and always tied to MySqlConnector, whereas Enterprise Library's Database is
    /// abstract, with provider subclasses such as SqlDatabase.
    /// </summary>
    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                new MySqlDataAdapter(Call(conn, storedProcedureName, parameterValues)).Fill(ds);
            }
            return ds;
        }

        /// <summary>Returns the rows affected (matched) by the procedure's last statement.</summary>
        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            using (MySqlConnection conn = new MySqlConnection(connectionString))
            {
                conn.Open();
                return Call(conn, storedProcedureName, parameterValues).ExecuteNonQuery();
            }
        }

        private static MySqlCommand Call(MySqlConnection conn, string storedProcedureName, object[] parameterValues)
        {
            MySqlCommand cmd = new MySqlCommand("CALL " + storedProcedureName + "(" + string.Join(", ", parameterValues.Select((v, i) => "@p" + i)) + ")", conn);
            for (int i = 0; i < parameterValues.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, parameterValues[i]);
            }
            return cmd;
        }
    }
}
