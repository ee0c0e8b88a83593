/*
 * Write-side counterpart of DacCommonNTx, with the class and each method marked
 * TransactionOption.Required. Inserts, updates and deletes go to iBatis mapped statements through
 * the IBatisNet2Helper singleton. SQL Server work runs through a SqlDacBase created and disposed
 * per call with the inherited DataBaseConnectionString. Every web API write goes to
 * WSHelper.WSRequestTx. The two SQL Server methods return no data but report an error flag through
 * an out parameter, read either from the procedure's @ERRFLAG parameter or from a SELECT @@ERROR
 * appended to the query text.
 */
using System.Collections;
using System.Collections.Generic;

using Taldavia.Fx.Base;
using Taldavia.Fx.CORE.Base;
using Taldavia.Fx.IBatisNet;
using Taldavia.Fx.IBatisNet.Helper;
using Taldavia.Fx.Transactions;
using Taldavia.Fx.WS;
using Taldavia.Fx.WS.Helper;

namespace Taldavia.Common.Dac
{
    [Transaction(TransactionOption.Required)]
    public class DacCommonTx : DataLayerBase
    {
        #region iBatis Data Layer
        /// <summary>
        /// iBatis Insert Method
        /// </summary>
        /// <param name="commandId">ibatis mapping으로 된 SQL문 ID</param>
        /// <param name="htParam">해당 SQL문에 사용될 파라미터</param>
        [Transaction(TransactionOption.Required)]
        public object iBatis_Insert(string commandId, Hashtable htParam)
        {
            return IBatisNet2Helper.Instance.Insert(commandId, htParam);
        }

        /// <summary>
        /// iBatis Update Method
        /// </summary>
        /// <param name="commandId">ibatis mapping으로 된 SQL문 ID</param>
        /// <param name="htParam">해당 SQL문에 사용될 파라미터</param>
        [Transaction(TransactionOption.Required)]
        public object iBatis_Update(string commandId, Hashtable htParam)
        {
            return IBatisNet2Helper.Instance.Update(commandId, htParam);
        }

        /// <summary>
        /// iBatis Delete Method
        /// </summary>
        /// <param name="commandId">ibatis mapping으로 된 SQL문 ID</param>
        /// <param name="htParam">해당 SQL문에 사용될 파라미터</param>
        [Transaction(TransactionOption.Required)]
        public object iBatis_Delete(string commandId, Hashtable htParam)
        {
            return IBatisNet2Helper.Instance.Delete(commandId, htParam);
        }
        #endregion iBatis Data Layer

        #region SqlServer Data Layer
        #region SP_ExecuteNonQuery

        /// <summary>
        /// db procedure 호출하여
        /// </summary>
        [Transaction(TransactionOption.Required)]
        public void SP_ExecuteNonQuery(string commandText, Hashtable ht, out string strErrFlag)
        {
            using (SqlDacBase instance = new SqlDacBase())
            {
                System.Data.SqlClient.SqlCommand cmd = instance.Database.GetStoredProcCommand(commandText);
                instance.ConnectionStrings = this.DataBaseConnectionString;
                instance.Database.SetParameter(cmd, ht);

                // An output parameter's value is only available once the command has run, so
                // @ERRFLAG is read after ExecuteNonQuery and still inside the using block.
                instance.Database.ExecuteNonQuery(cmd);
                // The procedure call must leave an @ERRFLAG parameter on cmd; looking up a name
                // that the SqlParameterCollection does not hold throws instead of yielding a flag.
                strErrFlag = cmd.Parameters["@ERRFLAG"].Value.ToString();
            }
        }
        #endregion SP_ExecuteNonQuery

        #region Query_ExecuteNonQuery
        /// <summary>
        /// 단일 쿼리문 호출
        /// </summary>
        [Transaction(TransactionOption.Required)]
        public void Query_ExecuteNonQuery(string commandText, Hashtable ht, out string strErrFlag)
        {
            using (SqlDacBase instance = new SqlDacBase())
            {
                // Appending SELECT @@ERROR on a new line makes the batch end by selecting the
                // error number of the statement just before it, which is 0 when that statement
                // succeeded; for example "UPDATE T SET A = @A" becomes that UPDATE followed by the
                // SELECT, and the selected number becomes strErrFlag.
                commandText += "\nSELECT @@ERROR;";
                System.Data.SqlClient.SqlCommand cmd = instance.Database.GetSqlStringCommand(commandText);
                instance.ConnectionStrings = this.DataBaseConnectionString;
                instance.Database.QueryAssignParameterValues(cmd, ht);

                // strErrFlag holds the selected @@ERROR value.
                strErrFlag = instance.Database.ExecuteScalar(cmd).ToString();
            }
        }
        #endregion Query_ExecuteNonQuery
        #endregion SqlServer Data Layer

        #region WebAPI Data Layer
        /// <summary>
        /// WebAPI Insert Method
        /// </summary>
        /// <param name="ApiId">호출할 WebAPI ID</param>
        /// <param name="htParam">해당 WebAPI에 사용될 파라미터</param>
        [Transaction(TransactionOption.Required)]
        public object WS_Insert(string ApiId, Hashtable htParam, List<Hashtable> lhtParam)
        {
            // The web API id and both parameter sets are passed to WSRequestTx unchanged, and its
            // result is returned as is.
            return WSHelper.WSRequestTx(ApiId, htParam, lhtParam);
        }

        /// <summary>
        /// Same forwarding as WS_Insert: commandId is passed as the web API id to WSRequestTx
        /// together with htParam and lhtParam.
        /// </summary>
        [Transaction(TransactionOption.Required)]
        public object WS_Update(string commandId, Hashtable htParam, List<Hashtable> lhtParam)
        {
            return WSHelper.WSRequestTx(commandId, htParam, lhtParam);
        }

        /// <summary>
        /// Identical to WS_Update apart from its name; the call made is the same WSRequestTx
        /// forwarding.
        /// </summary>
        [Transaction(TransactionOption.Required)]
        public object WS_Delete(string commandId, Hashtable htParam, List<Hashtable> lhtParam)
        {
            return WSHelper.WSRequestTx(commandId, htParam, lhtParam);
        }

        /// <summary>
        /// Identical to WS_Update and WS_Delete apart from its name, so the id passed in alone
        /// selects what the request does.
        /// </summary>
        [Transaction(TransactionOption.Required)]
        public object WS_Modify(string commandId, Hashtable htParam, List<Hashtable> lhtParam)
        {
            return WSHelper.WSRequestTx(commandId, htParam, lhtParam);
        }

        #endregion WebAPI Data Layer
    }
}
