using System;
using System.Data;

namespace Workflow
{
    /// <summary>Workflow runs of an object (WF_RUN).</summary>
    public class cWorkFlow
    {
        private Shared.Tools oTools;

        public cWorkFlow(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>
        /// Whether the object ("DOC", "BOM" or "PRT") has a workflow run, and the status of its
        /// latest run (0 while it runs).
        /// </summary>
        public int HasWorkFlow(int iObjectId, string sObjectType, ref bool bWFavail, ref int iWFStatus, ref string sErr)
        {
            DataSet oDs = null;
            string[] sSql = { "*,SELECT TOP 1 STATUS FROM WF_RUN WHERE OBJECT_TYPE = @p0 AND OBJECT_ID = @p1 ORDER BY RUN_ID DESC" };
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, sObjectType, iObjectId) != 1)
                return (int)WBizLogics.CEnum.ReturnCodes.FAILURE;
            bWFavail = oDs.Tables[0].Rows.Count > 0;
            iWFStatus = bWFavail ? Convert.ToInt32(oDs.Tables[0].Rows[0]["STATUS"]) : -1;
            return (int)WBizLogics.CEnum.ReturnCodes.SUCCESS;
        }
    }
}
