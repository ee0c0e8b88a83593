using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Taldavia.Fx.CORE.Base;

namespace Taldavia.Fx.IBatisNet.Helper
{
  /// <summary>
  /// Runs the statements of iBATIS-style SqlMaps over System.Data.SqlClient. SqlMap.config in the
  /// application's folder names the connection string (database/dataSource) and the map files
  /// (sqlMaps/sqlMap resource); each map holds its statements by id under "statements". A statement
  /// runs as SqlDacBase's SQL text, with each #NAME# as @NAME and the Hashtable as its parameters.
  /// </summary>
  public class IBatisNet2Helper
  {
    public static IBatisNet2Helper Instance { get; } = new IBatisNet2Helper();

    private readonly string connectionString;
    private readonly Dictionary<string, string> statements = new Dictionary<string, string>();

    private IBatisNet2Helper()
    {
      string folder = AppDomain.CurrentDomain.BaseDirectory;
      XDocument config = XDocument.Load(Path.Combine(folder, "SqlMap.config"));
      connectionString = Elements(config, "dataSource").Single().Attribute("connectionString").Value;
      foreach (XElement sqlMap in Elements(config, "sqlMap"))
        foreach (XElement statement in Elements(XDocument.Load(Path.Combine(folder, sqlMap.Attribute("resource").Value)), "statements").Elements())
          statements.Add(statement.Attribute("id").Value, statement.Value);
    }

    private static IEnumerable<XElement> Elements(XDocument document, string localName) => document.Descendants().Where(e => e.Name.LocalName == localName);

    public DataTable QueryForDataTable(string statementId, Hashtable htParam) => Run(statementId, htParam, (database, cmd) => database.ExecuteDataSet(cmd)).Tables[0];

    /// <summary>
    /// Gives the value that the statement selects (a generated key), or null.
    /// </summary>
    public object Insert(string statementId, Hashtable htParam) => Run(statementId, htParam, (database, cmd) => database.ExecuteScalar(cmd));

    public int Update(string statementId, Hashtable htParam) => Run(statementId, htParam, (database, cmd) => database.ExecuteNonQuery(cmd));

    public int Delete(string statementId, Hashtable htParam) => Run(statementId, htParam, (database, cmd) => database.ExecuteNonQuery(cmd));

    private T Run<T>(string statementId, Hashtable htParam, Func<Database, SqlCommand, T> execute)
    {
      using (var instance = new SqlDacBase())
      {
        SqlCommand cmd = instance.Database.GetSqlStringCommand(Regex.Replace(statements[statementId], "#(\\w+)#", "@$1"));
        instance.ConnectionStrings = connectionString;
        instance.Database.QueryAssignParameterValues(cmd, htParam);
        return execute(instance.Database, cmd);
      }
    }
  }
}
