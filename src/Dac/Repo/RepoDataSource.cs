/*
 * In-memory repository held by one lazily created private instance and reached only through static
 * internal accessors. The first read of either the DataSet or the dictionary runs GenerateData,
 * which builds both together. The dictionary maps each handled CommandId name to a fixed XML
 * string written in code, and GetRepoDictionary returns that text. GetTable looks up a DataTable
 * by Table name, and Random hands out one shared Random object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Taldavia.Dac.Repo
{
  public class RepoDataSource
  {
    private Hashtable ht;

    private Dictionary<string, string> dc;
    private DataSet dataSet;

    private static RepoDataSource instance;

    private Random random;

    private RepoDataSource()
    {
    }

    private static RepoDataSource Instance
    {
      get
      {
        if (instance == null)
          instance = new RepoDataSource();
        return instance;
      }
    }

    private DataSet DataSet
    {
      get
      {
        // GenerateData fills dataSet and dc in the same call, so whichever property is read first
        // triggers it once and the other then finds its field already set.
        if (dataSet == null)
          GenerateData();
        return dataSet;
      }
    }

    private Dictionary<string, string> Dictionary
    {
      get
      {
        if (dc == null)
          GenerateData();
        return dc;
      }
    }

    internal static Random Random
    {
      get
      {
        // One Random per instance, made on first use, so every caller draws from the same
        // sequence.
        if (Instance.random == null)
          Instance.random = new Random();
        return Instance.random;
      }
    }

    internal static DataTable GetTable(Table table)
    {
      // Concatenating with a string turns the enum into its name, so Table.Orders looks up the
      // table named "Orders".
      return Instance.DataSet.Tables[table+""];
    }

    internal static string GetRepoDictionary(string commandId)
    {
      // Keys are CommandId names; a name with no entry makes the indexer throw
      // KeyNotFoundException, as would happen for a value added to CommandId without a matching
      // case in GenerateData.
      return Instance.Dictionary[commandId];
    }

    private void GenerateData()
    {
      dataSet = new DataSet();
      dc = new Dictionary<string, string>();

      // Enum.GetValues yields every CommandId in ascending value order; only values with a case
      // below get an entry, and dc.Add would throw if the same name were added twice.
      foreach (CommandId commandId in Enum.GetValues(typeof(CommandId)))
      {
        switch (commandId)
        {
          case CommandId.Taldavia01001_GetUserInfo:
            var taldavia01001SB = new StringBuilder();
            taldavia01001SB.AppendLine("<?xml version='1.0' encoding='UTF-8'?>");
            taldavia01001SB.AppendLine("<root>");
            taldavia01001SB.AppendLine("  <UserInfo>");
            taldavia01001SB.AppendLine("    <USER_ID>test</USER_ID>");
            taldavia01001SB.AppendLine("    <USER_NM>테스트</USER_NM>");
            taldavia01001SB.AppendLine("    <PASSWORD>1</PASSWORD>");
            taldavia01001SB.AppendLine("    <DEPT_NM>테스트 부서</DEPT_NM>");
            taldavia01001SB.AppendLine("    <AUTH_CD>01</AUTH_CD>");
            taldavia01001SB.AppendLine("    <INIT_MENU_ID>O</INIT_MENU_ID>");
            taldavia01001SB.AppendLine("    <REMK>비고</REMK>");
            taldavia01001SB.AppendLine("  </UserInfo>");
            taldavia01001SB.AppendLine("</root>");

            // Stored under the enum name, e.g. "Taldavia01001_GetUserInfo", which is the key
            // GetRepoDictionary expects.
            dc.Add(commandId.ToString(), taldavia01001SB.ToString());
            break;
          case CommandId.Taldavia01001_GetUserMenuList:
            // The builder variable is declared in the first case, but a switch block is one scope,
            // so this section reuses it with a fresh StringBuilder.
            taldavia01001SB = new StringBuilder();
            taldavia01001SB.AppendLine("<?xml version='1.0' encoding='UTF-8'?>");
            taldavia01001SB.AppendLine("<root>");
            taldavia01001SB.AppendLine("  <UserInfo>");
            taldavia01001SB.AppendLine("    <id>1</id>");
            taldavia01001SB.AppendLine("    <name>이름1</name>");
            taldavia01001SB.AppendLine("    <password>나이1</password>");
            taldavia01001SB.AppendLine("  </UserInfo>");
            taldavia01001SB.AppendLine("  <UserInfo>");
            taldavia01001SB.AppendLine("    <id>2</id>");
            taldavia01001SB.AppendLine("    <name>이름2</name>");
            taldavia01001SB.AppendLine("    <password>나이2</password>");
            taldavia01001SB.AppendLine("  </UserInfo>");
            taldavia01001SB.AppendLine("  <UserInfo>");
            taldavia01001SB.AppendLine("    <id>3</id>");
            taldavia01001SB.AppendLine("    <name>이름3</name>");
            taldavia01001SB.AppendLine("    <password>나이3</password>");
            taldavia01001SB.AppendLine("  </UserInfo>");
            taldavia01001SB.AppendLine("  <UserInfo>");
            taldavia01001SB.AppendLine("    <id>4</id>");
            taldavia01001SB.AppendLine("    <name>이름4</name>");
            taldavia01001SB.AppendLine("    <password>나이4</password>");
            taldavia01001SB.AppendLine("  </UserInfo>");
            taldavia01001SB.AppendLine("  <UserInfo>");
            taldavia01001SB.AppendLine("    <id>5</id>");
            taldavia01001SB.AppendLine("    <name>이름5</name>");
            taldavia01001SB.AppendLine("    <password>나이5</password>");
            taldavia01001SB.AppendLine("  </UserInfo>");
            taldavia01001SB.AppendLine("</root>");

            dc.Add(commandId.ToString(), taldavia01001SB.ToString());
            break;
        }
      }
    }
  }
}
