/*
 * Each test calls a public method of DacCommonNTx or DacCommonTx and checks its result. Tests that
 * write read the users table back through CountUsers, an NTx query, to see whether the rows were
 * kept or rolled back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Taldavia.Common.Dac;
using Xunit;

// The data layers' methods against the stand-ins that stubs/start runs, with examples/App.config and its SqlMap.
public class DacTests
{
  /// <summary>
  /// xUnit makes a new instance of the class for each test, so each test gets its own pair of data
  /// layers.
  /// </summary>
  private readonly DacCommonNTx ntx = new DacCommonNTx();
  private readonly DacCommonTx tx = new DacCommonTx();

  private int CountUsers(string name) =>
    ntx.Query_ExecuteDataSet("SELECT id FROM users WHERE name = @name", new Hashtable { ["name"] = name }).Tables[0].Rows.Count;

  private static object[] Names(DataTable table) => table.Rows.Cast<DataRow>().Select(row => row["name"]).ToArray();

  [Fact]
  public void WS_methods_post_to_the_WebAPI()
  {
    Assert.Matches("<Q>\\s*<USER_ID>u1</USER_ID>", ntx.WS_Select("Q", new Hashtable { ["USER_ID"] = "u1" }, null));
    Assert.Matches("<Save>\\s*<B>b</B>", (string)tx.WS_Update("Save", new Hashtable(), new List<Hashtable> { new Hashtable { ["B"] = "b" } }));
  }

  [Fact]
  public void WS_methods_without_a_WebAPI_address_give_the_sample_xml()
  {
    // The new AppDomain reads its config from none.config instead of the test's own file. With no
    // WebApiUrl there, WSHelper falls back to RepoDataSource's sample XML. DoCallBack runs the
    // lambda inside that domain.
    var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = "none.config" };
    AppDomain.CreateDomain("without WebApiUrl", null, setup).DoCallBack(() =>
    {
      DacCommonNTx ntx = new DacCommonNTx();
      DacCommonTx tx = new DacCommonTx();
      Assert.Contains("<USER_ID>test</USER_ID>", ntx.WS_Select("Taldavia01001_GetUserInfo", null, null));
      Assert.Contains("<name>이름5</name>", (string)tx.WS_Insert("Taldavia01001_GetUserMenuList", null, null));
      Assert.Throws<KeyNotFoundException>(() => ntx.WS_Select("Unknown", null, null));
    });
  }

  [Fact]
  public void IBatis_select_binds_the_placeholder()
  {
    Assert.Equal(new object[] { "park" }, Names(ntx.iBatis_Select("SelectUsersOlderThan", new Hashtable { ["age"] = 35 })));
  }

  [Fact]
  public void IBatis_writes_change_the_rows()
  {
    object id = tx.iBatis_Insert("InsertUser", new Hashtable { ["name"] = "ibatis", ["age"] = 50 });
    Assert.Equal(1, tx.iBatis_Update("UpdateUserAge", new Hashtable { ["name"] = "ibatis", ["age"] = 51 }));
    // The value that iBatis_Insert returns is the key that the statement selects, so reading the
    // age by that id checks that the update changed 50 to 51.
    Assert.Equal(51, ntx.Query_ExecuteDataSet("SELECT age FROM users WHERE id = @id", new Hashtable { ["id"] = id }).Tables[0].Rows[0][0]);
    Assert.Equal(1, tx.iBatis_Delete("DeleteUser", new Hashtable { ["name"] = "ibatis" }));
    Assert.Equal(0, CountUsers("ibatis"));
  }

  [Fact]
  public void SP_ExecuteDataSet_gives_the_procedure_rows()
  {
    Assert.Equal(new object[] { "park" }, Names(ntx.SP_ExecuteDataSet("get_users", new Hashtable { ["min_age"] = 40 }).Tables[0]));
  }

  [Fact]
  public void SP_ExecuteNonQuery_writes_and_gives_ERRFLAG()
  {
    // Rows from earlier runs stay in the table, so the count after the call is compared with the
    // count before it, not with a fixed number.
    int before = CountUsers("sp");
    tx.SP_ExecuteNonQuery("add_user", new Hashtable { ["user_name"] = "sp", ["user_age"] = 20 }, out string errFlag);
    Assert.Equal("0", errFlag);
    Assert.Equal(before + 1, CountUsers("sp"));
  }

  [Fact]
  public void Query_ExecuteNonQuery_gives_the_error_flag_not_the_row_count()
  {
    int before = CountUsers("query");
    // Both rows bind the same @a. The INSERT affects 2 rows, yet errFlag must be "0", so the out
    // value is the error flag and not the row count.
    tx.Query_ExecuteNonQuery("INSERT INTO users (name) VALUES (@a), (@a)", new Hashtable { ["a"] = "query" }, out string errFlag);
    Assert.Equal("0", errFlag);
    Assert.Equal(before + 2, CountUsers("query"));
  }

  [Fact]
  public void A_Tx_call_that_throws_after_its_work_leaves_nothing_behind()
  {
    // The call is expected to insert its row and only then throw. Since the transaction scope is
    // completed only when the call ends without an exception, the count must stay 0.
    Assert.Throws<IndexOutOfRangeException>(() => tx.SP_ExecuteNonQuery("add_user_noflag", new Hashtable { ["user_name"] = "rolled back" }, out _));
    Assert.Equal(0, CountUsers("rolled back"));
  }

  [Fact]
  public void An_NTx_read_does_not_see_the_open_scope()
  {
    // This scope is never completed, so the insert inside it is undone when the scope is disposed,
    // and the count after it must also be 0. Inside the scope, the NTx read is expected not to see
    // the uncommitted row.
    using (new TransactionScope())
    {
      tx.SP_ExecuteNonQuery("add_user", new Hashtable { ["user_name"] = "uncommitted", ["user_age"] = 1 }, out _);
      Assert.Equal(0, CountUsers("uncommitted"));
    }
    Assert.Equal(0, CountUsers("uncommitted"));
  }
}
