using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace CustomProperties
{
    /// <summary>Custom properties of change requests: defined per genealogy (CUSTOM_PROPERTY_DEF), stored per CR (CR_CUSTOM_PROPERTY).</summary>
    public class Custom : Shared.IShowObj
    {
        private Shared.Tools oTools;

        public Custom(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>
        /// Loads the properties defined for the genealogy, with the values stored for the CR iObjectId
        /// (none for 0), into one table (FIELD_NAME, DATA_TYPE, LOV_TYPE, IS_MANDATORY, CHAR_VALUE) in
        /// oDsValues; with bShowDialog, shows them, when there are any, for the user to enter values
        /// (editable where iEditable is 1). iColumns and iNewObject choose among the host's layouts of
        /// the dialog; this dialog has one.
        /// </summary>
        public int ShowCustomCharValues(int iGenoKey, int iObjectId, int iColumns, ref DataSet oDsValues, int iEditable,
            int iNewObject, bool bShowDialog, ref string sErr)
        {
            string[] sSql = { "*,SELECT D.FIELD_NAME, D.DATA_TYPE, D.LOV_TYPE, D.IS_MANDATORY, V.CHAR_VALUE FROM CUSTOM_PROPERTY_DEF D " +
                "LEFT JOIN CR_CUSTOM_PROPERTY V ON V.CHAR_FIELD = D.FIELD_NAME AND V.CR_ID = @p1 WHERE D.GENO_KEY = @p0 ORDER BY D.SEQ_NO" };
            DataSet oDs = null;
            int iRetVal = oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, iGenoKey, iObjectId);
            oDsValues = iRetVal == 1 ? oDs : new DataSet();
            if (iRetVal != 1)
                oDsValues.Tables.Add(new DataTable());
            DataTable oDt = oDsValues.Tables[0];
            if (bShowDialog && oDt.Rows.Count > 0)
            {
                using (Form oForm = new Form())
                {
                    oForm.Text = "Custom properties";
                    oForm.ClientSize = new Size(460, 280);
                    oForm.StartPosition = FormStartPosition.CenterScreen;
                    DataGridView grdValues = new DataGridView
                    {
                        DataSource = oDt, AllowUserToAddRows = false, Bounds = new Rectangle(10, 10, 440, 220),
                        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, ReadOnly = iEditable != 1
                    };
                    Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(375, 244, 75, 26) };
                    grdValues.DataBindingComplete += delegate
                    {
                        foreach (DataGridViewColumn oColumn in grdValues.Columns)
                        {
                            oColumn.Visible = oColumn.Name == "FIELD_NAME" || oColumn.Name == "CHAR_VALUE";
                            oColumn.ReadOnly = oColumn.Name != "CHAR_VALUE";
                        }
                    };
                    btnOK.Click += delegate { grdValues.EndEdit(); oForm.BindingContext[oDt].EndCurrentEdit(); };
                    oForm.Controls.AddRange(new Control[] { grdValues, btnOK });
                    oForm.AcceptButton = btnOK;
                    oForm.ShowDialog();
                }
            }
            return iRetVal;
        }

        /// <summary>0 where a mandatory property has no value (named in sErr), 1 otherwise.</summary>
        public int CheckMandatoryEntered(DataSet oDsValues, ref string sErr)
        {
            foreach (DataRow oRw in oDsValues.Tables[0].Rows)
            {
                if (oRw["IS_MANDATORY"].ToString() == "1" && oRw["CHAR_VALUE"].ToString().Trim().Length == 0)
                {
                    sErr = "Enter a value for " + oRw["FIELD_NAME"] + ".";
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>Checks the values stored with an existing CR, and tells the user what is missing.</summary>
        /// <returns>1 when every mandatory value is there, 0 when one is missing, -1 on a failure</returns>
        public int CheckMandatoryCustomProperties(int iCrId)
        {
            string sErr = string.Empty;
            DataSet oDs = null;
            string[] sSql = { "*,SELECT GENO_KEY FROM GENEALOGY WHERE OBJECT = @p0" };
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, (int)Shared.NucleusEnumerators.Nucleus_Objects.CHANGE_MANAGEMENT) != 1
                || oDs.Tables[0].Rows.Count == 0
                || ShowCustomCharValues(Convert.ToInt32(oDs.Tables[0].Rows[0]["GENO_KEY"]), iCrId, 3, ref oDs, 0, 0, false, ref sErr) != 1)
            {
                MessageBox.Show(sErr.Length > 0 ? sErr : "The change request genealogy is not defined.", oTools.ApplicationName,
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return -1;
            }
            if (CheckMandatoryEntered(oDs, ref sErr) == 0)
            {
                MessageBox.Show(WMsg.MsgManager.GetMessage("M_6390") + "\n" + sErr, oTools.ApplicationName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return 0;
            }
            return 1;
        }
    }
}
