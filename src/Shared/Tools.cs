using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using MySqlConnector;

namespace Shared
{
    /// <summary>What Tools.oIShowObj offers its callers.</summary>
    public interface IShowObj
    {
        int CheckMandatoryCustomProperties(int iCrId);
    }

    /// <summary>
    /// The data layer: one connection (Native) and the transaction DBTransaction began on it,
    /// with the signed-in user's name that the host hands in.
    /// </summary>
    public class Tools
    {
        private readonly Stubs.SqlServerConnection oNative;
        private int iTransDepth = 0;

        public IShowObj oIShowObj;

        public Tools(string sLoginName)
        {
            LoginName = sLoginName;
            ApplicationName = "Change Requests";
            oNative = new Stubs.SqlServerConnection();
            Tools oThis = this;
            oIShowObj = new CustomProperties.Custom(ref oThis);
        }

        public string LoginName { get; private set; }

        public string ApplicationName { get; set; }

        public Stubs.SqlServerConnection Native { get { return oNative; } }

        /// <summary>
        /// Runs each query, given as "name,SQL" ("*" keeps the default table name), into a new
        /// DataSet, one table per query in order. oValues bind to @p0, @p1, ... in every query.
        /// </summary>
        /// <returns>1, or -1 with the database's message in sErr</returns>
        public int GetData(Stubs.SqlServerConnection oConn, string[] sSql, ref DataSet oDs, ref string sErr, params object[] oValues)
        {
            try
            {
                oDs = Fill(oConn, sSql, oValues);
                return 1;
            }
            catch (Exception oEx)
            {
                sErr = oEx.Message;
                return -1;
            }
        }

        internal static DataSet Fill(Stubs.SqlServerConnection oConn, string[] sSql, object[] oValues)
        {
            DataSet oDs = new DataSet();
            foreach (string sQuery in sSql)
            {
                int iComma = sQuery.IndexOf(',');
                string sName = sQuery.Substring(0, iComma).Trim();
                DataTable oDt = sName == "*" ? new DataTable() : new DataTable(sName);
                using (MySqlCommand oCmd = oConn.Command(sQuery.Substring(iComma + 1), oValues))
                    new MySqlDataAdapter(oCmd).Fill(oDt);
                oDs.Tables.Add(oDt);
            }
            return oDs;
        }

        /// <summary>
        /// Runs the statements in the open transaction, or in one of their own when none is open;
        /// sResult gets each statement's count of rows.
        /// </summary>
        /// <returns>1, or -1 with the database's message in sErr</returns>
        public int ExecuteSQL(Stubs.SqlServerConnection oConn, string[] sSql, ref string[] sResult, ref string sErr, params object[] oValues)
        {
            bool bOwn = !oConn.InTransaction;
            try
            {
                if (bOwn) oConn.Begin();
                sResult = new string[sSql.Length];
                for (int i = 0; i < sSql.Length; i++)
                    using (MySqlCommand oCmd = oConn.Command(sSql[i], oValues))
                        sResult[i] = oCmd.ExecuteNonQuery().ToString();
                if (bOwn) oConn.Commit();
                return 1;
            }
            catch (Exception oEx)
            {
                sErr = oEx.Message;
                if (bOwn && oConn.InTransaction) oConn.Rollback();
                return -1;
            }
        }

        /// <summary>"B" begins, "C" commits, "R" rolls back; a B inside an open transaction joins it.</summary>
        public int DBTransaction(string sMode, ref string sErr)
        {
            try
            {
                switch (sMode)
                {
                    case "B":
                        if (iTransDepth++ == 0) oNative.Begin();
                        return 1;
                    case "C":
                        if (iTransDepth > 0 && --iTransDepth == 0) oNative.Commit();
                        sErr = WMsg.MsgManager.GetMessage("M_7129");
                        return 1;
                    case "R":
                        if (iTransDepth > 0 && oNative.InTransaction) oNative.Rollback();
                        iTransDepth = 0;
                        return 1;
                }
                sErr = "Unknown transaction mode " + sMode;
            }
            catch (Exception oEx)
            {
                iTransDepth = 0;
                sErr = oEx.Message;
            }
            return -1;
        }

        public string CompileSQL(string sValue)
        {
            return sValue.Replace("'", "''");
        }

        /// <summary>The database's current time.</summary>
        public int GetDate(ref string sDate, ref string sErr)
        {
            DataSet oDs = null;
            if (GetData(oNative, new string[] { "*,SELECT CURRENT_TIMESTAMP AS NOW_DATE" }, ref oDs, ref sErr) != 1)
                return -1;
            sDate = Convert.ToDateTime(oDs.Tables[0].Rows[0][0]).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return 1;
        }

        /// <summary>Reads the counter sColumn of the one-row table sTable into iNextId and advances it.</summary>
        public int GetNextID(string sColumn, string sTable, ref int iNextId, ref string sErr)
        {
            string[] sResult = null;
            DataSet oDs = null;
            if (!Regex.IsMatch(sColumn + sTable, @"^\w+$"))
            {
                sErr = "Invalid counter " + sTable + "." + sColumn;
                return -1;
            }
            if (DBTransaction("B", ref sErr) != 1) return -1;
            if (ExecuteSQL(oNative, new string[] { "UPDATE " + sTable + " SET " + sColumn + " = " + sColumn + " + 1" }, ref sResult, ref sErr) != 1
                || GetData(oNative, new string[] { "*,SELECT " + sColumn + " - 1 AS ID FROM " + sTable }, ref oDs, ref sErr) != 1
                || oDs.Tables[0].Rows.Count != 1)
            {
                string sIgnore = string.Empty;
                DBTransaction("R", ref sIgnore);
                if (oDs != null) sErr = "The counter " + sTable + "." + sColumn + " needs one row.";
                return -1;
            }
            iNextId = Convert.ToInt32(oDs.Tables[0].Rows[0][0]);
            return DBTransaction("C", ref sErr);
        }

        /// <summary>Writes a row of the activity log.</summary>
        public int WriteLog(Enumerators.LogOperations eOperation, Enumerators.Objects eObject, int iObjectId,
            int iSubObjectType, int iSubObjectId, string sDescription, ref string sErr)
        {
            string[] sResult = null;
            return ExecuteSQL(oNative, new string[] { "INSERT INTO ACTIVITY_LOG (LOGIN_NAME, OPERATION, OBJECT_TYPE, OBJECT_ID, " +
                "SUB_OBJECT_TYPE, SUB_OBJECT_ID, DESCRIPTION, LOG_ON) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, CURRENT_TIMESTAMP)" },
                ref sResult, ref sErr, LoginName, (int)eOperation, (int)eObject, iObjectId, iSubObjectType, iSubObjectId, sDescription);
        }

        /// <summary>Writes a row of the error log.</summary>
        public void ErrorLog(string sDetails, string sMessage, string sMethod, string sClass, string sModule)
        {
            string[] sResult = null;
            string sErr = string.Empty;
            ExecuteSQL(oNative, new string[] { "INSERT INTO ERROR_LOG (LOGIN_NAME, DETAILS, MESSAGE, METHOD_NAME, CLASS_NAME, " +
                "MODULE_NAME, LOG_ON) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, CURRENT_TIMESTAMP)" },
                ref sResult, ref sErr, LoginName, sDetails, sMessage, sMethod, sClass, sModule);
        }

        public string GetMessage(string sMessage, int iMessageId)
        {
            return GetMessage(sMessage, iMessageId, true);
        }

        /// <summary>The message, followed by its number when bShowId is set.</summary>
        public string GetMessage(string sMessage, int iMessageId, bool bShowId)
        {
            return bShowId ? sMessage + " (" + iMessageId + ")" : sMessage;
        }

        /// <summary>Handles the window messages waiting after a long operation, so the host's windows repaint.</summary>
        public void Msg()
        {
            Application.DoEvents();
        }
    }
}
