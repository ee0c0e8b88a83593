using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Taldavia.Fx.Transactions;

namespace Taldavia.Fx.CORE.Base
{
  /// <summary>
  /// One connection for one call: commands are made first, the connection string is set after,
  /// and Dispose closes the connection.
  /// </summary>
  public class SqlDacBase : IDisposable
  {
    public Database Database { get; } = new Database();

    public string ConnectionStrings
    {
      get => Database.Connection.ConnectionString;
      set => Database.Connection.ConnectionString = value;
    }

    public void Dispose() => Database.Connection.Dispose();
  }

  /// <summary>
  /// Makes, binds and runs the SqlCommands of one SqlDacBase on its connection.
  /// </summary>
  public class Database
  {
    internal SqlConnection Connection { get; } = new SqlConnection();

    public SqlCommand GetStoredProcCommand(string storedProcedureName) => new SqlCommand(storedProcedureName, Connection) { CommandType = CommandType.StoredProcedure };

    public SqlCommand GetSqlStringCommand(string query) => new SqlCommand(query, Connection);

    /// <summary>
    /// Derives the procedure's parameters from the server and sets each from the Hashtable entry
    /// whose key is its name without '@'.
    /// </summary>
    public void SetParameter(SqlCommand cmd, Hashtable ht)
    {
      SqlCommandBuilder.DeriveParameters(Open(cmd));
      foreach (SqlParameter parameter in cmd.Parameters)
        parameter.Value = ht[parameter.ParameterName.Substring(1)] ?? DBNull.Value;
    }

    /// <summary>
    /// Adds one parameter @KEY for each entry of the Hashtable.
    /// </summary>
    public void QueryAssignParameterValues(SqlCommand cmd, Hashtable ht)
    {
      foreach (DictionaryEntry entry in ht)
        cmd.Parameters.AddWithValue("@" + entry.Key, entry.Value ?? DBNull.Value);
    }

    public DataSet ExecuteDataSet(SqlCommand cmd)
    {
      var dataSet = new DataSet();
      new SqlDataAdapter(Open(cmd)).Fill(dataSet);
      return dataSet;
    }

    public int ExecuteNonQuery(SqlCommand cmd) => Open(cmd).ExecuteNonQuery();

    public object ExecuteScalar(SqlCommand cmd) => Open(cmd).ExecuteScalar();

    private static SqlCommand Open(SqlCommand cmd) => EnlistedConnection.Prepare(cmd);
  }
}
