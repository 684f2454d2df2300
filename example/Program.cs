/*
 * Exits 2 on a wrong argument count, 1 when the document can't take a CR or creation fails, and 0
 * after printing the new CR. The one Tools built from the login name is handed by ref to
 * CRPublicTools and also used directly for the two lookups, so both share its connection.
 */
using System;
using System.Data;
using DCRBL;
using CM = Shared.Enumerators.ChangeManagement;

// The host's part: signs a user in by name, asks whether a document can have a CR,
// creates one for it with a request and prints the new CR's id and reference number.
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Example.exe LOGIN_NAME DOCUMENT_ID");
            return 2;
        }
        // int.Parse throws on a non-numeric document id. iCrId and the statuses are passed by ref,
        // and the id printed at the end is whatever CreateNewDCR leaves in iCrId.
        int iDocId = int.Parse(args[1]), iCrId = -1;
        string sErr = string.Empty;
        Shared.Tools oTools = new Shared.Tools(args[0]);
        CRPublicTools oCR = new CRPublicTools(ref oTools);
        CM.EDCR_STATUS eCrStatus = CM.EDCR_STATUS.eUNKNOWN;
        CM.EDOC_STATUS eDocStatus = oCR.CanHaveChangeRequestForDocument(iDocId, ref iCrId, ref eCrStatus);
        Console.WriteLine("Document " + iDocId + ": " + eDocStatus);
        if (eDocStatus != CM.EDOC_STATUS.eCAN_ADD_DCR)
            return 1;

        DataSet oDs = null;
        oTools.GetData(oTools.Native, new[] { "*,SELECT INT_REV_NO FROM DOC_INFO WHERE IDOC_ID = @p0" }, ref oDs, ref sErr, iDocId);
        DataTable oDtReq = new DataTable();
        foreach (string sColumn in new[] { "OBJECT_ID", "OBJECT_TYPE", "INT_REV_NO", "DESC_OF_CHANGE_NEEDED", "REASON_FOR_CHANGE",
            "CAUSE_CODE", "PRIORITY", "REQUEST_REMARKS" })
            oDtReq.Columns.Add(sColumn);
        // OBJECT_TYPE 0 is Nucleus_Objects.DOCUMENT. The columns were added without types, so
        // every value here is stored as text.
        oDtReq.Rows.Add(iDocId, 0, oDs.Tables[0].Rows[0]["INT_REV_NO"], "Correct the title block", "Wrong title", 1, 1, "From the example");
        DataSet oDsReq = new DataSet();
        oDsReq.Tables.Add(oDtReq);

        // Only a return of 1 counts as success; for anything else the reason is read from sErr.
        if (oCR.CreateNewDCR(iDocId, CM.EDCR_ORIGINS.eOBJECT, ref eDocStatus, ref iCrId, oDsReq, 0, ref sErr, 0, "", false, null) != 1)
        {
            Console.WriteLine("Error: " + sErr);
            return 1;
        }
        oTools.GetData(oTools.Native, new[] { "*,SELECT CR_REF_NO FROM CR_MST WHERE CR_ID = @p0" }, ref oDs, ref sErr, iCrId);
        Console.WriteLine("CR " + iCrId + " created, reference number " + oDs.Tables[0].Rows[0]["CR_REF_NO"]);
        return 0;
    }
}
