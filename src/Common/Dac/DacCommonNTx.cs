/*
 * Read-only data access class, marked TransactionOption.NotSupported on the class and on each
 * method, as the read-side counterpart of DacCommonTx. Each call goes straight to one back end.
 * That is an iBatis mapped statement through the IBatisNet2Helper singleton, a SQL Server stored
 * procedure or text query through a short-lived SqlDacBase that takes the inherited
 * DataBaseConnectionString, or a web API request through WSHelper.WSRequestNTx. No state is kept
 * between calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Taldavia.Fx.Base;
using Taldavia.Fx.CORE.Base;
using Taldavia.Fx.IBatisNet;
using Taldavia.Fx.IBatisNet.Helper;
using Taldavia.Fx.Transactions;
using Taldavia.Fx.WS;
using Taldavia.Fx.WS.Helper;

namespace Taldavia.Common.Dac
{
    [Transaction(TransactionOption.NotSupported)]
    public class DacCommonNTx : DataLayerBase
    {
        #region iBatis Data Layer
        /// <summary>
        /// Returns the table built by the mapped statement commandId.
        /// </summary>
        [Transaction(TransactionOption.NotSupported)]
        public DataTable iBatis_Select(string commandId, Hashtable htParam)
        {
            return IBatisNet2Helper.Instance.QueryForDataTable(commandId, htParam);
        }
        #endregion iBatis Data Layer

        #region SqlServer Data Layer
        #region SP_ExecuteDataSet
        /// <summary>
        /// db procedure 호출하여
        /// </summary>
        [Transaction(TransactionOption.NotSupported)]
        public DataSet SP_ExecuteDataSet(string command, Hashtable ht)
        {
            // A new SqlDacBase is made per call and disposed when the block ends, after
            // ExecuteDataSet has produced the returned DataSet, so no SqlDacBase outlives the
            // call.
            using (SqlDacBase instance = new SqlDacBase())
            {
                System.Data.SqlClient.SqlCommand cmd = instance.Database.GetStoredProcCommand(command);
                instance.ConnectionStrings = this.DataBaseConnectionString;
                // Stored-procedure parameters are filled from ht through SetParameter, whereas
                // Query_ExecuteDataSet uses QueryAssignParameterValues for text commands.
                instance.Database.SetParameter(cmd, ht);

                return instance.Database.ExecuteDataSet(cmd);
            }
        }

        #endregion SP_ExecuteDataSet

        #region Query_ExecuteDataSet
        /// <summary>
        /// db select query 호출
        /// </summary>
        [Transaction(TransactionOption.NotSupported)]
        public DataSet Query_ExecuteDataSet(string command, Hashtable ht)
        {
            using (SqlDacBase instance = new SqlDacBase())
            {
                System.Data.SqlClient.SqlCommand cmd = instance.Database.GetSqlStringCommand(command);
                instance.ConnectionStrings = this.DataBaseConnectionString;
                instance.Database.QueryAssignParameterValues(cmd, ht);

                return instance.Database.ExecuteDataSet(cmd);
            }
        }

        #endregion Query_ExecuteDataSet
        #endregion SqlServer Data Layer

        #region WebAPI Data Layer
        [Transaction(TransactionOption.NotSupported)]
        public string WS_Select(string ApiId, Hashtable htParam, List<Hashtable> lhtParam)
        {
            string ws_flagBase = "WS";
            string retResult = null;
            // ws_flagBase is fixed to "WS", so the switch always takes the WS case and the method
            // returns the WSRequestNTx result; retResult would stay null only if no case matched.
            switch (ws_flagBase)
            {
                case "WS":
                    {
                        retResult = WSHelper.WSRequestNTx(ApiId, htParam, lhtParam);
                    }
                    break;
            }

            return retResult;
        }
        #endregion WebAPI Data Layer
    }
}
