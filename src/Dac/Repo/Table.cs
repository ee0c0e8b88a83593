/*
 * Names of tables looked up by name through RepoDataSource.GetTable.
 */
namespace Taldavia.Dac.Repo
{
  public enum Table
  {
    Contacts,
    Inventory, 
    Orders,
    ChartData1,
    ChartData2
  }
}
