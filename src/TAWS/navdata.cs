using System.Data;
using System.Data.Odbc;

namespace TAWS
{
    /// <summary>
    /// The nav database (airports, runways and the AIRAC cycle), reached through the ODBC data
    /// source "navdata"; navdata.sql holds its schema.
    /// </summary>
    public class navdata
    {
        private OdbcConnection conn = new OdbcConnection("DSN=navdata");

        public OdbcDataReader ExecuteReader(string sql)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            OdbcCommand cmd = new OdbcCommand(sql, conn);
            return cmd.ExecuteReader();
        }
    }
}
