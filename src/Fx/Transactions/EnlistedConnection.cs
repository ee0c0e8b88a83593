using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

namespace Taldavia.Fx.Transactions
{
  /// <summary>
  /// The SqlConnection and SqlTransaction of a connection string in an ambient transaction, enlisted in
  /// it and ended with it. Enlist=false: Mono's System.Transactions fails SqlClient's own enlistment.
  /// </summary>
  internal class EnlistedConnection : ISinglePhaseNotification
  {
    private static readonly Dictionary<(Transaction, string), EnlistedConnection> open = new();

    private readonly (Transaction, string) key;
    private readonly SqlConnection connection;
    private readonly SqlTransaction transaction;

    private EnlistedConnection((Transaction, string) key)
    {
      this.key = key;
      connection = new SqlConnection(new SqlConnectionStringBuilder(key.Item2) { Enlist = false }.ConnectionString);
      connection.Open();
      transaction = connection.BeginTransaction();
    }

    /// <summary>
    /// Gives cmd ready to run: on the ambient transaction's connection, or else on its own one, opened.
    /// </summary>
    internal static SqlCommand Prepare(SqlCommand cmd)
    {
      Transaction ambient = Transaction.Current;
      if (cmd.Connection.State == ConnectionState.Open)
        return cmd;
      if (ambient == null)
      {
        cmd.Connection.Open();
        return cmd;
      }
      lock (open)
      {
        var key = (ambient, cmd.Connection.ConnectionString);
        if (!open.TryGetValue(key, out EnlistedConnection enlisted))
        {
          open[key] = enlisted = new EnlistedConnection(key);
          ambient.EnlistVolatile(enlisted, EnlistmentOptions.None);
        }
        cmd.Connection = enlisted.connection;
        cmd.Transaction = enlisted.transaction;
      }
      return cmd;
    }

    private void End(bool commit, Enlistment enlistment)
    {
      lock (open)
        open.Remove(key);
      if (commit)
        transaction.Commit();
      else
        transaction.Rollback();
      connection.Dispose();
      enlistment.Done();
    }

    public void SinglePhaseCommit(SinglePhaseEnlistment singlePhaseEnlistment) => End(true, singlePhaseEnlistment);

    public void Prepare(PreparingEnlistment preparingEnlistment) => preparingEnlistment.Prepared();

    public void Commit(Enlistment enlistment) => End(true, enlistment);

    public void Rollback(Enlistment enlistment) => End(false, enlistment);

    public void InDoubt(Enlistment enlistment) => End(false, enlistment);
  }
}
