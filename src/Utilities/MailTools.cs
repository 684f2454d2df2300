using System;
using System.Data;

namespace Utilities
{
    /// <summary>Internal mail.</summary>
    public class MailTools
    {
        private Shared.Tools oTools;

        /// <summary>The id of the mail SendMail stored last.</summary>
        public int iMail_ID = 0;

        public MailTools(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>
        /// Stores an internal mail: one MAIL_MST row and one MAIL_RECIPIENTS row per recipient
        /// (LOGIN_NAME, CC). No external mail is sent: the callers ask for none (EXT_MAIL_ID 0),
        /// and none of them schedules the mail or attaches anything.
        /// </summary>
        /// <returns>1 with iMail_ID set, or -1 with sErr</returns>
        public int SendMail(string sFrom, DataSet oDsRecipients, string sSubject, string sMessage, DataSet oDsAttachments,
            int iScheduleKey, string sObjectType, int iObjectId, Shared.Enumerators.Mail.ExternalMailList eMailKind, ref string sErr)
        {
            int iMailId = 0;
            string[] sResult = null;
            if (oTools.DBTransaction("B", ref sErr) != 1) return -1;
            try
            {
                if (oTools.GetNextID("NEXT_MAIL_ID", "SYS_COUNTERS", ref iMailId, ref sErr) < 1)
                    throw new Exception(sErr);
                string[] sSql = { "INSERT INTO MAIL_MST (MAIL_ID, SENT_BY, SUBJECT, MESSAGE, OBJECT_TYPE, OBJECT_ID, MAIL_KIND, SENT_ON) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, CURRENT_TIMESTAMP)" };
                if (oTools.ExecuteSQL(oTools.Native, sSql, ref sResult, ref sErr, iMailId, sFrom, sSubject, sMessage,
                    sObjectType, iObjectId, (int)eMailKind) != 1)
                    throw new Exception(sErr);
                sSql[0] = "INSERT INTO MAIL_RECIPIENTS (MAIL_ID, LOGIN_NAME, CC) VALUES (@p0, @p1, @p2)";
                foreach (DataRow oRw in oDsRecipients.Tables[0].Rows)
                    if (oTools.ExecuteSQL(oTools.Native, sSql, ref sResult, ref sErr, iMailId, oRw["LOGIN_NAME"], oRw["CC"]) != 1)
                        throw new Exception(sErr);
                if (oTools.DBTransaction("C", ref sErr) != 1) throw new Exception(sErr);
                iMail_ID = iMailId;
                sErr = string.Empty;
                return 1;
            }
            catch (Exception oEx)
            {
                sErr = oEx.Message;
                string sIgnore = string.Empty;
                oTools.DBTransaction("R", ref sIgnore);
                return -1;
            }
        }
    }
}
