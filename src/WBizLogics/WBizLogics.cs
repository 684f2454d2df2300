using System;
using System.Data;

namespace WBizLogics
{
    public class CEnum
    {
        public enum ReturnCodes { FAILURE = -1, SUCCESS = 1 }

        public enum BOMCategory { Production, Custom }
    }

    /// <summary>Queries on a connection of their own, from the same setting as Shared.Tools.</summary>
    public static class CAccessGateway
    {
        /// <summary>Runs the queries as Shared.Tools.GetData does, oValues bound to @p0, @p1, ...</summary>
        public static CEnum.ReturnCodes GetData(string[] sSql, ref DataSet oDs, ref string sErr, params object[] oValues)
        {
            try
            {
                using (Stubs.SqlServerConnection oConn = new Stubs.SqlServerConnection())
                    oDs = Shared.Tools.Fill(oConn, sSql, oValues);
                return CEnum.ReturnCodes.SUCCESS;
            }
            catch (Exception oEx)
            {
                sErr = oEx.Message;
                return CEnum.ReturnCodes.FAILURE;
            }
        }
    }
}
