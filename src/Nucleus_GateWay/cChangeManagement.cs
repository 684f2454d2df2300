/*
 * Shapes and stores a change request. GetSchemaCreateChangetRequest gives the empty input tables
 * for the caller to fill. CreateChangeRequest checks every object first, then inserts all rows in
 * one transaction on the shared Tools, and rolls back if any step throws. Execute turns a failed
 * ExecuteSQL into an exception so the try block reaches that rollback.
 */
using System;
using System.Data;
using SecurLib = Shared.NucleusEnumerators;
using CM = Shared.Enumerators.ChangeManagement;

namespace Nucleus_GateWay
{
    /// <summary>Writes a change request from its input DataSet, through the caller's Tools and transaction.</summary>
    public class cChangeManagement
    {
        /// <summary>
        /// The transaction depth lives in this Tools, so the checks, counter and inserts must all
        /// go through the same instance.
        /// </summary>
        private Shared.Tools oTools;

        public cChangeManagement(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>The input DataSet of CreateChangeRequest: INPUT_MAIN, INPUT_CR_OBJECTS, INPUT_CR_REQUESTS, CR_CUSTOM_PROPERTY.</summary>
        public SecurLib.ReturnCode_Nucleus GetSchemaCreateChangetRequest(ref DataSet oDsInput, ref string sErrMsg)
        {
            oDsInput = new DataSet();
            AddTable(oDsInput, "INPUT_MAIN", "PROCESS_ID", "CR_REF_NO", "CR_MODE:int", "CR_CATEGORY:int", "REMARKS", "CR_ID:int");
            AddTable(oDsInput, "INPUT_CR_OBJECTS", "PROCESS_ID", "OBJECT_ID:int", "OBJECT_TYPE:int", "INT_REV_NO:int",
                "NEXT_USER_REV_NO_VALUE", "NEXT_USER_REV_NO_INDEX:int", "NEXT_LCS_CODE", "NEXT_REV_NO_INDEX:int",
                "IS_LCS_USER_REV_NO_OVERRIDEN:int", "NEXT_LCS_REV_SERIES_ID:int", "ERROR_MSG");
            AddTable(oDsInput, "INPUT_CR_REQUESTS", "PROCESS_ID", "OBJECT_ID:int", "OBJECT_TYPE:int", "DESC_OF_CHANGE_NEEDED",
                "REASON_FOR_CHANGE", "CAUSE_CODE:int", "PRIORITY:int", "REQUEST_REMARKS");
            AddTable(oDsInput, "CR_CUSTOM_PROPERTY", "PROCESS_ID", "CHAR_FIELD", "CHAR_VALUE");
            return SecurLib.ReturnCode_Nucleus.SUCCESS;
        }

        /// <summary>
        /// A column spec "NAME:int" gives an int column and any other spec gives a string column,
        /// named by the text before the colon. For example, "CR_MODE:int" becomes CR_MODE as int,
        /// and "REMARKS" becomes a string column.
        /// </summary>
        private static void AddTable(DataSet oDs, string sName, params string[] sColumns)
        {
            DataTable oDt = oDs.Tables.Add(sName);
            foreach (string sColumn in sColumns)
                oDt.Columns.Add(sColumn.Split(':')[0], sColumn.EndsWith(":int") ? typeof(int) : typeof(string));
        }

        /// <summary>
        /// Stores the CR: CR_MST, its objects, requests and custom property values. An object that is
        /// not found at its revision, or is in an open CR already, refuses it with the reason on its row.
        /// </summary>
        /// <returns>SUCCESS with INPUT_MAIN.CR_ID set, or FAILURE with the reason in sErrMsg</returns>
        public SecurLib.ReturnCode_Nucleus CreateChangeRequest(ref DataSet oDsInput, ref string sErrMsg)
        {
            string sErr = string.Empty;
            DataSet oDs = null;
            int iCrId = 0, iRequestId = 0;
            sErrMsg = string.Empty;
            // Only the first INPUT_MAIN row is used; an empty table throws here.
            DataRow oMain = oDsInput.Tables["INPUT_MAIN"].Rows[0];
            foreach (DataRow oObj in oDsInput.Tables["INPUT_CR_OBJECTS"].Rows)
            {
                // DOCUMENT (0) checks DOC_INFO and BOM_HEADER (8) checks BOM_HDR. Any other type,
                // PART (2) among them, checks PART_MASTER. The text is completed by " = @p0"
                // below.
                string sTable = (int)oObj["OBJECT_TYPE"] == (int)SecurLib.Nucleus_Objects.DOCUMENT ? "DOC_INFO WHERE IDOC_ID"
                    : (int)oObj["OBJECT_TYPE"] == (int)SecurLib.Nucleus_Objects.BOM_HEADER ? "BOM_HDR WHERE BOM_ID" : "PART_MASTER WHERE PART_ID";
                // Two queries fill two tables in order. @p0 to @p2 are the object's id, revision
                // and type, and @p3 to @p5 are the open statuses 0, 1 and 4.
                string[] sCheck = { "*,SELECT COUNT(*) CNT FROM " + sTable + " = @p0 AND INT_REV_NO = @p1",
                    "*,SELECT COUNT(*) CNT FROM CR_OBJECTS CO INNER JOIN CR_MST CM ON CM.CR_ID = CO.CR_ID WHERE CO.OBJECT_ID = @p0 " +
                    "AND CO.INT_REV_NO = @p1 AND CO.OBJECT_TYPE = @p2 AND CM.STATUS IN (@p3, @p4, @p5)" };
                // A failing query ends the whole call at once, with the database's message already
                // in sErrMsg.
                if (oTools.GetData(oTools.Native, sCheck, ref oDs, ref sErrMsg, oObj["OBJECT_ID"], oObj["INT_REV_NO"], oObj["OBJECT_TYPE"],
                    (int)CM.EDCR_STATUS.eINITIATED, (int)CM.EDCR_STATUS.eWORK_IN_PROGRESS, (int)CM.EDCR_STATUS.eFORWARDED) != 1)
                    return SecurLib.ReturnCode_Nucleus.FAILURE;
                // The revision check comes first, so an object that isn't found is never tested
                // for an open CR.
                if (Convert.ToInt32(oDs.Tables[0].Rows[0][0]) == 0)
                    oObj["ERROR_MSG"] = "The object was not found at this revision.";
                else if (Convert.ToInt32(oDs.Tables[1].Rows[0][0]) > 0)
                    oObj["ERROR_MSG"] = "The object is in an open change request already.";
                // Every object is checked so each row gets its own ERROR_MSG. sErrMsg keeps the
                // last failing object's reason, and a message the caller set on a row counts too.
                if (oObj["ERROR_MSG"] != DBNull.Value)
                    sErrMsg = "Failed to create CR: " + oObj["ERROR_MSG"];
            }
            // Nothing is written when any object was refused.
            if (sErrMsg.Length > 0)
                return SecurLib.ReturnCode_Nucleus.FAILURE;

            // "B" joins a transaction the caller already began instead of starting a second one.
            if (oTools.DBTransaction("B", ref sErrMsg) != 1)
                return SecurLib.ReturnCode_Nucleus.FAILURE;
            try
            {
                // GetNextID runs its own B and C. Nested inside this transaction, its C only
                // lowers the depth, so the counter change commits or rolls back with the CR.
                if (oTools.GetNextID("NEXT_CR_ID", "SYS_COUNTERS", ref iCrId, ref sErr) < 1)
                    throw new Exception(sErr);
                // Every new CR starts as eINITIATED (0), raised by the signed-in user.
                Execute("INSERT INTO CR_MST (CR_ID, CR_REF_NO, STATUS, RAISED_BY, RAISED_ON, CR_MODE, CR_CATEGORY, REMARKS) " +
                    "VALUES (@p0, @p1, @p2, @p3, CURRENT_TIMESTAMP, @p4, @p5, @p6)", iCrId, oMain["CR_REF_NO"],
                    (int)CM.EDCR_STATUS.eINITIATED, oTools.LoginName, oMain["CR_MODE"], oMain["CR_CATEGORY"], oMain["REMARKS"]);
                foreach (DataRow oObj in oDsInput.Tables["INPUT_CR_OBJECTS"].Rows)
                    Execute("INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO, NEXT_USER_REV_NO_VALUE, NEXT_USER_REV_NO_INDEX, " +
                        "NEXT_LCS_CODE, NEXT_REV_NO_INDEX, IS_LCS_USER_REV_NO_OVERRIDEN, NEXT_LCS_REV_SERIES_ID) " +
                        "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", iCrId, oObj["OBJECT_ID"], oObj["OBJECT_TYPE"],
                        oObj["INT_REV_NO"], oObj["NEXT_USER_REV_NO_VALUE"], oObj["NEXT_USER_REV_NO_INDEX"], oObj["NEXT_LCS_CODE"],
                        oObj["NEXT_REV_NO_INDEX"], oObj["IS_LCS_USER_REV_NO_OVERRIDEN"], oObj["NEXT_LCS_REV_SERIES_ID"]);
                // Request ids continue after the largest REQUEST_ID of either request table.
                string[] sMax = { "*, SELECT MAX(REQ_ID) AS REQ_ID FROM ((SELECT MAX(REQUEST_ID) AS REQ_ID FROM DCN_REQUEST_DET) " +
                    " UNION (SELECT MAX(REQUEST_ID) AS REQ_ID FROM CR_REQUEST_DET)) MAX_TABLE " };
                if (oTools.GetData(oTools.Native, sMax, ref oDs, ref sErr) != 1)
                    throw new Exception(sErr);
                // When both tables are empty, MAX gives NULL, which reads as "". TryParse then
                // leaves iRequestId at 0, so the first request gets 1. With a maximum of 41, two
                // requests get 42 and 43.
                int.TryParse(oDs.Tables[0].Rows[0]["REQ_ID"].ToString(), out iRequestId);
                foreach (DataRow oReq in oDsInput.Tables["INPUT_CR_REQUESTS"].Rows)
                    Execute("INSERT INTO CR_REQUEST_DET (CR_ID, REQUEST_ID, REQUEST_BY, REQUEST_ON, LAST_EDITED_BY, LAST_EDITED_ON, " +
                        "DESC_OF_CHANGE_NEEDED, REASON_FOR_CHANGE, REQUEST_STATUS, CAUSE_CODE, PRIORITY, REQUEST_REMARKS, OBJECT_ID, OBJECT_TYPE) " +
                        "VALUES (@p0, @p1, @p2, CURRENT_TIMESTAMP, @p2, CURRENT_TIMESTAMP, @p3, @p4, 0, @p5, @p6, @p7, @p8, @p9)",
                        iCrId, ++iRequestId, oTools.LoginName, oReq["DESC_OF_CHANGE_NEEDED"], oReq["REASON_FOR_CHANGE"],
                        oReq["CAUSE_CODE"], oReq["PRIORITY"], oReq["REQUEST_REMARKS"], oReq["OBJECT_ID"], oReq["OBJECT_TYPE"]);
                foreach (DataRow oProp in oDsInput.Tables["CR_CUSTOM_PROPERTY"].Rows)
                    Execute("INSERT INTO CR_CUSTOM_PROPERTY (CR_ID, CHAR_FIELD, CHAR_VALUE) VALUES (@p0, @p1, @p2)",
                        iCrId, oProp["CHAR_FIELD"], oProp["CHAR_VALUE"]);
                // On success this "C" still fills sErr with message M_7129, so only the return
                // value tells success here.
                if (oTools.DBTransaction("C", ref sErr) != 1)
                    throw new Exception(sErr);
                // CR_ID is set only after the commit succeeded.
                oMain["CR_ID"] = iCrId;
                return SecurLib.ReturnCode_Nucleus.SUCCESS;
            }
            catch (Exception oEx)
            {
                sErrMsg = oEx.Message;
                // "R" resets the depth to 0 and rolls back, which undoes a transaction the caller
                // began as well.
                oTools.DBTransaction("R", ref sErr);
                return SecurLib.ReturnCode_Nucleus.FAILURE;
            }
        }

        private void Execute(string sSql, params object[] oValues)
        {
            string sErr = string.Empty;
            string[] sResult = null;
            if (oTools.ExecuteSQL(oTools.Native, new string[] { sSql }, ref sResult, ref sErr, oValues) != 1)
                throw new Exception(sErr);
        }
    }
}
