/*
 * Checks the two mail senders of CRPublicTools: each writes a MAIL_MST row with its recipients,
 * and the creation mail also records the affected objects and honours a per-user setting that
 * stops both the prompt and the mail. Run captures the box texts, and Value reads the stored rows
 * back.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;

namespace DCRBL.Tests
{
    public class MailTests : TestBase
    {
        [Fact]
        public void SendMailOnDCRCreation_MailsTheChosenUsersAndHonoursDoNotShow()
        {
            List<string> lstBoxes;
            // Each id and type row ends up as one MAIL_SUB_OBJECTS entry of the mail.
            DataTable oDtObjects = new DataTable();
            oDtObjects.Columns.Add("OBJECT_ID", typeof(int));
            oDtObjects.Columns.Add("OBJECT_TYPE", typeof(int));
            oDtObjects.Rows.Add(1, 0);
            oDtObjects.Rows.Add(2, 2);
            // The CR name keeps its apostrophe in the stored subject and message, so the inserts
            // must quote it; the one box is answered with the default OK.
            Assert.Equal(1, Run(() => oCR.SendMailOnDCRCreation(4, "CR'4", 0, oDtObjects), out lstBoxes));
            Assert.Equal(new[] { " Send mail on CR creation/modification" }, lstBoxes);
            string sMailId = Value("SELECT MAIL_ID FROM MAIL_MST WHERE OBJECT_ID = 4 AND OBJECT_TYPE = 'DCR'");
            Assert.Equal(" CR CR'4 Created ", Value("SELECT SUBJECT FROM MAIL_MST WHERE MAIL_ID = " + sMailId));
            Assert.StartsWith(" CR CR'4 is created for Document/Part. \r\nCreated by  : alice", Value("SELECT MESSAGE FROM MAIL_MST"));
            Assert.Equal("alice,bob", Value("SELECT GROUP_CONCAT(LOGIN_NAME ORDER BY LOGIN_NAME) FROM MAIL_RECIPIENTS WHERE CC = 0 AND MAIL_ID = " + sMailId));
            Assert.Equal("0:1,2:2", Value("SELECT GROUP_CONCAT(CONCAT(SUB_OBJECT_TYPE, ':', SUB_OBJECT_ID) ORDER BY SUB_OBJECT_TYPE) FROM MAIL_SUB_OBJECTS WHERE MAIL_ID = " + sMailId));
            // Ticking the do-not-show box and cancelling sends no mail, yet the setting is still
            // saved as 1.
            Assert.Equal(1, Run(() => oCR.SendMailOnDCRCreation(4, "CR-4", 1, oDtObjects), out lstBoxes, "Do not show this again|Cancel"));
            Assert.Single(lstBoxes);
            Assert.Equal("1", Value("SELECT COUNT(*) FROM MAIL_MST"));
            Assert.Equal("1", Value("SELECT SEND_MAIL_ON_CR_CREATION FROM MESSAGE_SETTING WHERE LOGIN_NAME = 'alice'"));
            // With the setting saved, the call returns 1 with no box and no new mail.
            Assert.Equal(1, Run(() => oCR.SendMailOnDCRCreation(4, "CR-4", 1, oDtObjects), out lstBoxes));
            Assert.Empty(lstBoxes);
            Assert.Equal("1", Value("SELECT COUNT(*) FROM MAIL_MST"));
        }

        [Fact]
        public void SendMailOnDCRSubmit_MailsTheForwardUsers()
        {
            List<string> lstBoxes;
            // Only the forward user listed for CR 4 is mailed; the row for CR 5 must be ignored.
            Exec("INSERT INTO CR_FORWARD_USERS VALUES (4, 'bob'), (5, 'alice')");
            Assert.Equal(1, Run(() => oCR.SendMailOnDCRSubmit(4, "CR'4"), out lstBoxes));
            Assert.Equal(new[] { " Send mail on CR Submit" }, lstBoxes);
            Assert.Equal("bob", Value("SELECT GROUP_CONCAT(LOGIN_NAME) FROM MAIL_RECIPIENTS"));
            // The message uses CRLF breaks, so splitting on \n leaves a trailing \r on each line.
            string[] sLines = Value("SELECT MESSAGE FROM MAIL_MST WHERE SUBJECT = ' CR CR''4 Submitted '").Split('\n');
            Assert.Equal("CR CR'4 has been submitted.\r", sLines[0]);
            Assert.Equal("Submitted by : alice\r", sLines[1]);
            Assert.StartsWith("Submitted on : ", sLines[2]);
        }
    }
}
