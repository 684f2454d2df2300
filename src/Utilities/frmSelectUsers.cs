using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    /// <summary>
    /// Lets the user choose who gets a mail: the users of the DataSet it is given, each with a check
    /// box (checked where _W_SEARCH_RESULT_SEL is 1), below the subject and message.
    /// </summary>
    public class frmSelectUsers : Form
    {
        private readonly DataTable oDtUsers;
        private readonly CheckedListBox lstUsers = new CheckedListBox();
        private readonly CheckBox chkDoNotShow = new CheckBox();
        private bool bShowMailConfigure = false;

        public frmSelectUsers(ref Shared.Tools roTools, ref DataSet roDsUsers, string sSubject, string sMessage,
            Shared.NucleusEnumerators.Nucleus_Objects eModule)
        {
            oDtUsers = roDsUsers != null && roDsUsers.Tables.Count > 0 ? roDsUsers.Tables[0] : new DataTable();
            PropoDsUsers = new DataSet();
            ClientSize = new Size(420, 380);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;

            TextBox txtSubject = new TextBox { Text = sSubject, ReadOnly = true, Bounds = new Rectangle(10, 10, 400, 20) };
            TextBox txtMessage = new TextBox { Text = sMessage, ReadOnly = true, Multiline = true, ScrollBars = ScrollBars.Vertical, Bounds = new Rectangle(10, 36, 400, 90) };
            lstUsers.Bounds = new Rectangle(10, 134, 400, 170);
            lstUsers.CheckOnClick = true;
            foreach (DataRow oRw in oDtUsers.Rows)
                lstUsers.Items.Add(oRw["USER_NAME"] + " (" + oRw["LOGIN_NAME"] + ")", oRw["_W_SEARCH_RESULT_SEL"].ToString() == "1");
            chkDoNotShow.Text = "Do not show this again";
            chkDoNotShow.Bounds = new Rectangle(10, 312, 250, 22);
            chkDoNotShow.Visible = false;
            Button btnOK = new Button { Text = "OK", Bounds = new Rectangle(250, 344, 75, 26) };
            Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(335, 344, 75, 26) };
            btnOK.Click += OnOK;
            Controls.AddRange(new Control[] { txtSubject, txtMessage, lstUsers, chkDoNotShow, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>1 for a mail on updating a document's CR; set by the caller.</summary>
        public int IForDocUpdationMail { get; set; }

        /// <summary>The object the mail is about; set by the caller.</summary>
        public int IObjectId { get; set; }

        /// <summary>Whether the "do not show this again" choice is offered.</summary>
        public bool BShowMailConfigure
        {
            get { return bShowMailConfigure; }
            set { bShowMailConfigure = value; chkDoNotShow.Visible = value; }
        }

        /// <summary>1 where "do not show this again" was chosen, else 0.</summary>
        public int IDoNotShowMessage
        {
            get { return bShowMailConfigure && chkDoNotShow.Checked ? 1 : 0; }
        }

        /// <summary>The rows of the users checked when OK was pressed; none after Cancel.</summary>
        public DataSet PropoDsUsers { get; private set; }

        private void OnOK(object sender, EventArgs e)
        {
            DataTable oDtChosen = oDtUsers.Clone();
            foreach (int iIndex in lstUsers.CheckedIndices)
                oDtChosen.ImportRow(oDtUsers.Rows[iIndex]);
            PropoDsUsers = new DataSet();
            PropoDsUsers.Tables.Add(oDtChosen);
            DialogResult = DialogResult.OK;
        }
    }
}
