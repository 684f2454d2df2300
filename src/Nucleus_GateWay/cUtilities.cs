/*
 * Reports the objects of a gateway result. CreateErrorTable keeps the rows whose ERROR_MSG has
 * text as OBJECT_TYPE, OBJECT_ID and MESSAGE in a new RESULT table, which replaces the caller's
 * DataSet. ShowHelpWindow shows the first table of the DataSet it is given, modally, and sets the
 * return code from the mode.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Nucleus_GateWay
{
    /// <summary>The result window of a gateway operation.</summary>
    public class cUtilities
    {
        private Shared.Tools oTools;

        public cUtilities(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>Turns the gateway's object rows into a result table: each object with its message (ERROR_MSG).</summary>
        public int CreateErrorTable(ref DataSet dsResult, ref string sErr)
        {
            // -1 leaves dsResult untouched; only the first table is looked at.
            if (dsResult == null || dsResult.Tables.Count == 0 || !dsResult.Tables[0].Columns.Contains("ERROR_MSG"))
            {
                sErr = "The result holds no object messages.";
                return -1;
            }
            DataTable oDtResult = new DataTable("RESULT");
            oDtResult.Columns.Add("OBJECT_TYPE", typeof(int));
            oDtResult.Columns.Add("OBJECT_ID", typeof(int));
            oDtResult.Columns.Add("MESSAGE", typeof(string));
            // A DBNull message reads as "", so objects without a message are left out.
            foreach (DataRow oRw in dsResult.Tables[0].Rows)
                if (oRw["ERROR_MSG"].ToString().Length > 0)
                    oDtResult.Rows.Add(oRw["OBJECT_TYPE"], oRw["OBJECT_ID"], oRw["ERROR_MSG"]);
            // Only the caller's reference changes; the DataSet it passed in keeps its tables.
            dsResult = new DataSet();
            dsResult.Tables.Add(oDtResult);
            return 1;
        }

        /// <summary>
        /// Shows the result table under sTitle until OK is pressed. Mode 0 reports an operation that
        /// failed: iRetVal is then -1; in any other mode 1.
        /// </summary>
        public void ShowHelpWindow(DataSet dsResult, string sTitle, int iMode, ref int iRetVal)
        {
            using (Form oForm = new Form())
            {
                oForm.Text = oTools.ApplicationName;
                oForm.ClientSize = new Size(520, 300);
                oForm.StartPosition = FormStartPosition.CenterScreen;
                Label lblTitle = new Label { Text = sTitle, Bounds = new Rectangle(10, 8, 500, 20) };
                DataGridView grdResult = new DataGridView
                {
                    DataSource = dsResult.Tables[0], ReadOnly = true, AllowUserToAddRows = false,
                    Bounds = new Rectangle(10, 32, 500, 220), AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
                };
                Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(435, 264, 75, 26) };
                oForm.Controls.AddRange(new Control[] { lblTitle, grdResult, btnOK });
                oForm.AcceptButton = btnOK;
                oForm.ShowDialog();
            }
            // Set after the window closes, however it was closed; only iMode decides the value.
            iRetVal = iMode == 0 ? -1 : 1;
        }
    }
}
