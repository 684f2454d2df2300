/*
 * Gives each test a freshly loaded database and a CRPublicTools signed in as the seeded user, plus
 * helpers: Exec and Value run SQL on their own short-lived connection, Run answers the modal boxes
 * a call opens, and Request with AddRequest build the request DataSet the host would pass. xUnit
 * creates a new instance for every test, so the constructor reseeds before each one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DCRBL;
using MySqlConnector;

namespace DCRBL.Tests
{
    /// <summary>Each test starts from the schema and the rows below, signed in as alice.</summary>
    public abstract class TestBase
    {
        protected Shared.Tools oTools;
        protected CRPublicTools oCR;

        protected TestBase()
        {
            // schema.sql is read from the folder of the test assembly and sent in one batch with
            // the seed rows; series 1 defines indexes 0 and 1 and series 2 only index 0, which the
            // series tests count on.
            Exec(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestBase).Assembly.Location), "schema.sql")) +
                "INSERT INTO USER_MSTR VALUES ('alice', 'Alice', 0), ('bob', 'Bob', 0);" +
                "INSERT INTO SEC_MODULE_USER VALUES ('alice', 5, 1), ('bob', 5, 1);" +
                "INSERT INTO CR_CATEGORY_MSTR VALUES (1, 'General');" +
                "INSERT INTO REV_SERIES_DTL_MSTR VALUES (1, 0, 'A'), (1, 1, 'B'), (2, 0, '1');" +
                "INSERT INTO GENEALOGY VALUES (30, 8, 'Production'), (31, 8, 'Custom');" +
                "INSERT INTO FILE_INDEX VALUES (1, NULL);" +
                "INSERT INTO DOC_INFO (IDOC_ID, FILE_ID, DOC_NO, SHEET_NO, DOC_STATUS, INT_REV_NO, REV_SERIES_ID, REV_NO_VALUE, GENO_KEY) " +
                "VALUES (1, 1, 'D-1', '1', 1, 0, 1, 'A', 10);" +
                "INSERT INTO PART_MASTER VALUES (2, 'P-2', 'Bolt', 1, 0, 1, 0, 20);" +
                "INSERT INTO BOM_HDR VALUES (3, 2, 2, 0, 0, 1, 40);" +
                "INSERT INTO SEC_GENO_RIGHTS VALUES (10, 'alice', 'CERTIFY'), (20, 'alice', 'APPROVE'), (40, 'alice', 'UPDATE');");
            oTools = new Shared.Tools("alice");
            oCR = new CRPublicTools(ref oTools);
        }

        protected static void Exec(string sSql)
        {
            using (MySqlConnection oConn = new MySqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["DCRBL"].ConnectionString))
            {
                oConn.Open();
                new MySqlCommand(sSql, oConn).ExecuteNonQuery();
            }
        }

        protected static string Value(string sSql)
        {
            using (MySqlConnection oConn = new MySqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["DCRBL"].ConnectionString))
            {
                oConn.Open();
                // Convert.ToString turns a DBNull or null result into an empty string, so callers
                // only ever compare text.
                return Convert.ToString(new MySqlCommand(sSql, oConn).ExecuteScalar());
            }
        }

        /// <summary>
        /// Runs the job; each box or dialog it opens is answered in turn ("Yes", "Cancel", ...,
        /// "OK" once the answers run out; "A|B" ticks the check box A, then clicks B). Boxes gets their texts.
        /// </summary>
        protected static T Run<T>(Func<T> oJob, out List<string> lstBoxes, params string[] sAnswers)
        {
            List<string> lstShown = new List<string>();
            HashSet<Form> oAnswered = new HashSet<Form>();
            int iNext = 0;
            T oResult;
            // A Windows Forms timer ticks on this thread, so its handler runs only while oJob
            // waits inside a modal box's message loop, which is when the open box can be found and
            // answered.
            using (Timer oTimer = new Timer { Interval = 50 })
            {
                oTimer.Tick += delegate
                {
                    // The newest visible form not yet handled is taken and marked at once, so a
                    // box still open on the next tick is not answered twice.
                    Form oForm = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && !oAnswered.Contains(f));
                    if (oForm == null) return;
                    oAnswered.Add(oForm);
                    // A form with a private msgbox_text field reports that text; any other form
                    // reports its caption.
                    FieldInfo oText = oForm.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    lstShown.Add(oText != null ? (string)oText.GetValue(oForm) : oForm.Text);
                    // Answers are used in order, with OK once they run out; "Do not show this
                    // again|Cancel" first ticks the box, then clicks Cancel.
                    foreach (string sPart in (iNext < sAnswers.Length ? sAnswers[iNext++] : "OK").Split('|'))
                    {
                        Control oControl = Find(oForm, sPart);
                        // A part matching no control sets DialogResult to Cancel, which closes a
                        // modal form.
                        if (oControl is CheckBox) ((CheckBox)oControl).Checked = true;
                        else if (oControl is Button) ((Button)oControl).PerformClick();
                        else oForm.DialogResult = DialogResult.Cancel;
                    }
                };
                oTimer.Start();
                oResult = oJob();
            }
            lstBoxes = lstShown;
            return oResult;
        }

        private static Control Find(Control oParent, string sText)
        {
            foreach (Control oChild in oParent.Controls)
            {
                // Depth first: a child whose Text matches wins before its own children are
                // searched, and the first match in Controls order is returned.
                Control oFound = oChild.Text == sText ? oChild : Find(oChild, sText);
                if (oFound != null) return oFound;
            }
            return null;
        }

        /// <summary>A request row as the host fills it: one object with its request.</summary>
        protected static DataSet Request(int iObjectId, int iObjectType, int iCrId = 0)
        {
            DataTable oDt = new DataTable();
            // Columns added by name alone are string columns, so the values from AddRequest are
            // stored as text.
            foreach (string sColumn in new[] { "CR_ID", "OBJECT_ID", "OBJECT_TYPE", "OBJECT", "INT_REV_NO", "TEAM_ID", "REQUEST_ID",
                "REQUEST_BY", "REQUEST_ON", "LAST_EDITED_BY", "LAST_EDITED_ON", "DESC_OF_CHANGE_NEEDED", "REASON_FOR_CHANGE",
                "REQUEST_STATUS", "CAUSE_CODE", "PRIORITY", "REQUEST_REMARKS" })
                oDt.Columns.Add(sColumn);
            DataSet oDs = new DataSet();
            oDs.Tables.Add(oDt);
            AddRequest(oDs, iObjectId, iObjectType, iCrId);
            return oDs;
        }

        protected static void AddRequest(DataSet oDs, int iObjectId, int iObjectType, int iCrId = 0)
        {
            // OBJECT is DOC for type 0, BOM for type 8 and PRT otherwise; REQUEST_ID is the row
            // count plus 100, so the first row gets 100 and a second 101.
            oDs.Tables[0].Rows.Add(iCrId, iObjectId, iObjectType, iObjectType == 0 ? "DOC" : iObjectType == 8 ? "BOM" : "PRT", 0, 0,
                oDs.Tables[0].Rows.Count + 100, "alice", "2026-12-13 10:00:00", "alice", "2026-12-13 10:00:00", "Widen the hole",
                "Bolt does not fit", 0, 1, 2, "Urgent");
        }
    }
}
