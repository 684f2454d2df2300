using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using MsgEng = WMsg.MsgManager;
using SecurLib = Shared.NucleusEnumerators;

namespace DCRBL
{
    /// <summary>
    /// Most public methods report an outcome as an int or status enum, with text in a ref sErr or a
    /// dialog, instead of throwing. Every query, statement, transaction, message lookup and log
    /// write goes through the single tools object held in oTools, so an instance works only as long
    /// as that object and its connection are valid. Instance fields carry state between calls, so
    /// one instance should not serve two CR operations at the same time.
    /// </summary>
    public class CRPublicTools
    {
        #region Member Variables

        /// <summary>
        /// Assigned once in the constructor and then used by every GetData, ExecuteSQL,
        /// DBTransaction, GetMessage, WriteLog and ErrorLog call in this class. The helper objects
        /// created here (BOMTools, DocumentTools, CSecurity, cWorkFlow, NumberGen, MailTools and
        /// others) receive the same reference by ref, so they work on the same connection and
        /// transaction as this class.
        /// </summary>
        private Shared.Tools oTools;

        /// <summary>
        /// Backing field of bIsForFastTrack. CreateCR reads this field directly to set CR_MODE, and
        /// both CreateNewDCR overloads read it through the property in most of their branches. The
        /// CreateNewDCR parameter with the same name never writes to it, so the property has to be
        /// set before the call for fast-track behaviour to apply.
        /// </summary>
        private bool bForFastTrack = false;
        /// <summary>
        /// Replaced by a new cWorkFlow in each single-object CanHaveChangeRequest check just before
        /// HasWorkFlow is called, so it only refers to the helper used by the most recent check.
        /// </summary>
        private Workflow.cWorkFlow oWorkflow;
        /// <summary>
        /// Filled by NumberGen.Generate inside GenerateCRRefNo when CONFIG_CR turns auto-generation
        /// on. The first CreateNewDCR overload passes this field to Update_Status when the caller
        /// gave no reference number, and passes its own parameter of the same name otherwise.
        /// </summary>
        private DataSet oDsUpdateFlag;
        /// <summary>
        /// Created lazily by whichever rights-checking method first needs it, then reused for the
        /// life of the instance. Each use is guarded by a null test, so the order of method calls
        /// does not matter.
        /// </summary>
        private WSecurity.CSecurity oNewSecurity;
        /// <summary>
        /// Public table with one QUERY column. Each CreateNewDCR call replaces it with a fresh
        /// table. In fast track the first overload adds a DELETE for the CR_ROUTING_USERS rows it
        /// inserted, so callers must read the table after the call and before starting the next
        /// one.
        /// </summary>
        public DataTable oDtDelSqls = new DataTable();
        /// <summary>
        /// Holds the result of the latest security check. Every check method overwrites it, and its
        /// value carries no meaning between calls.
        /// </summary>
        private bool bRight = false;
        /// <summary>
        /// Personal folder linked to the CR through UpdateInPersonalFolder after creation or
        /// extension. The default is -1, and only values above 0 trigger the link, so 0 and
        /// negative values both mean no folder.
        /// </summary>
        private int iFolderID = -1;

        #endregion

        #region Properties
        /// <summary>
        /// Switches CreateNewDCR, CreateCR and the rights checks to fast-track behaviour. This
        /// covers extra rights checks, silent commit, header-sheet addition and queued DELETE
        /// statements.
        /// </summary>
        public bool bIsForFastTrack
        {
            set { bForFastTrack = value; }
            get { return bForFastTrack; }
        }

        /// <summary>
        /// Stays set across calls until reset, so a caller that sets it for one CreateNewDCR call
        /// must clear it before the next unrelated call.
        /// </summary>
        public int FolderID
        {
            set { iFolderID = value; }
            get { return iFolderID; }
        }

        #endregion

        #region Constructors and Distructors...

        /// <summary>
        /// Stores the tools reference passed in. Because the field holds the object reference,
        /// pointing the caller's variable at another object after construction does not change this
        /// instance.
        /// </summary>
        public CRPublicTools(ref Shared.Tools roToos)
            : base()
        {
            oTools = roToos;
        }

        #endregion

        #region Typed Dataset definition

        /// <summary>
        /// Table names of the DCR data set. GetObjectCRRaiseSecurity reads the sheets table by the
        /// literal DCR_SHEETS, which matches IDS_DCR_SHEETS.
        /// </summary>
        internal static class CTableNames
        {
            public const string IDS_DCR_DETAILS = "DCR_DETAILS";
            public const string IDS_DCR_SHEETS = "DCR_SHEETS";
            public const string IDS_DCR_REQUESTS = "DCR_REQUESTS";
            public const string IDS_DCR_DOCUMENTS = "DCR_DOCUMENTS";
        }

        #endregion

        #region Basic CR Operations...

        /// <summary>
        /// This function will create new DCR added to existing DCR as per Input.
        /// </summary>
        /// <param name="iObj_Id">Object ID</param>
        /// <param name="eDcrOrigin">Represents Origin of DCR</param>
        /// <param name="iDCR_ID">ID of the DCR if the iIsAddingToExistingDCR is 1 else this field can be left empty</param>
        /// <param name="oDsReq">Representes DCRs and nature of change Needed ,Cause code etc</param>
        /// <param name="iIsAddingToExistingDCR">Indicate whether new DCR have to be created or attaching new document to existing DCR(0 or 1),If this field is 1 then iDCR_ID is mandatory </param>
        /// <param name="iDCR_ID">Newly created DCR ID</param>
        /// <returns>0 for Sucess -1 for error and 2 For no DCR selected</returns>
        /// 
        public int CreateNewDCR(int iObj_Id, Shared.Enumerators.ChangeManagement.EDCR_ORIGINS eDcrOrigin, ref Shared.Enumerators.ChangeManagement.EDOC_STATUS eDocStat, ref int iDCR_ID, DataSet oDsReq, int iIsAddingToExistingDCR, ref string sErr, int iObjType, string sDCRRef_No, bool bForFastTrack, DataSet oDsUpdateFlag)
        {
            // Returns iRetVal1, which starts at -1 and becomes 1 once a CR has been created or
            // extended. The call checks mandatory custom properties, runs the type-specific
            // eligibility check and starts a transaction. It then takes one of three paths: add a
            // request to the CR the object already belongs to, attach the object to the CR given
            // in iDCR_ID, or create a new CR through CreateCR. The finally block commits when
            // iRefCreationStatus reached 1 and rolls back otherwise.
            int iRetVal = 0;
            // Holds the result of DBTransaction("B"). The finally block commits or rolls back only
            // when this is 1, so an early return made before the transaction starts leaves nothing
            // to close.
            int iTrnStarted = 0;
            Shared.Enumerators.ChangeManagement.EDCR_STATUS eDcrStatus = Shared.Enumerators.ChangeManagement.EDCR_STATUS.eUNKNOWN;
            int iRetVal1 = -1;
            // Set to 1 only on paths that should confirm success to the user. The finally block
            // then shows sCommitInfo after the commit. Fast-track creation never sets it, so it
            // commits without a dialog.
            int iDCRCreationStatus = -1;
            // Becomes 1 only when the main block finishes without an exception or early return.
            // Together with iTrnStarted it chooses commit or rollback, so every throw and every
            // return -1 after the transaction starts undoes the rows written so far.
            int iRefCreationStatus = 0;
            int iDCRID = -1;
            int iWfTeamId = 0;
            // Default text. Every path that sets iDCRCreationStatus to 1 replaces it first, so
            // this default is never shown as a success message.
            string sCommitInfo = "Creating New DCR failed...\n\n";
            string[] sSql;
            string[] sNonQryStrings = null;
            string[] strSqlArr = null;
            DataSet oDs = new DataSet();
            DataSet dsRequestId = null;
            string strCurDate = "";
            string sDcrRefNo = "";
            int iRevisionNo = 0;
            int iRequestId = -1;
            string strSQLGenKey = string.Empty;
            int iRefGenKey = 0;
            // Created up front because several branches use them: BOMTools for BOM genealogy
            // lookups and DocumentTools for the personal-folder link.
            Utilities.BOMTools oBomTools = new Utilities.BOMTools(ref oTools);
            Utilities.DocumentTools oDocTools = new Utilities.DocumentTools(ref oTools);
            DataSet dsRequests = null;
            DataRow oRw = null;
            int iObjectType = -1, iCategoryId = -1;
            // Reused for several result sets: first the CR genealogy lookup, then the three-query
            // attach lookup or the four-query create lookup. Code below indexes its tables 0 to 3
            // in the same order as the sSql array of whichever path ran.
            DataSet dsChkMand = new DataSet();
            try
            {
                // New-CR path only. The CR module's own custom properties, found through its
                // GENEALOGY GENO_KEY, must all be filled before a CR is created.
                // ShowCustomCharValues fills oDs, and CreateCR later receives oDs as the custom
                // property values of the new CR.
                if (iIsAddingToExistingDCR == 0)  //checked on adding object only to existing DCR
                {
                    dsChkMand = new DataSet();
                    sSql = new string[1];
                    int iGENOKeyRel = 0;
                    sSql[0] = "*,SELECT GENO_KEY FROM GENEALOGY WHERE OBJECT=" + ((int)SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT).ToString();
                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                    if ((iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS) && dsChkMand != null && dsChkMand.Tables.Count > 0 && dsChkMand.Tables[0].Rows.Count > 0)
                    {
                        int.TryParse(dsChkMand.Tables[0].Rows[0]["GENO_KEY"].ToString(), out iGENOKeyRel);
                        CustomProperties.Custom oCustom = new CustomProperties.Custom(ref oTools);
                        oCustom.ShowCustomCharValues(iGENOKeyRel, 0, 3, ref oDs, 1, 1, true, ref sErr);
                        // A result of 0 means a mandatory value is missing. The method returns -1
                        // here, before any transaction exists, so nothing needs rolling back.
                        if (oCustom.CheckMandatoryEntered(oDs, ref sErr) == 0)
                        {
                            MessageBox.Show(MsgEng.GetMessage("M_6390"), oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            iRetVal = -1;
                            return iRetVal;
                        }
                        iRetVal = 1;
                    }
                }
                // Reads the parameter bForFastTrack, not the instance flag. For a new CR this
                // overwrites iRetVal with 1 whatever the genealogy lookup returned, so only the
                // mandatory check above can stop that path. Attaching outside fast track validates
                // the existing CR with CheckMandatoryCustomProperties.
                if (bForFastTrack == true || iIsAddingToExistingDCR == 0)  //ignore checking in Fast track
                    iRetVal = 1;
                else
                    iRetVal = oTools.oIShowObj.CheckMandatoryCustomProperties(iDCR_ID);

                if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    sSql = new string[1];
                    // Each call gets its own delete list, so statements queued by an earlier call
                    // are dropped here. The column test that follows always finds a fresh table
                    // without the QUERY column.
                    oDtDelSqls = new DataTable();
                    if (oDtDelSqls != null)
                    {
                        if (!oDtDelSqls.Columns.Contains("QUERY"))
                        {
                            oDtDelSqls.Columns.Add("QUERY", typeof(string));
                            oDtDelSqls.AcceptChanges();
                        }
                    }

                    // Each CanHaveChangeRequest check shows its own dialog when it refuses, sets
                    // iDCRID and eDcrStatus from an open CR on the object's current revision, and
                    // returns its verdict in eDocStat. For any other object type eDocStat keeps
                    // the value the caller passed by ref, and iObjectType stays -1.
                    if (iObjType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                    {
                        eDocStat = CanHaveChangeRequestForDocument(iObj_Id, ref iDCRID, ref eDcrStatus);
                        iObjectType = (int)SecurLib.Nucleus_Objects.DOCUMENT;
                    }
                    else if (iObjType == (int)SecurLib.Nucleus_Objects.BOM_HEADER)
                    {
                        eDocStat = CanHaveChangeRequestForBOM(iObj_Id, ref iDCRID, ref eDcrStatus);
                        iObjectType = (int)SecurLib.Nucleus_Objects.BOM_HEADER;
                    }
                    else if (iObjType == (int)SecurLib.Nucleus_Objects.PART)
                    {
                        eDocStat = CanHaveChangeRequestForPart(iObj_Id, ref iDCRID, ref eDcrStatus);
                        iObjectType = (int)SecurLib.Nucleus_Objects.PART;
                    }
                    #region TransactBlockBegin
                    // The transaction begins before the verdict is acted on. The eSYSTEM_ERROR
                    // return just below therefore also goes through the rollback in finally, which
                    // does nothing harmful because nothing has been written yet.
                    iTrnStarted = oTools.DBTransaction("B", ref sErr);
                    #endregion TransactBlockBegn
                    // eSYSTEM_ERROR means the check has already explained the refusal in a dialog,
                    // so this return adds no message of its own.
                    if (eDocStat == Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR)
                    {
                        iRetVal1 = -1;
                        return iRetVal1;
                    }
                    else if (eDocStat == Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR && !bIsForFastTrack)
                    {
                        // Object already in an open CR, outside fast track. A work-in-progress CR
                        // blocks the request with an exception. An initiated or forwarded CR
                        // receives one more request row for this object, together with updated
                        // next-revision values.
                        if (eDcrStatus == Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS)
                        {
                            iRetVal1 = -1;
                            throw new Exception(oTools.GetMessage("This object have a Forwarded Change Request.\n\nSo you cannot create a new Change Request.", 305016));
                        }
                        else if (eDcrStatus == Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED
                            || eDcrStatus == Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED)
                        {
                            // The id of the CR the object already belongs to is returned to the
                            // caller, even if the request below is refused.
                            iDCR_ID = iDCRID;
                            // Only the first request row is used. An empty request table makes
                            // Rows[0] throw, and the catch turns that into sErr and a -1 result.
                            DataRow oDRW = oDsReq.Tables[0].Rows[0];   //only one Document can have alredy having a DCR
                            if (oDRW != null)
                            {
                                // The request must name the same CR that already holds the object.
                                // A different CR_ID is refused rather than opening a second CR on
                                // the same object. int.Parse throws if CR_ID is empty, which also
                                // ends in the catch.
                                if (int.Parse(oDRW["CR_ID"].ToString()) != iDCR_ID)
                                {
                                    throw new Exception(oTools.GetMessage("This object already have a Change Request.\n\nSo you cannot create a new Change Request.", 305016));
                                }
                                sSql = new string[1];
                                // Next request id is the highest REQUEST_ID across DCN_REQUEST_DET
                                // and CR_REQUEST_DET plus one, so both tables share one numbering.
                                // Example: maxima of 41 and 57 give 58. When both tables are
                                // empty, each MAX is NULL, the value reads as an empty string, and
                                // numbering starts at 1.
                                sSql[0] = "*, SELECT MAX(REQ_ID) AS REQ_ID FROM ((SELECT MAX(REQUEST_ID) AS REQ_ID FROM DCN_REQUEST_DET)  UNION (SELECT MAX(REQUEST_ID) AS REQ_ID FROM CR_REQUEST_DET)) MAX_TABLE ";
                                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsRequestId, ref sErr);
                                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                                    throw new Exception("Unable to fetch request number.");
                                if (dsRequestId != null && dsRequestId.Tables.Count > 0 && dsRequestId.Tables[0].Rows.Count > 0)
                                {
                                    if (dsRequestId.Tables[0].Rows[0]["REQ_ID"].ToString() != "")
                                        iRequestId = int.Parse(dsRequestId.Tables[0].Rows[0]["REQ_ID"].ToString()) + 1;
                                    else
                                        iRequestId = 1;
                                    sSql = new string[1];
                                    // Text fields pass through CompileSQL and are quoted.
                                    // REQUEST_STATUS, CAUSE_CODE and PRIORITY are inserted
                                    // unquoted, so they must hold numeric text. An empty value
                                    // there makes ExecuteSQL fail, and its sErr is thrown.
                                    sSql[0] = "INSERT INTO CR_REQUEST_DET(CR_ID," +
                                    "REQUEST_ID,REQUEST_BY,REQUEST_ON,LAST_EDITED_BY," +
                                    "LAST_EDITED_ON,DESC_OF_CHANGE_NEEDED," +
                                    "REASON_FOR_CHANGE,REQUEST_STATUS,CAUSE_CODE," +
                                    "PRIORITY,REQUEST_REMARKS,OBJECT_ID,OBJECT_TYPE)" +
                                    " VALUES(" + oDRW["CR_ID"].ToString() + "," + iRequestId + ",'" +
                                    oTools.CompileSQL(oDRW["REQUEST_BY"].ToString()) + "','" + oTools.CompileSQL(oDRW["REQUEST_ON"].ToString()) + "','" +
                                    oTools.CompileSQL(oDRW["LAST_EDITED_BY"].ToString()) + "','" + oTools.CompileSQL(oDRW["LAST_EDITED_ON"].ToString()) + "','" +
                                    oTools.CompileSQL(oDRW["DESC_OF_CHANGE_NEEDED"].ToString()) + "','" +
                                    oTools.CompileSQL(oDRW["REASON_FOR_CHANGE"].ToString()) + "'," + oDRW["REQUEST_STATUS"].ToString() + "," +
                                    oDRW["CAUSE_CODE"].ToString() + "," + oDRW["PRIORITY"].ToString() + ",'" +
                                    oTools.CompileSQL(oDRW["REQUEST_REMARKS"].ToString()) + "'," + iObj_Id + ","
                                    + iObjType + ")";
                                    // A failed insert throws its sErr. The transaction then rolls
                                    // back, which also removes nothing else because this is the
                                    // first write on this path.
                                    iRetVal = oTools.ExecuteSQL(oTools.Native, sSql, ref sNonQryStrings, ref sErr);
                                    if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                                    {
                                        throw new Exception(sErr);
                                    }
                                }
                                //Next Version Number.
                                if (UpdateNextRevDetails(iObj_Id, Convert.ToInt32(oDRW["CR_ID"].ToString()), oDsReq, ref sErr) <= 0)
                                    throw new Exception(sErr);
                            }
                            #region DocumentFromPrsnalFolder
                            // Objects that came from a personal folder link that folder to the CR
                            // they were already in. A negative result from UpdateInPersonalFolder
                            // throws and rolls back the request row added above.
                            if (FolderID > 0)
                            {
                                if (oDocTools.UpdateInPersonalFolder(FolderID, iDCRID, ref sErr) < 0)
                                {
                                    throw new Exception(sErr);
                                }
                            }
                            #endregion
                            // This text replaces the default and is shown after commit, because
                            // iDCRCreationStatus is set to 1 on the next line.
                            sCommitInfo = "New request added to an existing CR successfully";
                            iDCRCreationStatus = 1;
                        }
                        iRetVal1 = 1;
                    }
                    else
                    {
                        // Reached for objects that can take a CR and, in fast track, also for
                        // objects already in one. The type-specific block below only checks
                        // prerequisites and rights. A -1 left in iRetVal ends the call with a
                        // rollback before anything is written.
                        if (eDocStat == Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR || bIsForFastTrack)
                        {
                            //Continue if No WF else error code return in that fun
                            if (iObjectType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                            {
                                // Documents need no further prerequisite here.
                                // CanHaveChangeRequestForDocument has already checked status,
                                // workflow, check-out and open change notices.
                                iRetVal = 1;
                            }
                            else if (iObjectType == (int)SecurLib.Nucleus_Objects.BOM_HEADER)
                            {
                                // BOM: look up the GENO_KEY of the BOM's category, using the
                                // production category when BOM_CATEGORY_ID is 0 and the custom
                                // category otherwise. A BOM_HDR query result other than 1 throws.
                                // A failed category lookup returns -1, which rolls back.
                                int iGenoKey = -1;
                                sSql = new string[1];
                                sSql[0] = "*,Select BOM_CATEGORY_ID from BOM_HDR where BOM_ID=" + iObj_Id;
                                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsRequests, ref sErr);
                                if (iRetVal != 1)
                                    throw new Exception("Unable to fetch genokey details.");
                                // If BOM_HDR returns no row, the category lookup is skipped and
                                // control moves on to the rights and genealogy checks.
                                if (dsRequests != null && dsRequests.Tables.Count > 0 && dsRequests.Tables[0].Rows.Count > 0)
                                {
                                    if (Convert.ToInt32(dsRequests.Tables[0].Rows[0]["BOM_CATEGORY_ID"].ToString()) == 0)
                                    {
                                        if (oBomTools.GetBOMCategoryGenoKey(ref iGenoKey, WBizLogics.CEnum.BOMCategory.Production,
                                            ref sErr) == WBizLogics.CEnum.ReturnCodes.FAILURE)
                                        {
                                            // Returning here leaves iRefCreationStatus at 0, so
                                            // finally rolls back, and sErr carries the BOMTools
                                            // message.
                                            return iRetVal = -1;
                                        }
                                    }
                                    else
                                    {
                                        if (oBomTools.GetBOMCategoryGenoKey(ref iGenoKey, WBizLogics.CEnum.BOMCategory.Custom,
                                            ref sErr) == WBizLogics.CEnum.ReturnCodes.FAILURE)
                                        {
                                            return iRetVal = -1;
                                        }
                                    }
                                }

                                dsRequests = null;
                                // Fast track needs UPDATE rights on the BOM itself. Without them
                                // iRetVal becomes -1. If the security helper produced text, that
                                // text is thrown, otherwise the -1 is caught by the test after
                                // this block.
                                if (bIsForFastTrack)
                                {
                                    bRight = false;
                                    if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                                    bRight = oNewSecurity.SM_CheckSecurity
                                        (SecurLib.Nucleus_Objects.BOM_HEADER, iObj_Id,
                                        oTools.LoginName, WSecurity.CSecurity.SecurityAccess.UPDATE, ref sErr);
                                    if (bRight == false)
                                    {
                                        iRetVal = -1;
                                        iDCRCreationStatus = -1;
                                        if (sErr.Length > 0)
                                        {
                                            throw new Exception(sErr);
                                        }
                                    }
                                    else
                                        iRetVal = 1;
                                }
                                else
                                {
                                    iRetVal = 1;
                                }
                                // Clears sErr so the genealogy lookup starts without leftover
                                // security text.
                                sErr = string.Empty;
                                // The BOM's part genealogy key must be readable in every mode, and
                                // a failed lookup throws. In fast track the user also needs MANAGE
                                // rights on that part genealogy, checked the same way as the
                                // UPDATE right above.
                                if ((oBomTools.GetPartGenokeyByBOM(iObj_Id, ref iRefGenKey, ref strSQLGenKey, ref sErr) == WBizLogics.CEnum.ReturnCodes.SUCCESS))
                                {
                                    iRetVal = -1;
                                    if (bIsForFastTrack)
                                    {
                                        bRight = false;
                                        if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                                        bRight = oNewSecurity.SM_CheckGenealogySecurity
                                            (SecurLib.Nucleus_Objects.PART, iRefGenKey,
                                            oTools.LoginName, WSecurity.CSecurity.SecurityAccess.MANAGE, ref sErr);
                                        if (bRight == false)
                                        {
                                            iDCRCreationStatus = -1;
                                            iRetVal = -1;
                                            if (sErr.Length > 0)
                                            {
                                                throw new Exception(sErr);
                                            }
                                        }
                                        else
                                            iRetVal = 1;
                                    }
                                    else
                                    {
                                        iRetVal = 1;
                                    }
                                }
                                else
                                {
                                    iDCRCreationStatus = -1;
                                    iRetVal = -1;
                                    throw new Exception("Failed to read Part Genealogy.");
                                }
                            }
                            else if (iObjectType == (int)SecurLib.Nucleus_Objects.PART)
                            {
                                // Part: its GENO_KEY must be at least 1, or the call throws. A
                                // missing row, an empty value and non-numeric text all leave the
                                // key at -1 or 0. Fast track also requires APPROVE rights on the
                                // part itself.
                                int iGenoKey = -1;
                                sSql = new string[1];
                                sSql[0] = "*,Select GENO_KEY from PART_MASTER where PART_ID=" + iObj_Id;
                                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsRequests, ref sErr);
                                if (iRetVal != 1)
                                    throw new Exception("Unable to fetch genokey details.");
                                if (dsRequests != null && dsRequests.Tables.Count > 0 && dsRequests.Tables[0].Rows.Count > 0)
                                {
                                    int.TryParse(dsRequests.Tables[0].Rows[0]["GENO_KEY"].ToString(), out iGenoKey);
                                }
                                if (iGenoKey < 1)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception("Failed to read Part Genealogy.");
                                }

                                if (bIsForFastTrack)
                                {
                                    bRight = false;
                                    if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                                    bRight = oNewSecurity.SM_CheckSecurity
                                        (SecurLib.Nucleus_Objects.PART, iObj_Id,
                                        oTools.LoginName, WSecurity.CSecurity.SecurityAccess.APPROVE, ref sErr);
                                    if (bRight == false)
                                    {
                                        iDCRCreationStatus = -1;
                                        iRetVal = -1;
                                        if (sErr.Length > 0)
                                        {
                                            throw new Exception(sErr);
                                        }
                                    }
                                    else
                                        iRetVal = 1;

                                    if (iRetVal == 0)
                                    {
                                        iRetVal = -1;
                                    }
                                }
                                else
                                {
                                    iRetVal = 1;
                                }
                            }
                            // A denied right with no message text ends here instead of at a throw.
                            // It still returns -1, and the finally block rolls back.
                            if (iRetVal == -1)
                                return iRetVal;

                            // Outside fast track a CR can not start from the workspace origin. The
                            // exception rolls back and its text is returned in sErr.
                            if (!bIsForFastTrack)
                            {
                                if (eDcrOrigin == Shared.Enumerators.ChangeManagement.EDCR_ORIGINS.eWORKSPACE)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(oTools.GetMessage("You cannot create a new CR from workspace", 305111));
                                }
                            }

                            // Attach path: the object joins the CR the caller named. The three
                            // queries return the CR's reference number, the object's current
                            // internal revision with the team of its workflow run, and every user
                            // its workflow has routed to. The tables of dsChkMand follow that
                            // order.
                            if (iIsAddingToExistingDCR == 1)   //Attach Document object to existing DCR object
                            {
                                iDCRID = iDCR_ID;

                                if (iObjType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                                {
                                    sSql = new string[3];
                                    sSql[0] = "*,SELECT     CR_REF_NO  FROM CR_MST WHERE CR_ID = " + iDCRID;
                                    sSql[1] = "*,SELECT INT_REV_NO as REVISION_NO, WF_TEAM_ID FROM DOC_INFO DI " +
                                                    " LEFT JOIN WF_RUN WF ON WF.OBJECT_TYPE = 'DOC' AND WF.OBJECT_ID = DI.IDOC_ID " +
                                                    " WHERE IDOC_ID=" + iObj_Id;
                                    sSql[2] = "*, SELECT DISTINCT RH.SENT_TO FROM WF_RUN WR " +
                                        " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                        " WHERE WR.OBJECT_TYPE = 'DOC' AND WR.OBJECT_ID = " + iObj_Id;
                                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                                }
                                else if (iObjType == (int)SecurLib.Nucleus_Objects.BOM_HEADER)
                                {
                                    sSql = new string[3];
                                    sSql[0] = "*,SELECT     CR_REF_NO  FROM CR_MST WHERE CR_ID = " + iDCRID;
                                    sSql[1] = "*,SELECT INT_REV_NO as REVISION_NO, WF_TEAM_ID FROM BOM_HDR BH " +
                                        " LEFT JOIN WF_RUN WF ON WF.OBJECT_TYPE = 'BOM' AND WF.OBJECT_ID = BH.BOM_ID " +
                                        " WHERE BOM_ID=" + iObj_Id;
                                    sSql[2] = "*, SELECT DISTINCT RH.SENT_TO FROM WF_RUN WR " +
                                        " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                        " WHERE WR.OBJECT_TYPE = 'BOM' AND WR.OBJECT_ID = " + iObj_Id;
                                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                                }
                                else if (iObjType == (int)SecurLib.Nucleus_Objects.PART)
                                {
                                    sSql = new string[3];
                                    sSql[0] = "*,SELECT     CR_REF_NO  FROM CR_MST WHERE CR_ID = " + iDCRID;
                                    sSql[1] = "*,SELECT INT_REV_NO as REVISION_NO, WF_TEAM_ID FROM PART_MASTER PM " +
                                        " LEFT JOIN WF_RUN WF ON WF.OBJECT_TYPE = 'PRT' AND WF.OBJECT_ID = PM.PART_ID " +
                                        " WHERE PART_ID=" + iObj_Id;
                                    sSql[2] = "*, SELECT DISTINCT RH.SENT_TO FROM WF_RUN WR " +
                                        " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                        " WHERE WR.OBJECT_TYPE = 'PRT' AND WR.OBJECT_ID = " + iObj_Id;
                                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                                }
                                // Both the object and the CR must resolve. A GetData result of -1
                                // or a null data set throws, and CR_MST must return exactly one
                                // row for the given CR id.
                                if (iRetVal == -1 || dsChkMand == null)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(oTools.GetMessage("Retriving object details failed.\n\n", 305113));
                                }
                                if (dsChkMand.Tables[0].Rows.Count <= 0 || dsChkMand.Tables[0].Rows.Count != 1)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(oTools.GetMessage("Retriving object details failed.\n\n", 305114));
                                }
                                if (oTools.GetDate(ref strCurDate, ref sErr) == -1)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(sErr);
                                }
                                // WF_TEAM_ID comes through a LEFT JOIN, so an object with no
                                // workflow run gives an empty value and iWfTeamId stays 0. If the
                                // object has several workflow runs, the join returns several rows
                                // and the first one is used.
                                if (dsChkMand.Tables[1].Rows[0]["WF_TEAM_ID"] != null && dsChkMand.Tables[1].Rows[0]["WF_TEAM_ID"].ToString() != "")
                                {
                                    iWfTeamId = int.Parse(dsChkMand.Tables[1].Rows[0]["WF_TEAM_ID"].ToString());
                                }
                                //Generation of CR Ref No is mandatory in the CC Config. so no need to check Auto Config here.
                                if (sDCRRef_No == "")
                                {
                                    // With no reference number from the caller, one is generated
                                    // here as well. An empty result means generation failed and
                                    // the call throws.
                                    GenerateCRRefNo(ref sDcrRefNo);
                                    if (sDcrRefNo == "")
                                        throw new Exception("Failed to generate CR Ref No.");
                                }
                                else
                                    sDcrRefNo = sDCRRef_No;
                                // The internal revision read now is stored in CR_OBJECTS, which
                                // ties the CR to the revision the object had when it was attached.
                                // int.Parse throws if the revision is empty.
                                iRevisionNo = int.Parse(dsChkMand.Tables[1].Rows[0]["REVISION_NO"].ToString());

                                if (iIsAddingToExistingDCR == 1)
                                {
                                    sSql = new string[1];
                                    sSql[0] = " INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO, WF_TEAM_ID) VALUES (" +
                                                        iDCRID + "," + iObj_Id + "," + iObjectType + "," + iRevisionNo + "," + iWfTeamId + ")";
                                    // Only -1 counts as failure for this insert. Any other result
                                    // continues to the next-revision update.
                                    iRetVal = oTools.ExecuteSQL(oTools.Native, sSql, ref sNonQryStrings, ref sErr);
                                    if (iRetVal == -1)
                                        throw new Exception(sErr);
                                }
                                //Get the Next Versions
                                if (UpdateNextRevDetails(iObj_Id, iDCRID, oDsReq, ref sErr) <= 0)
                                    throw new Exception(sErr);
                                // With no workflow team, every distinct user in the object's
                                // workflow routing history is copied into CR_ROUTING_USERS for
                                // this CR, one INSERT each in a single ExecuteSQL call. Example:
                                // routing entries for users A, B and A give two rows. An empty
                                // history inserts nothing.
                                if (iWfTeamId == 0)
                                {
                                    if (dsChkMand.Tables[2].Rows.Count > 0)
                                    {
                                        sNonQryStrings = new string[dsChkMand.Tables[2].Rows.Count];
                                        for (int iInd = 0; iInd < dsChkMand.Tables[2].Rows.Count; iInd++)
                                        {
                                            sNonQryStrings[iInd] = "INSERT INTO CR_ROUTING_USERS(CR_ID, OBJECT_ID, OBJECT_TYPE, LOGIN_NAME) "
                                                + "VALUES (" + iDCRID + "," + iObj_Id + "," + iObjectType + ",'"
                                                + oTools.CompileSQL(dsChkMand.Tables[2].Rows[iInd]["SENT_TO"].ToString()) + "')";
                                        }
                                        iRetVal = oTools.ExecuteSQL(oTools.Native, sNonQryStrings, ref strSqlArr, ref sErr);
                                        if (iRetVal == -1)
                                            throw new Exception(sErr);
                                        // In fast track a matching DELETE is queued in oDtDelSqls.
                                        // It deletes by CR_ID alone, so it covers the routing rows
                                        // of every object in that CR, not only this one.
                                        if (bIsForFastTrack)
                                        {
                                            oRw = oDtDelSqls.NewRow();
                                            oRw["QUERY"] = " DELETE from CR_ROUTING_USERS where CR_ID=" + iDCRID;
                                            oDtDelSqls.Rows.Add(oRw);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // New-CR path, four queries: the login's CR count plus one, the
                                // object's revision and workflow team, its workflow recipients,
                                // and the first CR category. Table indexes below follow this
                                // order, the same as the attach path with a category table added.
                                if (iObjType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                                {
                                    sSql = new string[4];
                                    sSql[0] = "*,SELECT     COUNT(*) + 1 AS NEXT_DCR_REN_NO " +
                                        " FROM CR_MST WHERE RAISED_BY = '" + oTools.CompileSQL(oTools.LoginName) + "'";
                                    sSql[1] = "*,SELECT INT_REV_NO as REVISION_NO, WF_TEAM_ID FROM DOC_INFO DI " +
                                                " LEFT JOIN WF_RUN WF ON WF.OBJECT_TYPE = 'DOC' AND WF.OBJECT_ID = DI.IDOC_ID " +
                                                " WHERE IDOC_ID=" + iObj_Id;
                                    sSql[2] = "*, SELECT DISTINCT RH.SENT_TO FROM WF_RUN WR " +
                                        " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                        " WHERE WR.OBJECT_TYPE = 'DOC' AND WR.OBJECT_ID = " + iObj_Id;
                                    sSql[3] = "*,Select TOP 1 CATEGORY_ID from CR_CATEGORY_MSTR";
                                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                                }
                                else if (iObjType == (int)SecurLib.Nucleus_Objects.BOM_HEADER)
                                {
                                    sSql = new string[4];
                                    sSql[0] = "*,SELECT     COUNT(*) + 1 AS NEXT_DCR_REN_NO " +
                                        " FROM CR_MST WHERE RAISED_BY = '" + oTools.CompileSQL(oTools.LoginName) + "'";
                                    sSql[1] = "*,SELECT INT_REV_NO as REVISION_NO, WF_TEAM_ID FROM BOM_HDR BH " +
                                        " LEFT JOIN WF_RUN WF ON WF.OBJECT_TYPE = 'BOM' AND WF.OBJECT_ID = BH.BOM_ID " +
                                        " WHERE BOM_ID=" + iObj_Id;
                                    sSql[2] = "*, SELECT DISTINCT RH.SENT_TO FROM WF_RUN WR " +
                                    " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                    " WHERE WR.OBJECT_TYPE = 'BOM' AND WR.OBJECT_ID = " + iObj_Id;
                                    sSql[3] = "*,Select TOP 1 CATEGORY_ID from CR_CATEGORY_MSTR";
                                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                                }
                                else if (iObjType == (int)SecurLib.Nucleus_Objects.PART)
                                {
                                    sSql = new string[4];
                                    sSql[0] = "*,SELECT     COUNT(*) + 1 AS NEXT_DCR_REN_NO " +
                                        " FROM CR_MST WHERE RAISED_BY = '" + oTools.CompileSQL(oTools.LoginName) + "'";
                                    sSql[1] = "*,SELECT INT_REV_NO as REVISION_NO, WF_TEAM_ID FROM PART_MASTER PM " +
                                        " LEFT JOIN WF_RUN WF ON WF.OBJECT_TYPE = 'PRT' AND WF.OBJECT_ID = PM.PART_ID " +
                                        " WHERE PART_ID=" + iObj_Id;
                                    sSql[2] = "*, SELECT DISTINCT RH.SENT_TO FROM WF_RUN WR " +
                                        " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                        " WHERE WR.OBJECT_TYPE = 'PRT' AND WR.OBJECT_ID = " + iObj_Id;
                                    sSql[3] = "*,Select TOP 1 CATEGORY_ID from CR_CATEGORY_MSTR";
                                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsChkMand, ref sErr);
                                }

                                // A GetData result of -1 or a null data set stops the call before
                                // any table is indexed, so the positional reads below can rely on
                                // the tables existing.
                                if (iRetVal == -1 || dsChkMand == null)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(oTools.GetMessage("Generating CR reference number failed.\n\n", 305113));
                                }
                                // COUNT returns a single row whenever the query runs, so this
                                // mainly guards against an empty or altered result set.
                                if (dsChkMand.Tables[0].Rows.Count <= 0 || dsChkMand.Tables[0].Rows.Count != 1)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(oTools.GetMessage("Generating CR reference number failed.\n\n", 305114));
                                }
                                // A CR needs a category, so the call throws when CR_CATEGORY_MSTR
                                // is empty. TOP 1 without ORDER BY means the new CR gets whichever
                                // category row the database returns first.
                                if (dsChkMand.Tables[3].Rows.Count <= 0 || dsChkMand.Tables[3].Rows.Count != 1)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(oTools.GetMessage("Please define the CR category before creating CR.\n\n", 305114));
                                }
                                if (oTools.GetDate(ref strCurDate, ref sErr) == -1)
                                {
                                    iDCRCreationStatus = -1;
                                    throw new Exception(sErr);
                                }
                                // Same LEFT JOIN rule as the attach path: no workflow run leaves
                                // iWfTeamId at 0, and with several runs the first row wins.
                                if (dsChkMand.Tables[1].Rows[0]["WF_TEAM_ID"] != null && dsChkMand.Tables[1].Rows[0]["WF_TEAM_ID"].ToString() != "")
                                {
                                    iWfTeamId = int.Parse(dsChkMand.Tables[1].Rows[0]["WF_TEAM_ID"].ToString());
                                }

                                //Generation of CR Ref No is mandatory in the CC Config. so no need to check Auto Config here.
                                if (sDCRRef_No == "")
                                {
                                    // Generation also fills oDsUpdateFlag when NumberGen is used,
                                    // which Update_Status receives further down.
                                    GenerateCRRefNo(ref sDcrRefNo);
                                    if (sDcrRefNo == "")
                                        throw new Exception("Failed to generate CR Ref No.");
                                }
                                else
                                    sDcrRefNo = sDCRRef_No;
                                // int.Parse throws when the object has no internal revision, and
                                // the catch returns -1 with a rollback.
                                iRevisionNo = int.Parse(dsChkMand.Tables[1].Rows[0]["REVISION_NO"].ToString());

                                //Check here if there exists an open CR with same object
                                sSql = new string[1];
                                DataSet dsOpenCR = new DataSet();
                                int iOpenCR = 0;
                                sSql[0] = "*,SELECT COUNT(*) CNT FROM CR_OBJECTS CO INNER JOIN CR_MST CR ON CR.CR_ID=CO.CR_ID " +
                                    " WHERE (CR.STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED +
                                    " OR CR.STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED +
                                    " OR CR.STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS +
                                    ") AND CO.OBJECT_ID=" + iObj_Id + " AND CO.OBJECT_TYPE=" + iObjectType + " AND CO.INT_REV_NO=" + iRevisionNo;
                                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsOpenCR, ref sErr);
                                if (iRetVal == 1)
                                {
                                    if (dsOpenCR.Tables.Count > 0 && dsOpenCR.Tables[0].Rows.Count > 0)
                                    {
                                        int.TryParse(dsOpenCR.Tables[0].Rows[0]["CNT"].ToString(), out iOpenCR);
                                        if (iOpenCR > 0)
                                        {
                                            throw new Exception("This object already have active Change Request");
                                        }
                                    }
                                }
                                sErr = string.Empty;
                                // VarifyRef_No may replace sDcrRefNo with the next free
                                // LoginName_nnnnnn value when the number is already taken. When it
                                // fails without text, the M_6253 message is used so sErr is never
                                // blank.
                                if (VarifyRef_No(ref sDcrRefNo, ref sErr) != 1)
                                {
                                    if (sErr.Trim().Length == 0)
                                        sErr = MsgEng.GetMessage("M_6253");
                                    throw new Exception(sErr);
                                }

                                // A non-numeric CATEGORY_ID becomes 0 through TryParse and is
                                // passed on as such.
                                int.TryParse(dsChkMand.Tables[3].Rows[0]["CATEGORY_ID"].ToString(), out iCategoryId);
                                // CreateCR reads the reference number from the first request row,
                                // so the column is added to the caller's table when missing and
                                // then filled. This changes the caller's data set.
                                if (!oDsReq.Tables[0].Columns.Contains("CR_REF_NO")) oDsReq.Tables[0].Columns.Add("CR_REF_NO");
                                oDsReq.Tables[0].Rows[0]["CR_REF_NO"] = sDcrRefNo;
                                // CreateCR builds the CR, its object rows and its request rows
                                // from oDsReq, and its custom values from oDs. It returns the new
                                // id through iDCRID. Only -1 is treated as failure here.
                                iRetVal = CreateCR(iObjType, ref iDCRID, iCategoryId, oDsReq, oDs, ref sErr);

                                if (iRetVal == -1)
                                    throw new Exception(sErr);

                                // Personal-folder objects are linked to the new CR. A negative
                                // result throws and rolls back the CR created just above.
                                if (FolderID > 0)
                                {
                                    if (oDocTools.UpdateInPersonalFolder(FolderID, iDCRID, ref sErr) < 0)
                                    {
                                        throw new Exception(sErr);
                                    }
                                }

                                //Get the Next Versions
                                if (UpdateNextRevDetails(iObj_Id, iDCRID, oDsReq, ref sErr) <= 0)
                                    throw new Exception(sErr);

                                #region activity_log
                                oTools.WriteLog(Shared.Enumerators.LogOperations.NEW, Shared.Enumerators.Objects.CR,
                                    iDCRID, 0, 0, "New Change request created", ref sErr);

                                #endregion

                                NumberGenerator.NumberGen oNumGenObj = new NumberGenerator.NumberGen(ref oTools);
                                // When the caller passed no reference number, the NumberGen flags
                                // filled by GenerateCRRefNo are used. Otherwise the caller's
                                // oDsUpdateFlag is passed.
                                iRetVal = oNumGenObj.Update_Status(sDCRRef_No == "" ? this.oDsUpdateFlag : oDsUpdateFlag);

                                // Same routing-user copy as in the attach path, now for the CR
                                // that was just created.
                                if (iWfTeamId == 0)
                                {
                                    if (dsChkMand.Tables[2].Rows.Count > 0)
                                    {
                                        sNonQryStrings = new string[dsChkMand.Tables[2].Rows.Count];
                                        for (int iInd = 0; iInd < dsChkMand.Tables[2].Rows.Count; iInd++)
                                        {
                                            sNonQryStrings[iInd] = "INSERT INTO CR_ROUTING_USERS(CR_ID, OBJECT_ID, OBJECT_TYPE, LOGIN_NAME) "
                                                + "VALUES (" + iDCRID + "," + iObj_Id + "," + iObjectType + ",'"
                                                + oTools.CompileSQL(dsChkMand.Tables[2].Rows[iInd]["SENT_TO"].ToString()) + "')";
                                        }
                                        iRetVal = oTools.ExecuteSQL(oTools.Native, sNonQryStrings, ref strSqlArr, ref sErr);
                                        if (iRetVal == -1)
                                            throw new Exception(sErr);
                                        if (bIsForFastTrack)
                                        {
                                            oRw = oDtDelSqls.NewRow();
                                            oRw["QUERY"] = " DELETE from CR_ROUTING_USERS where CR_ID=" + iDCRID;
                                            oDtDelSqls.Rows.Add(oRw);
                                        }
                                    }
                                }
                            }
                            //Now we have the iDCRID by any of the above block.
                            //Save CR Request.
                            oRw = oDsReq.Tables[0].Rows[0];   //only one Document can have alredy having a DCR
                            // The request id is computed on both paths, but the request detail row
                            // is written here only when attaching. For a new CR, CreateCR has
                            // already sent the requests to the gateway in INPUT_CR_REQUESTS.
                            if (oRw != null)
                            {

                                sSql = new string[1];
                                sSql[0] = "*, SELECT MAX(REQ_ID) AS REQ_ID FROM ((SELECT MAX(REQUEST_ID) AS REQ_ID FROM DCN_REQUEST_DET)  UNION (SELECT MAX(REQUEST_ID) AS REQ_ID FROM CR_REQUEST_DET)) MAX_TABLE ";
                                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsRequestId, ref sErr);
                                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                                    throw new Exception("Unable to fetch request number.");
                                if (dsRequestId != null && dsRequestId.Tables.Count > 0 && dsRequestId.Tables[0].Rows.Count > 0)
                                {
                                    if (dsRequestId.Tables[0].Rows[0]["REQ_ID"].ToString() != "")
                                        iRequestId = int.Parse(dsRequestId.Tables[0].Rows[0]["REQ_ID"].ToString()) + 1;
                                    else
                                        iRequestId = 1;
                                    if (iIsAddingToExistingDCR == 1)
                                    {
                                        sSql = new string[1];
                                        sSql[0] = "INSERT INTO CR_REQUEST_DET(CR_ID," +
                                        "REQUEST_ID,REQUEST_BY,REQUEST_ON,LAST_EDITED_BY," +
                                        "LAST_EDITED_ON,DESC_OF_CHANGE_NEEDED," +
                                        "REASON_FOR_CHANGE,REQUEST_STATUS,CAUSE_CODE," +
                                        "PRIORITY,REQUEST_REMARKS,OBJECT_ID,OBJECT_TYPE)" +
                                        " VALUES(" + iDCRID + "," + iRequestId + ",'" +
                                        oTools.CompileSQL(oRw["REQUEST_BY"].ToString()) + "','" + oTools.CompileSQL(oRw["REQUEST_ON"].ToString()) + "','" +
                                        oTools.CompileSQL(oRw["LAST_EDITED_BY"].ToString()) + "','" + oTools.CompileSQL(oRw["LAST_EDITED_ON"].ToString()) + "','" +
                                        oTools.CompileSQL(oRw["DESC_OF_CHANGE_NEEDED"].ToString()) + "','" +
                                        oTools.CompileSQL(oRw["REASON_FOR_CHANGE"].ToString()) + "'," + oRw["REQUEST_STATUS"].ToString() + "," +
                                        oRw["CAUSE_CODE"].ToString() + "," + oRw["PRIORITY"].ToString() + ",'" +
                                        oTools.CompileSQL(oRw["REQUEST_REMARKS"].ToString()) + "'," + iObj_Id + ","
                                        + iObjectType + ")";
                                        iRetVal = oTools.ExecuteSQL(oTools.Native, sSql, ref sNonQryStrings, ref sErr);
                                        if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                                            throw new Exception(sErr);
                                    }
                                }
                                // Documents may pull linked released parts into the same CR. A -1
                                // from AutoCreatePartObject does not stop this call: the CR is
                                // committed together with whatever part rows were written before
                                // the refusal.
                                if (iObjectType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                                {
                                    //UpdateRefObj
                                    AutoCreatePartObject(oRw, iObj_Id, iDCRID);
                                }
                            }
                            #region DocumentFromPrsnalFolder
                            // Fast track leaves iDCRCreationStatus at -1, so the commit happens
                            // without a confirmation dialog.
                            if (bIsForFastTrack == false)
                            {
                                if (iIsAddingToExistingDCR == 1)
                                {
                                    iDCRCreationStatus = 1;
                                    sCommitInfo = "Selected object added to an existing CR successfully";
                                }
                                else
                                {
                                    iDCRCreationStatus = 1;
                                    sCommitInfo = "New open CR created successfully";
                                }
                            }
                            iRetVal1 = 1;
                            // Returns the CR id from whichever path ran. For the attach path this
                            // is the caller's own id.
                            iDCR_ID = iDCRID;
                            #endregion
                        }
                    }

                    // From here the finally block commits. That also happens when iRetVal1 is
                    // still -1 because neither branch above applied to the verdict.
                    iRefCreationStatus = 1;
                    return iRetVal1;
                }
                // Reached only when the mandatory-property check did not return success. No
                // transaction was started, and iRetVal1 is still -1.
                sErr = string.Empty;
                return iRetVal1;
            }
            catch (Exception oEx)
            {
                // Exceptions, including the deliberate throws above, become sErr.
                // iRefCreationStatus is still 0, so the transaction is rolled back in finally.
                sErr = oEx.Message;
                return iRetVal1;
            }
            finally
            {
                // A commit shows sCommitInfo only when a user-facing path set iDCRCreationStatus.
                // A rollback shows nothing here, and the caller reports sErr.
                if ((iTrnStarted == 1) && (iRefCreationStatus == 1))
                {
                    iRetVal = oTools.DBTransaction("C", ref sErr);
                    #region ShowCommitInfor
                    if (iDCRCreationStatus == 1)
                    {
                        MessageBox.Show(oTools.GetMessage(sCommitInfo, 305119, false), oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    #endregion ShowCommitInfor

                }
                else if ((iTrnStarted == 1) && (iRefCreationStatus == 0))
                {
                    iRetVal = oTools.DBTransaction("R", ref sErr);
                }
                // The text of message M_7129 is not passed back as an error: when sErr equals it,
                // sErr is cleared before returning.
                if (sErr == MsgEng.GetMessage("M_7129"))
                    sErr = "";
                // These two steps run on every exit, including early returns made before the
                // transaction began.
                oTools.Msg();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// This function will veryfy Entered ref_field_name by user.
        /// </summary>
        /// <param name="sDcrRefNo">DCR Ref no</param>
        /// <param name="sErr">Error message</param>	
        /// <returns>Returns 1 if sucess else -1</returns>
        private int VarifyRef_No(ref string sDcrRefNo, ref string sErr)
        {
            // Returns 1 when sDcrRefNo is usable, possibly after rewriting it, and -1 otherwise.
            // Two queries run together: the CONFIG_CR auto-generation flag, and how many CRs
            // already use this reference number.
            string[] strSQL = new string[2];
            int iRetVal = 0;
            DataSet oDsDcrRefNo = new DataSet();
            int iDCRCount = 0;
            int iAutogeneration = 0;
            string sAddString = string.Empty;
            int iExtractedVal = 0;

            try
            {
                strSQL[0] = "*, SELECT CR_REFNO_AUTO_GEN FROM CONFIG_CR ";
                strSQL[1] = "*, Select count(*) CNT from CR_MST where CR_REF_NO='" + oTools.CompileSQL(sDcrRefNo ?? string.Empty) + "'";
                iRetVal = oTools.GetData(oTools.Native, strSQL, ref oDsDcrRefNo, ref sErr);
                if (iRetVal == 1)
                {
                    if (oDsDcrRefNo != null && oDsDcrRefNo.Tables.Count > 0 && oDsDcrRefNo.Tables[0].Rows.Count > 0)
                    {
                        int.TryParse(oDsDcrRefNo.Tables[0].Rows[0]["CR_REFNO_AUTO_GEN"].ToString(), out iAutogeneration);
                    }
                    else
                    {
                        // No CONFIG_CR row is treated as a configuration error, and the number is
                        // refused.
                        sErr = MsgEng.GetMessage("M_6115");
                        return -1;
                    }
                    // A count of 0 means the number is free and is accepted as it stands.
                    if (oDsDcrRefNo.Tables[1].Rows.Count > 0)
                    {
                        int.TryParse(oDsDcrRefNo.Tables[1].Rows[0]["CNT"].ToString(), out iDCRCount);
                        if (iDCRCount > 0)
                        {
                            if (iAutogeneration == 1)
                            {
                                sErr = MsgEng.GetMessage("M_6253");
                                return -1;
                            }
                            // Takes the last six characters as the serial. The start index comes
                            // from the trimmed length, but Substring applies to the untrimmed
                            // string. A value shorter than six characters makes Substring throw,
                            // and the catch returns -1.
                            sAddString = sDcrRefNo.Substring((sDcrRefNo.Trim().Length - 6), 6);

                            int.TryParse(sAddString, out iExtractedVal);

                            // A tail that is not numeric, or that parses to 0, can not be
                            // incremented, so the number is rejected.
                            if (iExtractedVal == 0)
                            {
                                sErr = MsgEng.GetMessage("M_6253");
                                return -1;
                            }
                            // Next candidate is the serial plus one, zero-padded to six digits,
                            // with the current login as prefix whatever the old prefix was.
                            // Example: L_000042 taken gives L_000043, and the recursive call below
                            // checks that value and keeps stepping until it finds a free number.
                            iExtractedVal++;
                            sAddString = iExtractedVal.ToString();
                            // PadLeft does nothing once the serial reaches seven digits. L_999999
                            // taken gives L_1000000. If that is also taken, its last six
                            // characters are 000000, which parse to 0 and are rejected.
                            sAddString = sAddString.PadLeft(6, '0');
                            sDcrRefNo = oTools.LoginName + "_" + sAddString;
                            sErr = string.Empty;
                            // Each step costs one more two-query round trip, so a long run of
                            // taken numbers costs one round trip per number. The accepted value
                            // reaches the caller through the ref parameter.
                            if (VarifyRef_No(ref sDcrRefNo, ref sErr) == 1)
                            {
                                sErr = string.Empty;
                                return 1;
                            }
                            return -1;
                        }
                        sErr = string.Empty;
                        return 1;
                    }
                }
                sErr = string.Empty;
                return 1;
            }
            catch (Exception oEx)
            {
                try
                {
                    oTools.ErrorLog(oEx.ToString(), oEx.Message, "SendMailOnApproveDCR", "CChangeManagement", "ChangeManagement");
                }
                catch { }
                return -1;
            }
        }

        /// <summary>
        /// This function will auto send mail on DCR creation.
        /// </summary>
        /// <param name="iDCR_ID">iDCR_ID</param>
        /// <param name="sDCR_NO">sDCR_NO</param>	
        /// <param name="iAddedtoExistingCR">1 if added to existing CR .0 if CR is newly created</param>
        /// <returns>Returns 1 if success else -1</returns>
        public int SendMailOnDCRCreation(int iDCR_ID, string sDCR_NO, int iAddedtoExistingCR, DataTable oDtObjects)
        {
            // Returns 1 when the mail step finished or was skipped, and -1 on exception.
            // Candidates are users in SEC_MODULE_USER with MODULE_ID 5 and CAN_EDIT 1. The login's
            // MESSAGE_SETTING value decides whether the selection dialog opens, and only users
            // picked there get the mail.
            DataSet oDsTmpUsers = new DataSet();
            DataSet oDsSelUser = new DataSet();
            string[] sSQL = new string[1];
            int iRetVal = -1;
            string strErrMsg = string.Empty;
            int iRows = 0;
            string[] strNonQryAry = new string[1];
            string[] sReturn = null;
            string strMailSubject = string.Empty;
            string strText = string.Empty;
            string strMailMessage = string.Empty;
            string strPresDate = string.Empty;
            int iMailRetVal = 0;
            string sObjType = string.Empty;
            int iObjType = -1;
            int iObjectId = -1;

            WBizLogics.CEnum.ReturnCodes eModuleRetVal = WBizLogics.CEnum.ReturnCodes.FAILURE;
            try
            {
                // Builds a slash-separated list of the distinct object kinds in oDtObjects for the
                // mail text, using Contains to skip repeats. Example: rows of type document, part
                // and document give Document/Part. Rows of any other type add nothing.
                if (oDtObjects != null && oDtObjects.Rows.Count > 0)
                {
                    foreach (DataRow oDtRow in oDtObjects.Rows)//Collect slash separated object types
                    {
                        int.TryParse(oDtRow["OBJECT_TYPE"].ToString(), out iObjType);
                        if (iObjType == (int)SecurLib.Nucleus_Objects.DOCUMENT && !sObjType.Contains("Document"))
                        {
                            if (sObjType.Trim().Length > 0) sObjType += "/";
                            sObjType += "Document";
                        }
                        else if (iObjType == (int)SecurLib.Nucleus_Objects.BOM_HEADER && !sObjType.Contains("BOM"))
                        {
                            if (sObjType.Trim().Length > 0) sObjType += "/";
                            sObjType += "BOM";
                        }
                        else if (iObjType == (int)SecurLib.Nucleus_Objects.PART && !sObjType.Contains("Part"))
                        {
                            if (sObjType.Trim().Length > 0) sObjType += "/";
                            sObjType += "Part";
                        }
                    }
                }

                Workflow.cWorkFlow oWF = new Workflow.cWorkFlow(ref oTools);
                // The server date string is parsed with Convert.ToDateTime in the current culture.
                // If it can not be parsed, the exception ends the method with -1 before any mail
                // is built.
                iMailRetVal = oTools.GetDate(ref strPresDate, ref strErrMsg);
                // 0 means a newly created CR. Any other value means objects were added to an
                // existing CR. Both bodies show the login and a 24-hour date and time.
                if (iAddedtoExistingCR == 0)
                {
                    strMailSubject = " CR " + sDCR_NO + " Created ";
                    strText = " CR " + sDCR_NO + " is created for " + sObjType + ". " +
                        "\r\nCreated by  : " + oTools.LoginName +
                        "  \r\nCreated on  : " + Convert.ToDateTime(strPresDate).ToString("dd/MM/yyyy HH:mm");
                    // CompileSQL is applied because the message is embedded as a quoted literal in
                    // the recipient query below, which echoes it back in the MESSAGE column of
                    // every row.
                    strMailMessage = oTools.CompileSQL(strText);
                }
                else
                {
                    strMailSubject = " CR " + sDCR_NO + " Modified ";
                    strText = sObjType + " has been added to the CR " + sDCR_NO +
                        "\r\nModified by  : " + oTools.LoginName +
                        "  \r\nModified on  : " + Convert.ToDateTime(strPresDate).ToString("dd/MM/yyyy HH:mm");
                    strMailMessage = oTools.CompileSQL(strText);
                }
                // Each result row is a recipient ready for frmSelectUsers: placeholder
                // search-result columns, the user's names and mail id, subject and message. The
                // subject goes through the @p0 placeholder with strMailSubject passed to
                // CAccessGateway.GetData, while the message is written into the SQL text.
                sSQL[0] = "*,  SELECT DISTINCT '' as _W_SEARCH_RESULT_ID,1 as _W_SEARCH_RESULT_SEL," +
                    "USER_MSTR.LOGIN_NAME,'User With Manage Right ' as ACTION,0 as IS_MANDATORY, " +
                    "USER_MSTR.USER_NAME,USER_MSTR.EXT_MAIL_ID ,"
                    + "@p0 as SUBJECT,'" + strMailMessage + " ' as MESSAGE  FROM   SEC_MODULE_USER" +
                    " INNER JOIN  USER_MSTR ON SEC_MODULE_USER.LOGIN_NAME =USER_MSTR.LOGIN_NAME  where   " +
                    "MODULE_ID = 5"
                    + " and  CAN_EDIT = 1 ";
                eModuleRetVal = WBizLogics.CAccessGateway.GetData(sSQL, ref oDsTmpUsers, ref strErrMsg, strMailSubject);
                // A setting of 0 shows the selection dialog, and 2 returns 1 at once. Any other
                // value skips the dialog too, leaving oDsSelUser without tables, so no mail is
                // sent and 1 is returned.
                int iNotify = GetDonotShowOptionForCR_Creation();
                if (iNotify == 0)
                {
                    Utilities.frmSelectUsers oForm = new Utilities.frmSelectUsers(ref oTools, ref oDsTmpUsers, strMailSubject, strMailMessage, SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT);
                    // Marks the form as a document-update mail, lets the user configure mail, and
                    // ties it to the CR id before it is shown modally.
                    oForm.IForDocUpdationMail = 1;
                    oForm.Text = " Send mail on CR creation/modification";
                    oForm.BShowMailConfigure = true;
                    oForm.IObjectId = iDCR_ID;
                    oForm.ShowDialog();
                    oDsSelUser = oForm.PropoDsUsers;

                    // A positive "do not show" choice is stored per login, inserting the
                    // MESSAGE_SETTING row or updating it. Later calls read it back through
                    // GetDonotShowOptionForCR_Creation and skip the dialog.
                    if (oForm.IDoNotShowMessage > 0)
                    {
                        sSQL[0] = "IF NOT EXISTS(SELECT * FROM MESSAGE_SETTING WHERE LOGIN_NAME='" + oTools.CompileSQL(oTools.LoginName) + "') BEGIN "
                                + "INSERT INTO MESSAGE_SETTING (LOGIN_NAME,SEND_MAIL_ON_CR_CREATION ) VALUES('" + oTools.CompileSQL(oTools.LoginName) + "'," + oForm.IDoNotShowMessage + ")"
                                + " END "
                                + " ELSE BEGIN UPDATE MESSAGE_SETTING SET SEND_MAIL_ON_CR_CREATION=" + oForm.IDoNotShowMessage + " WHERE LOGIN_NAME='" + oTools.CompileSQL(oTools.LoginName) + "' END ";
                        iRetVal = oTools.ExecuteSQL(oTools.Native, sSQL, ref sReturn, ref strErrMsg);
                    }
                    oForm.Dispose();
                }
                else if (iNotify == 2)
                {
                    return 1;
                }
                // Mail goes out only if the dialog returned at least one table with at least one
                // user.
                if (oDsSelUser != null && oDsSelUser.Tables.Count != 0 && oDsSelUser.Tables[0].Rows.Count != 0)
                {
                    // Works on a copy, so rows can be removed while the loop walks the dialog's
                    // own table.
                    DataSet dsTemp = oDsSelUser.Copy();
                    DataTable oTemp = dsTemp.Tables[0];
                    oTemp.Columns.Add("CHECKED");
                    string sUserName = string.Empty;
                    string sUserId = string.Empty;
                    iRows = oDsSelUser.Tables[0].Rows.Count;
                    // Leaves one row per login. For each selected row, other unchecked rows with
                    // the same login and a different search-result id are removed, and the
                    // matching row is marked CHECKED. Example: two rows for one login with
                    // distinct ids keep only the first one met. Rows sharing both login and id are
                    // not removed.
                    for (int iCnt2 = 0; iCnt2 < iRows; iCnt2++)
                    {
                        sUserId = oDsSelUser.Tables[0].Rows[iCnt2]["_W_SEARCH_RESULT_ID"].ToString();
                        sUserName = oDsSelUser.Tables[0].Rows[iCnt2]["LOGIN_NAME"].ToString();
                        DataRow[] drRemainingRows = dsTemp.Tables[0].Select("LOGIN_NAME = '" + sUserName + "' AND   _W_SEARCH_RESULT_ID <> '" + sUserId + "' and  CHECKED is null");
                        DataRow[] drSelectedUser = dsTemp.Tables[0].Select("LOGIN_NAME = '" + sUserName + "' AND   _W_SEARCH_RESULT_ID = '" + sUserId + "'");
                        if (drRemainingRows.Length > 0)
                        {
                            foreach (DataRow dr in drRemainingRows)
                                dsTemp.Tables[0].Rows.Remove(dr);
                        }
                        if (drSelectedUser.Length > 0)
                        {
                            drSelectedUser[0]["CHECKED"] = 1;

                        }
                        dsTemp.AcceptChanges();
                    }
                    // Columns CC, NO_OF_COPIES and EXT_MAIL_ID are made to exist before the table
                    // goes to SendMail. CC and EXT_MAIL_ID are then set to 0 on every row, which
                    // also replaces the EXT_MAIL_ID values the recipient query returned.
                    if (!dsTemp.Tables[0].Columns.Contains("CC"))
                    {
                        dsTemp.Tables[0].Columns.Add("CC", typeof(int));
                    }
                    if (!dsTemp.Tables[0].Columns.Contains("NO_OF_COPIES"))
                    {
                        dsTemp.Tables[0].Columns.Add("NO_OF_COPIES", typeof(int));
                    }
                    if (!dsTemp.Tables[0].Columns.Contains("EXT_MAIL_ID"))
                    {
                        dsTemp.Tables[0].Columns.Add("EXT_MAIL_ID", typeof(int));
                    }
                    foreach (DataRow oRw in dsTemp.Tables[0].Rows)
                    {
                        oRw["CC"] = 0;
                        oRw["EXT_MAIL_ID"] = 0;
                    }

                    Utilities.MailTools oMailTools = new Utilities.MailTools(ref oTools);

                    string strMessage;
                    string strSubject;
                    DataSet dsMailObjects = null;
                    // Subject and body are read from the first row. Every row carries the same
                    // values because the query selected them as constants.
                    strMessage = dsTemp.Tables[0].Rows[0]["MESSAGE"].ToString();
                    strSubject = dsTemp.Tables[0].Rows[0]["SUBJECT"].ToString();
                    // After a successful send, one MAIL_SUB_OBJECTS row per object links the mail,
                    // by the iMail_ID that oMailTools exposes, to each object of the CR.
                    iMailRetVal = oMailTools.SendMail(oTools.LoginName, dsTemp, strSubject, strMessage, dsMailObjects, 0, "DCR", iDCR_ID, Shared.Enumerators.Mail.ExternalMailList.DCR_CREATION, ref strErrMsg);
                    if (iMailRetVal == 1)
                    {
                        strErrMsg = string.Empty;
                        if (oDtObjects != null && oDtObjects.Rows.Count > 0)
                        {
                            strNonQryAry = new string[oDtObjects.Rows.Count];
                            for (int iCnt = 0; iCnt < oDtObjects.Rows.Count; iCnt++)
                            {
                                int.TryParse(oDtObjects.Rows[iCnt]["OBJECT_ID"].ToString(), out iObjectId);
                                int.TryParse(oDtObjects.Rows[iCnt]["OBJECT_TYPE"].ToString(), out iObjType);
                                strNonQryAry[iCnt] = " INSERT INTO MAIL_SUB_OBJECTS (MAIL_ID,SUB_OBJECT_TYPE,SUB_OBJECT_ID)  VALUES("
                                    + oMailTools.iMail_ID + "," + iObjType + "," + iObjectId + ")";
                            }
                            iMailRetVal = oTools.ExecuteSQL(oTools.Native, strNonQryAry, ref sReturn, ref strErrMsg);
                        }
                        // If the link insert fails, the exception ends in the catch, so the method
                        // returns -1 even though the mail itself has already been sent.
                        if (iMailRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                            throw new Exception("Failed to update the send mail details");
                    }
                }
                return 1;
            }
            catch (Exception oExp)
            {
                try
                {
                    oTools.ErrorLog(oExp.ToString(), oExp.Message, "SendMailOnApproveDCR", "CChangeManagement", "ChangeManagement");
                }
                catch { }
                return -1;
            }
        }

        private int GetDonotShowOptionForCR_Creation()
        {
            // Returns the login's SEND_MAIL_ON_CR_CREATION value. It returns 0 when there is no
            // row, the value is empty or not a number, or the query fails. Exceptions are
            // swallowed, so the caller always gets a number and falls back to showing the dialog.
            DataSet oDs = null;
            string[] sSQL = new string[1];
            string strErrMsg = string.Empty;
            int iRetVal = -1;
            int iStatus = 0;

            try
            {
                sSQL[0] = "*,SELECT SEND_MAIL_ON_CR_CREATION FROM MESSAGE_SETTING WHERE LOGIN_NAME='" + oTools.CompileSQL(oTools.LoginName) + "'";
                iRetVal = oTools.GetData(oTools.Native, sSQL, ref oDs, ref strErrMsg);
                if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    if (oDs != null && oDs.Tables.Count > 0 && oDs.Tables[0].Rows.Count > 0)
                    {
                        if (oDs.Tables[0].Rows[0]["SEND_MAIL_ON_CR_CREATION"].ToString() != string.Empty)
                        {
                            int.TryParse(oDs.Tables[0].Rows[0]["SEND_MAIL_ON_CR_CREATION"].ToString(), out iStatus);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return iStatus;
        }

        /// <summary>
        /// This function will auto send mail on DCR submit.
        /// </summary>
        /// <param name="iDCR_ID">iDCR_ID</param>
        /// <param name="sDCR_NO">sDCR_NO</param>	
        /// <returns>Returns 1 if success else -1</returns>
        public int SendMailOnDCRSubmit(int iDCR_ID, string sDCR_NO)
        {
            // Returns 1 after the dialog, whether or not mail was sent, and -1 on exception.
            // Candidate recipients are the CR_FORWARD_USERS of this CR. Unlike the creation mail,
            // the selection dialog is always shown and no per-user setting is read.
            DataSet oDsTmpUsers = new DataSet();
            DataSet oDsSelUser = new DataSet();
            string[] sSQL = new string[1];
            WBizLogics.CEnum.ReturnCodes eModuleRetVal = WBizLogics.CEnum.ReturnCodes.FAILURE;
            string strErrMsg = string.Empty;
            int iRows = 0;
            string strMailSubject = string.Empty;
            string strMailMessage = string.Empty;
            string strPresDate = string.Empty;
            int iMailRetVal = 0;

            List<string> lstMessage = new List<string>();
            string sObjType = string.Empty;

            try
            {
                Workflow.cWorkFlow oWF = new Workflow.cWorkFlow(ref oTools);
                iMailRetVal = oTools.GetDate(ref strPresDate, ref strErrMsg);
                strMailSubject = " CR " + sDCR_NO + " Submitted ";
                // When sDCR_NO is empty, the number and its trailing space are both left out, so
                // the line reads "CR has been submitted."
                lstMessage.Add(("CR " + (sDCR_NO.Length > 0 ? sDCR_NO + " " : "") + "has been submitted."));
                lstMessage.Add(("Submitted by:" + oTools.LoginName));
                // Uses a 12-hour clock with an AM/PM designator (hh.mmtt), unlike the 24-hour
                // HH:mm format of the creation mail. An unparsable server date throws into the
                // catch.
                lstMessage.Add(("Submitted on:" + Convert.ToDateTime(strPresDate).ToString("dd/MM/yyyy hh.mmtt")));
                // The three lines and the ':' separator go to AlignText, and its result becomes
                // the body. The body is escaped with CompileSQL because it is written into the
                // recipient query as a quoted literal.
                strMailMessage = Nucleus_GateWay.CNucleusTools.AlignText(lstMessage, ":");
                strMailMessage = oTools.CompileSQL(strMailMessage);
                sSQL[0] = "*, SELECT DISTINCT '' as _W_SEARCH_RESULT_ID,1 as _W_SEARCH_RESULT_SEL,USER_MSTR.LOGIN_NAME,'CR submitted for your perusal' as ACTION,0 as IS_MANDATORY, " +
                        "USER_MSTR.USER_NAME,USER_MSTR.EXT_MAIL_ID ,@p0 as SUBJECT,'" + strMailMessage + " ' as MESSAGE  FROM CR_FORWARD_USERS " +
                        "INNER JOIN USER_MSTR ON CR_FORWARD_USERS.LOGIN_NAME =USER_MSTR.LOGIN_NAME where " +
                        "CR_ID = " + iDCR_ID;

                // The subject is supplied through the @p0 placeholder in the same way as in
                // SendMailOnDCRCreation.
                eModuleRetVal = WBizLogics.CAccessGateway.GetData(sSQL, ref oDsTmpUsers, ref strErrMsg, strMailSubject);

                Utilities.frmSelectUsers oForm = new Utilities.frmSelectUsers(ref oTools, ref oDsTmpUsers, strMailSubject, strMailMessage, SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT);
                oForm.Text = " Send mail on CR Submit";
                oForm.IObjectId = iDCR_ID;
                oForm.ShowDialog();
                oDsSelUser = oForm.PropoDsUsers;
                // The form is disposed right after its user selection has been read into
                // oDsSelUser.
                oForm.Dispose();
                if (oDsSelUser != null && oDsSelUser.Tables.Count != 0 && oDsSelUser.Tables[0].Rows.Count != 0)
                {
                    // Same one-row-per-login reduction and column preparation as in
                    // SendMailOnDCRCreation. The final table is passed to SendMail with the
                    // DCR_SUBMIT list.
                    DataSet dsTemp = oDsSelUser.Copy();
                    DataTable oTemp = dsTemp.Tables[0];
                    oTemp.Columns.Add("CHECKED");
                    string sUserName = string.Empty;
                    string sUserId = string.Empty;
                    iRows = oDsSelUser.Tables[0].Rows.Count;
                    for (int iCnt2 = 0; iCnt2 < iRows; iCnt2++)
                    {
                        sUserId = oDsSelUser.Tables[0].Rows[iCnt2]["_W_SEARCH_RESULT_ID"].ToString();
                        sUserName = oDsSelUser.Tables[0].Rows[iCnt2]["LOGIN_NAME"].ToString();
                        DataRow[] drRemainingRows = dsTemp.Tables[0].Select("LOGIN_NAME = '" + sUserName + "' AND   _W_SEARCH_RESULT_ID <> '" + sUserId + "' and  CHECKED is null");
                        DataRow[] drSelectedUser = dsTemp.Tables[0].Select("LOGIN_NAME = '" + sUserName + "' AND   _W_SEARCH_RESULT_ID = '" + sUserId + "'");
                        if (drRemainingRows.Length > 0)
                        {
                            foreach (DataRow dr in drRemainingRows)
                                dsTemp.Tables[0].Rows.Remove(dr);
                        }
                        if (drSelectedUser.Length > 0)
                        {
                            drSelectedUser[0]["CHECKED"] = 1;

                        }
                        dsTemp.AcceptChanges();
                    }
                    if (!dsTemp.Tables[0].Columns.Contains("CC"))
                    {
                        dsTemp.Tables[0].Columns.Add("CC", typeof(int));
                    }
                    if (!dsTemp.Tables[0].Columns.Contains("NO_OF_COPIES"))
                    {
                        dsTemp.Tables[0].Columns.Add("NO_OF_COPIES", typeof(int));
                    }
                    if (!dsTemp.Tables[0].Columns.Contains("EXT_MAIL_ID"))
                    {
                        dsTemp.Tables[0].Columns.Add("EXT_MAIL_ID", typeof(int));
                    }
                    foreach (DataRow oRw in dsTemp.Tables[0].Rows)
                    {
                        oRw["CC"] = 0;
                        oRw["EXT_MAIL_ID"] = 0;
                    }

                    Utilities.MailTools oMailTools = new Utilities.MailTools(ref oTools);

                    string strMessage;
                    string strSubject;
                    DataSet dsMailObjects = null;
                    strMessage = dsTemp.Tables[0].Rows[0]["MESSAGE"].ToString();
                    strSubject = dsTemp.Tables[0].Rows[0]["SUBJECT"].ToString();
                    iMailRetVal = oMailTools.SendMail(oTools.LoginName, dsTemp, strSubject, strMessage, dsMailObjects, 0, "DCR", iDCR_ID, Shared.Enumerators.Mail.ExternalMailList.DCR_SUBMIT, ref strErrMsg);
                    // A send failure is only shown to the user, and the method still returns 1.
                    if (iMailRetVal == -1)
                    {
                        MessageBox.Show(strErrMsg, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }

                }
                return 1;
            }
            catch (Exception oExp)
            {
                try
                {
                    oTools.ErrorLog(oExp.ToString(), oExp.Message, "SendMailOnApproveDCR", "CChangeManagement", "ChangeManagement");
                }
                catch { }
                return -1;
            }
            finally
            {
                lstMessage = null;
            }
        }
        #endregion

        #region Internal Operation...
        /// <summary>
        /// This function generates CR Ref No.
        /// </summary>
        /// <param name="sDcrRefNo">The DCR ref No. generated</param>
        private void GenerateCRRefNo(ref string sDcrRefNo)
        {
            // Writes the new reference number into sDcrRefNo. Callers start with an empty string
            // and treat an empty result as failure. CONFIG_CR's CR_REFNO_AUTO_GEN chooses between
            // NumberGen and the LoginName_serial format built below.
            DataSet dsGetDCRDet = new DataSet();
            string sErr = string.Empty;
            string[] strSql = new string[2];
            int iRetVal = -1;
            DataSet ODs = new DataSet();
            bool bIsAutoGen = false;
            string sMatchValue = string.Empty;
            int iGeneratedIndex = 0;

            try
            {
                strSql[0] = "*,SELECT     COUNT(*) + 1 AS NEXT_DCR_REN_NO " +
                                   " FROM CR_MST WHERE RAISED_BY = '" + oTools.CompileSQL(oTools.LoginName) + "'";
                strSql[1] = "*, SELECT * FROM CONFIG_CR ";


                iRetVal = oTools.GetData(oTools.Native, strSql, ref dsGetDCRDet, ref sErr);
                // A GetData result of -1 or a null data set throws, and the catch turns it into an
                // empty number.
                if (iRetVal == -1 || dsGetDCRDet == null)
                {
                    throw new Exception(oTools.GetMessage("Generating CR serial number failed.\n\n", 305113));
                }
                // Auto-generation is on only when the flag's text is exactly 1. A missing
                // CONFIG_CR row means it is off.
                if (dsGetDCRDet.Tables[1].Rows.Count > 0)
                {
                    if (dsGetDCRDet.Tables[1].Rows[0]["CR_REFNO_AUTO_GEN"].ToString() == "1")
                    {
                        bIsAutoGen = true;
                    }
                }
                if (bIsAutoGen)
                {
                    NumberGenerator.NumberGen oNumGenObj = new NumberGenerator.NumberGen(ref oTools);
                    // NumberGen produces the number for the CHANGE_MANAGEMENT module and fills
                    // oDsUpdateFlag. The first CreateNewDCR overload later passes oDsUpdateFlag to
                    // Update_Status. A result below 1, or a blank number, returns with sDcrRefNo
                    // as Generate left it.
                    iRetVal = oNumGenObj.Generate((int)SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT, "MODULE", Type.Missing, ref  sDcrRefNo, ref  sErr, ODs, ref oDsUpdateFlag, ref iGeneratedIndex);
                    if (iRetVal < 1)
                    {
                        return;
                    }
                    else
                    {
                        if (sDcrRefNo.Trim() == "")
                            return;
                    }

                }
                else
                {
                    // Exactly one count row is required. Anything else throws and ends with an
                    // empty number.
                    if (dsGetDCRDet.Tables[0].Rows.Count <= 0 || dsGetDCRDet.Tables[0].Rows.Count != 1)
                    {
                        throw new Exception(oTools.GetMessage("Getting CR details failed.\n\n", 305114));
                    }
                    // The serial is this login's CR count plus one, left-padded with zeros to six
                    // digits. Example: 41 earlier CRs give 42, the loop runs 6 - 2 = 4 times, and
                    // the result is L_000042 for login L. A serial of seven or more digits gets no
                    // zeros at all.
                    sMatchValue = dsGetDCRDet.Tables[0].Rows[0]["NEXT_DCR_REN_NO"].ToString().Trim();
                    sDcrRefNo = oTools.LoginName + "_";
                    for (int iCounter = 0; iCounter <= (6 - sMatchValue.Length) - 1; iCounter++)
                        sDcrRefNo = sDcrRefNo + "0";
                    sDcrRefNo = sDcrRefNo + sMatchValue;
                    return;
                }


            }
            catch (Exception)
            {
                // Any exception, including the thrown query failures above, leaves the caller with
                // an empty number.
                sDcrRefNo = String.Empty;
                return;
            }

        }

        /// <summary>
        /// This function checks whether the specified document have any DCR attached.
        /// </summary>
        /// <param name="iDoc_ID">Document Id</param>
        /// <param name="iDcrId">DCR id if the Document is having any DCR</param>
        /// <returns>returns EDOC_STATUS</returns>
        public Shared.Enumerators.ChangeManagement.EDOC_STATUS CanHaveChangeRequestForDocument(int iDoc_ID, ref int iDcrId, ref Shared.Enumerators.ChangeManagement.EDCR_STATUS eDcrStatus)
        {
            // Decides whether one document may get a CR. Every refusal shows a dialog and returns
            // eSYSTEM_ERROR. Otherwise the result is eALREADY_HAVE_DCR with iDcrId and eDcrStatus
            // taken from the open CR, or eCAN_ADD_DCR with iDcrId at -1.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            DataSet oDS = null;
            bool bWFavail = false;
            int iWFStatus = -1;
            iDcrId = -1;
            strQry = new string[4];
            // The query order fixes the table indexes used below. Table 0 is the document row with
            // its check-out user. Table 1 is the initiated, work-in-progress or forwarded CRs on
            // the document's current internal revision. Table 2 is a DCN count for that revision
            // filtered by DCN status. Table 3 is the CONFIG_CR change-notice settings.
            strQry[0] = "*, SELECT DOC_STATUS,INT_REV_NO,REV_NO_INDEX,REV_SERIES_ID,COUT_BY FROM DOC_INFO " +
                        " INNER JOIN FILE_INDEX FI " +
                        " ON FI.FILE_ID = DOC_INFO.FILE_ID " +
                        " WHERE IDOC_ID=" + iDoc_ID;
            strQry[1] = "*, SELECT STATUS,CR_MST.CR_ID FROM CR_MST " +
                        " INNER JOIN CR_OBJECTS ON CR_OBJECTS.CR_ID = CR_MST.CR_ID " +
                        " INNER JOIN DOC_INFO ON DOC_INFO.IDOC_ID = CR_OBJECTS.OBJECT_ID AND DOC_INFO.INT_REV_NO = CR_OBJECTS.INT_REV_NO " +
                        " WHERE (STATUS = " + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED +
                        " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS +
                        " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED + ") AND CR_OBJECTS.OBJECT_ID = " + iDoc_ID + " AND OBJECT_TYPE=" +
                        (int)SecurLib.Nucleus_Objects.DOCUMENT + "";
            strQry[2] = "*, SELECT COUNT(*) CNT FROM DCN_MST DM " +
                   " INNER JOIN DCN_OBJECTS DO ON DO.DCN_ID=DM.DCN_ID AND DO.OBJECT_TYPE=" + (int)SecurLib.Nucleus_Objects.DOCUMENT + " AND DO.OBJECT_ID=" + iDoc_ID +
                   " INNER JOIN DOC_INFO DI ON DI.IDOC_ID=DO.OBJECT_ID AND DI.INT_REV_NO=DO.REVISION_NO " +
                   " WHERE DM.STATUS=" + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eINITIATED + " OR DM.STATUS= " + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eWORK_IN_PROGRESS;
            strQry[3] = "*,Select AUTO_CN,CN_REL_TYPE from  CONFIG_CR";
            try
            {


                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                // A failed query throws into the catch directly below, which shows M_155 together
                // with the error text.
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                    throw new Exception(sErr);
            }
            catch (Exception oEx)
            {
                MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_155"), 305106) + oEx.Message, oTools.ApplicationName,
                                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            // A missing document row is a refusal of its own. It also guarantees that Rows[0] of
            // table 0 exists for the checks below.
            if (oDS == null || oDS.Tables.Count < 1 || oDS.Tables[0].Rows.Count < 1)
            {
                MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_845"), 305107),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            try
            {
                //Check whether any CN is against this document and it is unreleased.
                if (oDS.Tables[2].Rows.Count > 0 && oDS.Tables[3].Rows.Count>0)
                {
                    // Open DCNs block a CR only when CONFIG_CR has AUTO_CN above 0 and CN_REL_TYPE
                    // equal to 3. int.Parse on an empty setting throws into the catch below.
                    if(int.Parse(oDS.Tables[3].Rows[0]["AUTO_CN"].ToString()) > 0 && int.Parse(oDS.Tables[3].Rows[0]["CN_REL_TYPE"].ToString())==3)
                    {   
                        if(int.Parse(oDS.Tables[2].Rows[0]["CNT"].ToString()) >0)
                        {
                            MessageBox.Show(MsgEng.GetMessage("M_584"),
                                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                        }
                    }
                }
                //Check whether any work flow pending
                oWorkflow = new Workflow.cWorkFlow(ref oTools);
                // HasWorkFlow reports whether the document has a workflow and the workflow's
                // status. A released document whose workflow status is 0 is refused. The exception
                // thrown on FAILURE lands in the catch below, which shows its own dialog as well.
                iRetVal = oWorkflow.HasWorkFlow(iDoc_ID, "DOC", ref bWFavail, ref iWFStatus, ref sErr);
                if (iRetVal == (int)WBizLogics.CEnum.ReturnCodes.FAILURE)
                {

                    MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_4480"), 305084), oTools.ApplicationName,
                                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    throw new Exception(sErr);

                }
                else if (bWFavail == true && int.Parse(oDS.Tables[0].Rows[0]["DOC_STATUS"].ToString()) == (int)SecurLib.CommonGlobals.Document_Status.eRELEASED && iWFStatus == 0)
                {
                    MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_7936"), 305108),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                else if (int.Parse(oDS.Tables[0].Rows[0]["DOC_STATUS"].ToString()) == (int)SecurLib.CommonGlobals.Document_Status.eDOCUMENT_CREATED)
                {
                    // Documents still in the created status are refused as not released.
                    MessageBox.Show(oTools.GetMessage("Document not released,You cannot raise change request for this document", 305108),
                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                // A non-empty COUT_BY means the document is checked out, which blocks a CR. DBNull
                // and blank values both pass.
                if (oDS.Tables[0].Rows[0]["COUT_BY"] != DBNull.Value)
                {
                    if (oDS.Tables[0].Rows[0]["COUT_BY"].ToString().Trim() != string.Empty)
                    {
                        MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_835"), 305108),
                            oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                }
            }

            catch
            {
                // Any parse failure on the status, count or setting values ends here as an invalid
                // status.
                MessageBox.Show(oTools.GetMessage("Document has a invalid status, Cannot intrepret status code", 305109),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;

            }
            // Only the first open CR is reported. Its numeric STATUS goes through GetDCRstatus to
            // become the enum value.
            if (oDS.Tables[1].Rows.Count > 0)
            {
                iDcrId = int.Parse(oDS.Tables[1].Rows[0]["CR_ID"].ToString());
                eDcrStatus = GetDCRstatus(oDS.Tables[1].Rows[0]["STATUS"]);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR;
            }
            else
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
        }

        /// <summary>
        /// To check whether bom can have cr
        /// </summary>
        /// <param name="iBOM_ID"></param>
        /// <param name="iDcrId"></param>
        /// <param name="eDcrStatus"></param>
        /// <returns></returns>
        public Shared.Enumerators.ChangeManagement.EDOC_STATUS CanHaveChangeRequestForBOM(int iBOM_ID, ref int iDcrId, ref Shared.Enumerators.ChangeManagement.EDCR_STATUS eDcrStatus)
        {
            // Same decision as the document check, for one BOM, using BOM_HDR and BOM-type CR and
            // DCN rows. There is no check-out test, a workflow lookup failure returns directly
            // after its dialog, and BOMs in new or created status are refused as not released.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            DataSet oDS = null;
            bool bWFavail = false;
            int iWFStatus = -1;
            iDcrId = -1;
            strQry = new string[4];
            // Table order matches the document check: header row, open CRs on the current
            // revision, DCN count, settings.
            strQry[0] = "*, SELECT BOM_STATUS,INT_REV_NO,REV_SERIES_ID FROM BOM_HDR WHERE BOM_ID=" + iBOM_ID;
            strQry[1] = "*, SELECT STATUS,CR_MST.CR_ID FROM CR_MST " +
                 " INNER JOIN CR_OBJECTS ON CR_OBJECTS.CR_ID = CR_MST.CR_ID " +
                 " INNER JOIN BOM_HDR ON BOM_HDR.BOM_ID = CR_OBJECTS.OBJECT_ID AND BOM_HDR.INT_REV_NO = CR_OBJECTS.INT_REV_NO " +
                 " WHERE (STATUS = " + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED +
                 " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS +
                 " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED + ") AND CR_OBJECTS.OBJECT_ID = " + iBOM_ID + " AND OBJECT_TYPE=" +
                 (int)SecurLib.Nucleus_Objects.BOM_HEADER + "";
            strQry[2] = "*, SELECT COUNT(*) CNT FROM DCN_MST DM " +
                   " INNER JOIN DCN_OBJECTS DO ON DO.DCN_ID=DM.DCN_ID AND DO.OBJECT_TYPE=" + (int)SecurLib.Nucleus_Objects.BOM_HEADER + " AND DO.OBJECT_ID=" + iBOM_ID +
                   " INNER JOIN BOM_HDR BH ON BH.BOM_ID=DO.OBJECT_ID AND BH.INT_REV_NO=DO.REVISION_NO " +
                   " WHERE DM.STATUS=" + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eINITIATED + " OR DM.STATUS= " + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eWORK_IN_PROGRESS;
            strQry[3] = "*,Select AUTO_CN,CN_REL_TYPE from  CONFIG_CR";
            try
            {


                // A failed query throws into the catch below, which shows M_155 followed by the
                // error text.
                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                    throw new Exception(sErr);
            }
            catch (Exception oEx)
            {
                MessageBox.Show(MsgEng.GetMessage("M_155") + oEx.Message, oTools.ApplicationName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            if (oDS == null || oDS.Tables.Count < 1 || oDS.Tables[0].Rows.Count < 1)
            {
                MessageBox.Show(MsgEng.GetMessage("M_425"),
                     oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            try
            {
                //Check whether any CN is against this document and it is unreleased.
                if (oDS.Tables[2].Rows.Count > 0 && oDS.Tables[3].Rows.Count>0)
                {
                    // Same change-notice rule as for documents: the DCN count matters only when
                    // AUTO_CN is above 0 and CN_REL_TYPE is 3.
                    if(int.Parse(oDS.Tables[3].Rows[0]["AUTO_CN"].ToString()) > 0 && int.Parse(oDS.Tables[3].Rows[0]["CN_REL_TYPE"].ToString())==3)
                    {
                        if(int.Parse(oDS.Tables[2].Rows[0]["CNT"].ToString()) >0)
                        {
                            MessageBox.Show(MsgEng.GetMessage("M_584"),
                                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                        }
                    }
                }
                oWorkflow = new Workflow.cWorkFlow(ref oTools);
                iRetVal = oWorkflow.HasWorkFlow(iBOM_ID, "BOM", ref bWFavail, ref iWFStatus, ref sErr);
                if (iRetVal == (int)WBizLogics.CEnum.ReturnCodes.FAILURE)
                {

                    MessageBox.Show(MsgEng.GetMessage("M_4480"), oTools.ApplicationName,
                                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;

                }
                else if (bWFavail == true && int.Parse(oDS.Tables[0].Rows[0]["BOM_STATUS"].ToString())
                    == (int)SecurLib.Bom_Status.eRELEASED && iWFStatus == 0)
                {
                    MessageBox.Show(MsgEng.GetMessage("M_7935"),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                else if (int.Parse(oDS.Tables[0].Rows[0]["BOM_STATUS"].ToString())
                    == (int)SecurLib.Bom_Status.eNEW)
                {
                    MessageBox.Show("BOM is not released,You cannot raise change request for this BOM",
                       oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                else if (int.Parse(oDS.Tables[0].Rows[0]["BOM_STATUS"].ToString())
                    == (int)SecurLib.Bom_Status.eCREATED)
                {
                    MessageBox.Show("BOM is not released,You cannot raise change request for this BOM",
                                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
            }
            catch
            {
                MessageBox.Show(oTools.GetMessage("BOM has a invalid status, Cannot intrepret status code", 305109),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            // Only the first open CR row is reported, as in the document check.
            if (oDS.Tables[1].Rows.Count > 0)
            {
                iDcrId = int.Parse(oDS.Tables[1].Rows[0]["CR_ID"].ToString());
                eDcrStatus = GetDCRstatus(oDS.Tables[1].Rows[0]["STATUS"]);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR;
            }
            else
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
        }

        /// <summary>
        /// To check whether part can have cr
        /// </summary>
        /// <param name="iPart_ID"></param>
        /// <param name="iDcrId"></param>
        /// <param name="eDcrStatus"></param>
        /// <returns></returns>
        public Shared.Enumerators.ChangeManagement.EDOC_STATUS CanHaveChangeRequestForPart(int iPart_ID, ref int iDcrId, ref Shared.Enumerators.ChangeManagement.EDCR_STATUS eDcrStatus)
        {
            // Same decision for one part. Parts in open, obsoleted or closed status are refused,
            // and so is a released part whose workflow has status 0.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            DataSet oDS = null;
            bool bWFavail = false;
            int iWFStatus = -1;
            iDcrId = -1;
            strQry = new string[4];
            // Table order: part row, open CRs on its current revision, DCN count, CONFIG_CR
            // settings.
            strQry[0] = "*, SELECT PART_STATUS,INT_REV_NO,REV_SERIES_ID FROM PART_MASTER WHERE PART_ID=" + iPart_ID;
            strQry[1] = "*, SELECT STATUS,CR_MST.CR_ID FROM CR_MST " +
                 " INNER JOIN CR_OBJECTS ON CR_OBJECTS.CR_ID = CR_MST.CR_ID " +
                 " INNER JOIN PART_MASTER ON PART_MASTER.PART_ID = CR_OBJECTS.OBJECT_ID AND PART_MASTER.INT_REV_NO = CR_OBJECTS.INT_REV_NO " +
                 " WHERE (STATUS = " + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED +
                 " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS +
                 " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED + ") AND CR_OBJECTS.OBJECT_ID = " + iPart_ID + " AND OBJECT_TYPE=" +
                 (int)SecurLib.Nucleus_Objects.PART + "";
            strQry[2] = "*, SELECT COUNT(*) CNT FROM DCN_MST DM " +
                   " INNER JOIN DCN_OBJECTS DO ON DO.DCN_ID=DM.DCN_ID AND DO.OBJECT_TYPE=" + (int)SecurLib.Nucleus_Objects.PART + " AND DO.OBJECT_ID=" + iPart_ID +
                   " INNER JOIN PART_MASTER PM ON PM.PART_ID=DO.OBJECT_ID AND PM.INT_REV_NO=DO.REVISION_NO " +
                   " WHERE DM.STATUS=" + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eINITIATED + " OR DM.STATUS= " + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eWORK_IN_PROGRESS;
            strQry[3] = "*,Select AUTO_CN,CN_REL_TYPE from  CONFIG_CR";
            try
            {


                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                    throw new Exception(sErr);
            }
            catch (Exception oEx)
            {
                MessageBox.Show(MsgEng.GetMessage("M_155") + oEx.Message, oTools.ApplicationName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            if (oDS == null || oDS.Tables.Count < 1 || oDS.Tables[0].Rows.Count < 1)
            {
                // A missing part row is refused with M_2341 and returns before any status is read.
                MessageBox.Show(MsgEng.GetMessage("M_2341"),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            try
            {
                //Check whether any CN is against this document and it is unreleased.
                if (oDS.Tables[2].Rows.Count > 0 && oDS.Tables[3].Rows.Count>0)
                {
                    if(int.Parse(oDS.Tables[3].Rows[0]["AUTO_CN"].ToString()) > 0 && int.Parse(oDS.Tables[3].Rows[0]["CN_REL_TYPE"].ToString())==3)
                    {
                        if(int.Parse(oDS.Tables[2].Rows[0]["CNT"].ToString()) >0)
                        {
                            MessageBox.Show(MsgEng.GetMessage("M_584"),
                                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                        }
                    }
                }
                oWorkflow = new Workflow.cWorkFlow(ref oTools);
                // The workflow object type code for parts is PRT, matching WF_RUN rows written for
                // parts.
                iRetVal = oWorkflow.HasWorkFlow(iPart_ID, "PRT", ref bWFavail, ref iWFStatus, ref sErr);
                if (iRetVal == (int)WBizLogics.CEnum.ReturnCodes.FAILURE)
                {

                    MessageBox.Show(MsgEng.GetMessage("M_4480"), oTools.ApplicationName,
                                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;

                }
                else if (bWFavail == true && int.Parse(oDS.Tables[0].Rows[0]["PART_STATUS"].ToString())
                    == (int)SecurLib.Part_Status.eRELEASED && iWFStatus == 0)
                {
                    MessageBox.Show(MsgEng.GetMessage("M_7937"),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                else if (int.Parse(oDS.Tables[0].Rows[0]["PART_STATUS"].ToString())
                    == (int)SecurLib.Part_Status.eOPEN)
                {
                    // Open and closed parts share message M_7696, and obsoleted parts get M_4639.
                    // All three return eSYSTEM_ERROR.
                    MessageBox.Show(MsgEng.GetMessage("M_7696"),
                       oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                else if (int.Parse(oDS.Tables[0].Rows[0]["PART_STATUS"].ToString())
                  == (int)SecurLib.Part_Status.eOBSOLETED)
                {
                    MessageBox.Show(MsgEng.GetMessage("M_4639"),
                        oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                else if (int.Parse(oDS.Tables[0].Rows[0]["PART_STATUS"].ToString())
                    == (int)SecurLib.Part_Status.eCLOSED)
                {
                    MessageBox.Show(MsgEng.GetMessage("M_7696"),
                       oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
            }
            catch
            {
                MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_7693"), 305109),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            // Only the first open CR row is reported.
            if (oDS.Tables[1].Rows.Count > 0)
            {
                iDcrId = int.Parse(oDS.Tables[1].Rows[0]["CR_ID"].ToString());
                eDcrStatus = GetDCRstatus(oDS.Tables[1].Rows[0]["STATUS"]);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR;
            }
            else
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
        }

        /// <summary>
        /// To check whether parts can have cr
        /// </summary>
        /// <param name="oDtObjects"></param>
        /// <param name="oDtObjStat"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public Shared.Enumerators.ChangeManagement.EDOC_STATUS CanHaveChangeRequestForPart(DataTable oDtObjects, ref DataTable oDtObjStat, ref string sErr)
        {
            // Checks many parts with one set of queries and reports each part in oDtObjStat
            // instead of through the return value. It returns eCAN_ADD_DCR whenever it gets
            // through the loop, and eSYSTEM_ERROR only for bad input or a failed query. Query
            // failures show a dialog, while a missing OBJECT_ID column sets sErr instead.
            int iRetVal = -1, iRevisionNo = -1;
            string[] strQry;
            DataSet oDS = null;
            int iRevSeriesId = -1;
            try
            {
                sErr = string.Empty;
                // A null or empty input list is rejected without a dialog and without text in
                // sErr.
                if (oDtObjects == null || oDtObjects.Rows.Count == 0)
                {
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                // A PART_ID column is renamed to OBJECT_ID in the caller's own table, so the
                // caller sees the new column name afterwards.
                if (!oDtObjects.Columns.Contains("OBJECT_ID") && oDtObjects.Columns.Contains("PART_ID"))
                {
                    oDtObjects.Columns["PART_ID"].ColumnName = "OBJECT_ID";
                }
                else if (!oDtObjects.Columns.Contains("OBJECT_ID"))
                {
                    sErr = MsgEng.GetMessage("M_6086");
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                string strfilter = string.Empty, strObjID = string.Empty;
                // Builds one OR filter over all ids. Example: ids 7 and 9 give ( OBJ.OBJECT_ID =7
                // OR  OBJ.OBJECT_ID =9), and strObjID is the same filter with PART_ID for the
                // PART_MASTER queries. The ids are inserted unquoted, so each must be numeric.
                for (int iCnt = 0; iCnt < oDtObjects.Rows.Count; iCnt++)
                {
                    if (strfilter.Length > 0) strfilter += " OR ";
                    strfilter += " OBJ.OBJECT_ID =" + oDtObjects.Rows[iCnt]["OBJECT_ID"];
                }
                if (strfilter.Length > 0) strfilter = "(" + strfilter + ")";
                strObjID = strfilter.Replace("OBJ.OBJECT_ID", "PART_ID");
                strQry = new string[6];
                // Six tables: 0 part status and revision, 1 open CRs per part on its current
                // revision, 2 DCN counts grouped per part, 3 CONFIG_CR settings, 4 display rows
                // that become oDtObjStat, 5 parts that have a WF_RUN row with STATUS 0.
                strQry[0] = "*, SELECT PART_ID,PART_STATUS,INT_REV_NO,REV_SERIES_ID FROM PART_MASTER WHERE " + strObjID;
                strQry[1] = "*, SELECT OBJ.OBJECT_ID, STATUS,CR_MST.CR_ID FROM CR_MST " +
                     " INNER JOIN CR_OBJECTS OBJ ON OBJ.CR_ID = CR_MST.CR_ID " +
                     " INNER JOIN PART_MASTER ON PART_MASTER.PART_ID = OBJ.OBJECT_ID AND PART_MASTER.INT_REV_NO = OBJ.INT_REV_NO " +
                     "  WHERE (STATUS = " + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED +
                     " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS +
                     " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED + ") AND " + strfilter + " AND OBJECT_TYPE=" +
                     (int)SecurLib.Nucleus_Objects.PART + "";
                strQry[2] = "*, SELECT  OBJ.OBJECT_ID,COUNT(*) CNT FROM DCN_MST DM " +
                       " INNER JOIN DCN_OBJECTS OBJ ON OBJ.DCN_ID=DM.DCN_ID AND OBJ.OBJECT_TYPE=" + (int)SecurLib.Nucleus_Objects.PART + " " +
                       " AND " + strfilter + " INNER JOIN PART_MASTER PM ON PM.PART_ID=OBJ.OBJECT_ID AND PM.INT_REV_NO=OBJ.REVISION_NO " +
                       " WHERE DM.STATUS=" + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eINITIATED + " OR DM.STATUS= " +
                       (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eWORK_IN_PROGRESS + " group by OBJ.OBJECT_ID";
                strQry[3] = "*,Select AUTO_CN,CN_REL_TYPE from  CONFIG_CR";
                strQry[4] = "*, SELECT PART_ID as OBJECT_ID,2 as OBJECT_TYPE,'PRT' as OBJECT ,PART_NO AS OBJECT_NO " +
                                " ,PART_DESC OBJECT_DESC  ,NULL SHEET_NO,WORK_FLOW_TEAM_ID as TEAM_ID " +
                                " , INT_REV_NO,REV_MSTR.EXTERNAL_REV_NO USER_REV_NO,NULL as STATUS_CODE,NULL as USER_REV_NO_VALUE,WORK_FLOW_TEAM_ID AS WF_TEAM_ID FROM PART_MASTER " +
                                " INNER JOIN REV_SERIES_DTL_MSTR REV_MSTR on PART_MASTER.REV_SERIES_ID=REV_MSTR.REV_SERIES_ID " +
                                "and REV_MSTR.INTERNAL_REV_NO=PART_MASTER.INT_REV_NO " +
                                " WHERE " + strObjID;
                strQry[5] = "*,select OBJECT_ID  from WF_RUN OBJ WHERE  " + strfilter +
                            " and OBJECT_TYPE = 'PRT' AND STATUS=0 ";

                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                    throw new Exception(sErr);
            }
            catch (Exception oEx)
            {
                MessageBox.Show(MsgEng.GetMessage("M_155") + oEx.Message, oTools.ApplicationName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            // No PART_MASTER rows for any id counts as a failure of the whole batch.
            if (oDS == null || oDS.Tables.Count < 1 || oDS.Tables[0].Rows.Count < 1)
            {
                MessageBox.Show(MsgEng.GetMessage("M_2341"),
                    oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            try
            {
                // oDtObjStat starts as a copy of table 4 with the result columns added and a key
                // on OBJECT_ID plus OBJECT_TYPE. Table 4 inner-joins the revision master, so a
                // part without a matching revision row gets no result row and is skipped by the
                // loop.
                oDtObjStat = oDS.Tables[4].Copy();
                oDtObjStat.Columns.Add("DCR_STATUS", typeof(int));
                oDtObjStat.Columns.Add("EXT_DCR_ID", typeof(int));
                oDtObjStat.Columns.Add("EXT_DCR_STATUS", typeof(int));
                oDtObjStat.Columns.Add("ERROR", typeof(string));
                oDtObjStat.PrimaryKey = new DataColumn[] { oDtObjStat.Columns["OBJECT_ID"], oDtObjStat.Columns["OBJECT_TYPE"] };
                int iObjID = 0, iErrorFound = 0;
                DataRow[] drObj = null, drErrRow = null;
                DataRow drError = null;
                int iAutoCN = 0, iCNRel = 0;
                // The change-notice settings are read only when some part has a DCN row. Otherwise
                // iAutoCN stays 0 and the DCN test is off for every part.
                if (oDS.Tables[2].Rows.Count > 0 && oDS.Tables[3].Rows.Count > 0)
                {
                    int.TryParse(oDS.Tables[3].Rows[0]["AUTO_CN"].ToString(), out iAutoCN);
                    int.TryParse(oDS.Tables[3].Rows[0]["CN_REL_TYPE"].ToString(), out iCNRel);
                }
                // Loops over the parts actually found in PART_MASTER. Requested ids with no row
                // are simply absent from the results.
                for (int iCnt = 0; iCnt < oDS.Tables[0].Rows.Count; iCnt++)
                {
                    iErrorFound = 0;
                    int.TryParse(oDS.Tables[0].Rows[iCnt]["PART_ID"].ToString(), out iObjID);
                    // OBJECT_TYPE is matched as 2 because the table 4 query labels every part row
                    // with 2.
                    drObj = oDtObjStat.Select(" OBJECT_ID=" + iObjID + " and OBJECT_TYPE=2");
                    drError = null;
                    if (drObj.Length > 0)
                    {
                        drError = drObj[0];
                    }
                    if (drError == null)
                        continue;
                    //Check whether any CN is against this document and it is unreleased.
                     if(iAutoCN > 0 && iCNRel==3) 
                     {
                        drErrRow = oDS.Tables[2].Select("OBJECT_ID=" + iObjID);
                        if (drErrRow.Length > 0)
                        {
                            if (int.Parse(drErrRow[0]["CNT"].ToString()) > 0)
                            {
                                iErrorFound = 1;
                                // This is the first possible message, so it assigns ERROR instead
                                // of appending. Every later check appends to it.
                                drError["ERROR"] = "CN is not released.\r\n";
                                drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                            }
                        }
                    }
                    // int.Parse throws on an empty revision or series value. The catch then shows
                    // M_155 and returns eSYSTEM_ERROR for the whole batch.
                    iRevisionNo = int.Parse(oDS.Tables[0].Rows[iCnt]["INT_REV_NO"].ToString());
                    iRevSeriesId = int.Parse(oDS.Tables[0].Rows[iCnt]["REV_SERIES_ID"].ToString());
                    // This overload of CheckNextSeriesIsDefined can ask the user a Yes/No question
                    // for each part. Answering Yes accepts a missing next revision label.
                    if (CheckNextSeriesIsDefined(iRevSeriesId, iRevisionNo) != 1)
                    {
                        iErrorFound = 1;
                        drError["ERROR"] = string.Concat(drError["ERROR"], "Next Revision series not defined.\r\n");
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                    // Only released parts pass. Obsoleted parts get their own message, and every
                    // other status gets the generic one.
                    if (int.Parse(oDS.Tables[0].Rows[iCnt]["PART_STATUS"].ToString()) != (int)SecurLib.Part_Status.eRELEASED
                        && int.Parse(oDS.Tables[0].Rows[iCnt]["PART_STATUS"].ToString())
                        != (int)SecurLib.Part_Status.eOBSOLETED)
                    {
                        iErrorFound = 1;
                        drError["ERROR"] = string.Concat(drError["ERROR"], "Part is not in Released status.\r\n");
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                    else if (int.Parse(oDS.Tables[0].Rows[iCnt]["PART_STATUS"].ToString())
                        == (int)SecurLib.Part_Status.eOBSOLETED)
                    {
                        iErrorFound = 1;
                        drError["ERROR"] = string.Concat(drError["ERROR"], "You cannot revise Obsoleted Part.\r\n");
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                    // A running workflow (a WF_RUN row with STATUS 0) counts only against released
                    // parts.
                    drErrRow = oDS.Tables[5].Select("OBJECT_ID=" + iObjID);
                    if (drErrRow.Length > 0)
                    {
                        if (int.Parse(oDS.Tables[0].Rows[iCnt]["PART_STATUS"].ToString())
                            == (int)SecurLib.Part_Status.eRELEASED)
                        {
                            iErrorFound = 1;
                            drError["ERROR"] = string.Concat(drError["ERROR"], "WorkFlow of the part is not completed.\r\n");
                            drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                        }
                    }
                    // An open CR overrides DCR_STATUS with eALREADY_HAVE_DCR even when an earlier
                    // check set eSYSTEM_ERROR, and records that CR's id and status. Error texts
                    // are kept. Only parts with no error and no open CR get eCAN_ADD_DCR.
                    if (oDS.Tables[1].Rows.Count > 0)
                    {
                        drErrRow = oDS.Tables[1].Select("OBJECT_ID=" + iObjID);
                        if (drErrRow.Length > 0)
                        {
                            drError["EXT_DCR_ID"] = int.Parse(drErrRow[0]["CR_ID"].ToString());
                            drError["EXT_DCR_STATUS"] = int.Parse(drErrRow[0]["STATUS"].ToString());
                            drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR;
                            drError["ERROR"] = string.Concat(drError["ERROR"], "Already have a open change request.");
                        }
                        else if (iErrorFound == 0)
                        {
                            drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
                        }
                    }
                    else if (iErrorFound == 0)
                    {
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
                    }
                }
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
            }
            catch (Exception oEx)
            {
                MessageBox.Show(MsgEng.GetMessage("M_155") + oEx.Message, oTools.ApplicationName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
        }

        /// <summary>
        /// To check whether documents can have cr
        /// </summary>
        /// <param name="oDtObjects"></param>
        /// <param name="bIsFastTrack"></param>
        /// <param name="oDtObjStat"></param>
        /// <param name="sErr"></param>
        /// <returns></returns>
        public Shared.Enumerators.ChangeManagement.EDOC_STATUS CanHaveChangeRequestForDocument(DataTable oDtObjects,
            bool bIsFastTrack, ref DataTable oDtObjStat, ref string sErr)
        {
            // Document counterpart of the batch part check, with extra tests for obsolete status,
            // check-out and, in fast track, CanFastrack. Problems go into sErr and the ERROR
            // column, never into dialogs. oDtObjStat is set to an empty table first so it is never
            // null on return.
            int iRetVal = -1;
            string[] strQry;
            DataSet oDS = null;
            string strfilter = string.Empty, strObjID = string.Empty;
            int iCanFastTrack = -1;
            string sFastTrackErr = string.Empty;
            oDtObjStat = new DataTable();

            try
            {
                sErr = string.Empty;
                if (oDtObjects == null || oDtObjects.Rows.Count == 0)
                {
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                // An IDOC_ID column is renamed to OBJECT_ID in the caller's table, just as the
                // part check renames PART_ID.
                if (!oDtObjects.Columns.Contains("OBJECT_ID") && oDtObjects.Columns.Contains("IDOC_ID"))
                {
                    oDtObjects.Columns["IDOC_ID"].ColumnName = "OBJECT_ID";
                }
                else if (!oDtObjects.Columns.Contains("OBJECT_ID"))
                {
                    sErr = MsgEng.GetMessage("M_6084");
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
                for (int iCnt = 0; iCnt < oDtObjects.Rows.Count; iCnt++)
                {
                    if (strfilter.Length > 0) strfilter += " OR ";
                    strfilter += " OBJ.OBJECT_ID =" + oDtObjects.Rows[iCnt]["OBJECT_ID"];
                }
                if (strfilter.Length > 0) strfilter = "(" + strfilter + ")";
                strObjID = strfilter.Replace("OBJ.OBJECT_ID", "IDOC_ID");
                strQry = new string[6];
                // Table order is the same as in the part batch check. Table 0 also carries COUT_BY
                // and OBSOLETE_STATUS, and table 4 carries sheet, revision and LCS columns for
                // display.
                strQry[0] = "*, SELECT IDOC_ID,DOC_STATUS,INT_REV_NO,REV_NO_INDEX,REV_SERIES_ID,COUT_BY,OBSOLETE_STATUS FROM DOC_INFO DI " +
                            " INNER JOIN FILE_INDEX FI " +
                            " ON FI.FILE_ID = DI.FILE_ID " +
                            " WHERE " + strObjID;
                strQry[1] = "*, SELECT OBJ.OBJECT_ID, STATUS,CR_MST.CR_ID FROM CR_MST " +
                     " INNER JOIN CR_OBJECTS OBJ ON OBJ.CR_ID = CR_MST.CR_ID " +
                     " INNER JOIN DOC_INFO ON DOC_INFO.IDOC_ID = OBJ.OBJECT_ID AND DOC_INFO.INT_REV_NO = OBJ.INT_REV_NO " +
                     " WHERE (STATUS = " + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED +
                     " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS +
                     " OR STATUS =" + (int)Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED + ") AND " + strfilter + " AND OBJECT_TYPE=" +
                     (int)SecurLib.Nucleus_Objects.DOCUMENT + "";
                strQry[2] = "*, SELECT OBJ.OBJECT_ID ,COUNT(*) CNT FROM DCN_MST DM " +
                       " INNER JOIN DCN_OBJECTS OBJ ON OBJ.DCN_ID=DM.DCN_ID AND OBJ.OBJECT_TYPE=" + (int)SecurLib.Nucleus_Objects.DOCUMENT + " " +
                       " AND " + strfilter + " INNER JOIN DOC_INFO DI ON DI.IDOC_ID=OBJ.OBJECT_ID AND DI.INT_REV_NO =OBJ.REVISION_NO " +
                       " WHERE DM.STATUS=" + (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eINITIATED + " OR DM.STATUS= " +
                       (int)Shared.Enumerators.ChangeManagement.EDCN_STATUS.eWORK_IN_PROGRESS + " group by OBJ.OBJECT_ID";
                strQry[3] = "*,Select AUTO_CN,CN_REL_TYPE from  CONFIG_CR";
                strQry[4] = "*, SELECT IDOC_ID as OBJECT_ID,0 as OBJECT_TYPE,'DOC' as OBJECT " +
                    ",DOC_NO AS OBJECT_NO ,DOC_DESCRIPTION OBJECT_DESC  ,SHEET_NO,DOC_WF_TEAM_ID as TEAM_ID " +
                    ",INT_REV_NO ,REV_NO_VALUE,DOC_INFO.LCS_CODE,ISNULL(USER_REV_NO_VALUE,REV_NO_VALUE) USER_REV_NO_VALUE " +
                    ",DOC_WF_TEAM_ID AS WF_TEAM_ID FROM DOC_INFO " +
                            " WHERE " + strObjID;
                strQry[5] = "*,select OBJECT_ID  from WF_RUN OBJ WHERE  " + strfilter +
                    " and OBJECT_TYPE = 'DOC' AND STATUS=0 ";

                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    // Query failures prefix the gateway text with M_6084 and return without
                    // building oDtObjStat, which stays the empty table created above.
                    sErr = MsgEng.GetMessage("M_6084") + sErr;
                    return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                }
            }
            catch (Exception oEx)
            {
                sErr = MsgEng.GetMessage("M_14") + oEx.Message;
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
            // No DOC_INFO rows for any id is reported through M_5631.
            if (oDS == null || oDS.Tables.Count < 1 || oDS.Tables[0].Rows.Count < 1)
            {
                sErr = MsgEng.GetMessage("M_5631");
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }

            try
            {
                oDtObjStat = oDS.Tables[4].Copy();
                oDtObjStat.Columns.Add("DCR_STATUS", typeof(int));
                oDtObjStat.Columns.Add("EXT_DCR_ID", typeof(int));
                oDtObjStat.Columns.Add("EXT_DCR_STATUS", typeof(int));
                oDtObjStat.Columns.Add("ERROR", typeof(string));
                oDtObjStat.PrimaryKey = new DataColumn[] { oDtObjStat.Columns["OBJECT_ID"], oDtObjStat.Columns["OBJECT_TYPE"] };
                int iObjID = 0, iErrorFound = 0;
                int iOpenCR = 0;
                DataRow[] drObj = null, drErrRow = null;
                DataRow drError = null;
                int iAutoCN = 0, iCNRel = 0;
                // As in the part check, the change-notice settings are read only when some
                // document has a DCN row.
                if (oDS.Tables[2].Rows.Count > 0 && oDS.Tables[3].Rows.Count > 0)
                {
                    int.TryParse(oDS.Tables[3].Rows[0]["AUTO_CN"].ToString(), out iAutoCN);
                    int.TryParse(oDS.Tables[3].Rows[0]["CN_REL_TYPE"].ToString(), out iCNRel);
                }
                for (int iCnt = 0; iCnt < oDS.Tables[0].Rows.Count; iCnt++)
                {
                    iErrorFound = 0;
                    int.TryParse(oDS.Tables[0].Rows[iCnt]["IDOC_ID"].ToString(), out iObjID);
                    // OBJECT_TYPE is matched as 0 because table 4 labels every document row with
                    // 0.
                    drObj = oDtObjStat.Select(" OBJECT_ID=" + iObjID + " and OBJECT_TYPE=0");
                    drError = null;
                    if (drObj.Length > 0)
                    {
                        drError = drObj[0];
                    }
                    if (drError == null)
                        continue;
                    //Check whether any CN is against this document and it is unreleased.
                    if(iAutoCN > 0 && iCNRel==3)
                    {
                        drErrRow = oDS.Tables[2].Select("OBJECT_ID=" + iObjID);
                        if (drErrRow.Length > 0)
                        {
                            if (int.Parse(drErrRow[0]["CNT"].ToString()) > 0)
                            {
                                iErrorFound = 1;
                                drError["ERROR"] = "CN is not released.\r\n";
                                drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                            }
                        }
                    }
                    // A running workflow counts only against released documents. Unreleased ones
                    // get the not-released message below anyway.
                    drErrRow = oDS.Tables[5].Select("OBJECT_ID=" + iObjID);
                    if (drErrRow.Length > 0)
                    {
                        if (int.Parse(oDS.Tables[0].Rows[iCnt]["DOC_STATUS"].ToString())
                            == (int)SecurLib.Document_Status.eRELEASED)
                        {
                            iErrorFound = 1;
                            drError["ERROR"] = string.Concat(drError["ERROR"], "WorkFlow of the document is not completed.\r\n");
                            drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                        }
                    }
                    // OBSOLETE_STATUS 1 takes precedence over the release test, so an obsolete
                    // document gets only the obsolete message. Null or blank values count as not
                    // obsolete.
                    if (oDS.Tables[0].Rows[iCnt]["OBSOLETE_STATUS"] != DBNull.Value && oDS.Tables[0].Rows[iCnt]["OBSOLETE_STATUS"].ToString().Trim().Length > 0
                        && int.Parse(oDS.Tables[0].Rows[iCnt]["OBSOLETE_STATUS"].ToString()) == 1)
                    {
                        iErrorFound = 1;
                        drError["ERROR"] = string.Concat(drError["ERROR"], "Document is in obsolete status.\r\n.\r\n");
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                    else if (int.Parse(oDS.Tables[0].Rows[iCnt]["DOC_STATUS"].ToString())
                               != (int)SecurLib.Document_Status.eRELEASED)
                    {
                        iErrorFound = 1;
                        drError["ERROR"] = string.Concat(drError["ERROR"], "Document is not released / WorkFlow is not completed .\r\n");
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                    // A non-empty COUT_BY means the document is checked out. This is added to any
                    // earlier message instead of replacing it.
                    if (oDS.Tables[0].Rows[iCnt]["COUT_BY"] != DBNull.Value &&
                        oDS.Tables[0].Rows[iCnt]["COUT_BY"].ToString().Trim() != string.Empty)
                    {

                        iErrorFound = 1;
                        drError["ERROR"] = string.Concat(drError["ERROR"], "Document is in check out status\r\n");
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                    }
                    // In fast track each document must also allow fast-track revision. CanFastrack
                    // returns 1 only when FAST_TRACK_REVISABLE is 1, and any other result adds its
                    // text, possibly empty, plus a line break.
                    if (bIsFastTrack)
                    {
                        sFastTrackErr = string.Empty;
                        iCanFastTrack = CanFastrack(iObjID, ref sFastTrackErr);
                        if (iCanFastTrack != 1)
                        {
                            iErrorFound = 1;
                            drError["ERROR"] = string.Concat(drError["ERROR"], sFastTrackErr, "\r\n");
                            drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                        }
                    }
                    if (oDS.Tables[1].Rows.Count > 0)
                    {
                        drErrRow = oDS.Tables[1].Select("OBJECT_ID=" + iObjID);
                        if (drErrRow.Length > 0)
                        {
                            drError["EXT_DCR_ID"] = int.Parse(drErrRow[0]["CR_ID"].ToString());
                            drError["EXT_DCR_STATUS"] = int.Parse(drErrRow[0]["STATUS"].ToString());
                            int.TryParse(drErrRow[0]["STATUS"].ToString(), out iOpenCR);
                            // An open CR already in work-in-progress status is an error, not a CR
                            // to join. The comparison uses CR_STATUS.eWIP, while other open
                            // statuses give eALREADY_HAVE_DCR.
                            if (iOpenCR == (int)SecurLib.CommonGlobals.CR_STATUS.eWIP)
                            {
                                drError["ERROR"] = string.Concat(drError["ERROR"], "Already have a open change request with Work In Progress status\r\n");
                                drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                            }
                            else
                            {
                                drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR;
                                drError["ERROR"] = string.Concat(drError["ERROR"], "Already have a open change request.");
                            }
                        }
                        else if (iErrorFound == 0)
                        {
                            drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
                        }
                    }
                    else if (iErrorFound == 0)
                    {
                        drError["DCR_STATUS"] = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
                    }
                    oDtObjStat.AcceptChanges();
                }
                // The overall result is eCAN_ADD_DCR even when every row holds an error, so
                // callers must read DCR_STATUS row by row.
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eCAN_ADD_DCR;
            }
            catch (Exception oEx)
            {
                sErr = MsgEng.GetMessage("M_14") + oEx.Message;
                return Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
            }
        }

        /// <summary>
        /// Returns the FAST_TRACK_REVISABLE value of the DP_LEVEL_DOC row that shares the
        /// document's GENO_KEY. It returns -1 when there is no row, the value is not a number, or
        /// the query throws. Only 0 sets the M_5352 text, so a -1 from a missing row leaves sErr
        /// empty.
        /// </summary>
        private int CanFastrack(int iDocId, ref string sErr)
        {
            int iRetVal = -1;
            string[] strQry = new string[1];
            DataSet dsSQLSet = new DataSet();
            int iFastTrackRevisable = -1;

            try
            {
                sErr = string.Empty;
                strQry[0] = "*,SELECT FAST_TRACK_REVISABLE FROM DP_LEVEL_DOC DLD " +
                    " INNER JOIN DOC_INFO DI ON DLD.GENO_KEY = DI.GENO_KEY " +
                    " WHERE DI.IDOC_ID = " + iDocId;
                iRetVal = oTools.GetData(oTools.Native, strQry, ref dsSQLSet, ref sErr);
                if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS && dsSQLSet != null &&
                    dsSQLSet.Tables.Count > 0 && dsSQLSet.Tables[0].Rows.Count > 0)
                {
                    int.TryParse(Convert.ToString(dsSQLSet.Tables[0].Rows[0]["FAST_TRACK_REVISABLE"]), out iFastTrackRevisable);
                }
                if (iFastTrackRevisable == 0)
                {
                    sErr = MsgEng.GetMessage("M_5352");
                }
            }
            catch (Exception ex)
            {
                iFastTrackRevisable = -1;
                sErr = (MsgEng.GetMessage("M_5854")) + ex.Message;
            }
            return iFastTrackRevisable;
        }
        /// <summary>
        /// This function will create new DCR added to existing DCR as per Input.
        /// </summary>
        /// <param name="eDcrOrigin">Represents Origin of DCR</param>
        /// <param name="iDCR_ID">ID of the DCR if the iIsAddingToExistingDCR is 1 else this field can be left empty</param>
        /// <param name="oDsReq">Representes DCRs and nature of change Needed ,Cause code etc</param>
        /// <param name="iIsAddingToExistingDCR">Indicate whether new DCR have to be created or attaching new document to existing DCR(0 or 1),If this field is 1 then iDCR_ID is mandatory </param>
        /// <returns>1 for Sucess -1 for error</returns>
        /// 
        public int CreateNewDCR(Shared.Enumerators.ChangeManagement.EDCR_ORIGINS eDcrOrigin,
            ref int iDCR_ID, DataSet oDsReq, int iIsAddingToExistingDCR, bool bForFastTrack, DataSet oDsUpdateFlag,
            ref string sErr)
        {
            // Batch variant: every row of oDsReq.Tables[0] is one object with its request. It
            // creates the CR through CreateCR, or, when attaching outside fast track, writes
            // CR_OBJECTS, CR_REQUEST_DET and next-revision updates for all rows in one ExecuteSQL
            // batch. Commit and rollback work as in the first overload.
            int iTrnStarted = 0;
            int iRefCreationStatus = 0;
            int iRetVal = -1;
            int iRetVal1 = -1;
            int iDCRCreationStatus = -1;
            int iDCRID = -1;
            int iWfTeamId = 0;
            string[] sSql;
            string[] sNonQryStrings = null;
            string sCommitInfo = string.Empty;
            Utilities.DocumentTools oDocTools = new Utilities.DocumentTools(ref oTools);
            System.Collections.ArrayList arlstSqlQueries = new System.Collections.ArrayList();
            DataRow dr = null;
            int iObjectType = -1;
            DataSet dsTemp = new DataSet();
            DataSet dsChkMandCustPropComb = new DataSet();

            try
            {
                // Unlike the first overload, attaching in fast track still runs
                // CheckMandatoryCustomProperties on the target CR.
                if (iIsAddingToExistingDCR == 0)  //checked on adding object only to existing DCR
                {
                    dsTemp = new DataSet();
                    sSql = new string[1];
                    int iGENOKeyRel = 0;
                    sSql[0] = "*,SELECT GENO_KEY FROM GENEALOGY WHERE OBJECT=" + ((int)SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT).ToString();
                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsTemp, ref sErr);
                    if ((iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS) && dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                    {
                        int.TryParse(dsTemp.Tables[0].Rows[0]["GENO_KEY"].ToString(), out iGENOKeyRel);
                        CustomProperties.Custom oCustom = new CustomProperties.Custom(ref oTools);
                        oCustom.ShowCustomCharValues(iGENOKeyRel, 0, 3, ref dsChkMandCustPropComb, 1, 1, true, ref sErr);
                        if (oCustom.CheckMandatoryEntered(dsChkMandCustPropComb, ref sErr) == 0)
                        {
                            MessageBox.Show(MsgEng.GetMessage("M_6390"), oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            iRetVal = -1;
                            return iRetVal;
                        }
                        iRetVal = 1;
                    }
                }
                else
                    iRetVal = oTools.oIShowObj.CheckMandatoryCustomProperties(iDCR_ID);

                if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    sSql = new string[1];
                    oDtDelSqls = new DataTable();
                    if (oDtDelSqls != null)
                    {
                        if (!oDtDelSqls.Columns.Contains("QUERY"))
                        {
                            oDtDelSqls.Columns.Add("QUERY", typeof(string));
                            oDtDelSqls.AcceptChanges();
                        }
                    }
                    // The category defaults to 0 when CR_CATEGORY_MSTR is empty or the query
                    // fails. No error is raised here, unlike the first overload.
                    int iCategoryId = 0;
                    sSql[0] = "*,Select TOP 1 CATEGORY_ID from CR_CATEGORY_MSTR";
                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsTemp, ref sErr);
                    if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS && dsTemp != null && dsTemp.Tables.Count > 0 && dsTemp.Tables[0].Rows.Count > 0)
                    {
                        int.TryParse(dsTemp.Tables[0].Rows[0]["CATEGORY_ID"].ToString(), out iCategoryId);
                    }
                    // The transaction starts after the read-only lookups. Every later return or
                    // throw before iRefCreationStatus is set rolls back.
                    iTrnStarted = oTools.DBTransaction("B", ref sErr);
                    if (iIsAddingToExistingDCR == 0)
                    {
                        // A new CR gets all its objects and requests through CreateCR, with the
                        // mandatory custom values collected above. Any result other than SUCCESS
                        // returns -1 and rolls back. CreateCR has already shown its own dialog.
                        iRetVal = CreateCR(0, ref iDCRID, iCategoryId, oDsReq, dsChkMandCustPropComb, ref sErr);
                        if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                            return -1;
                    }
                    else
                        iDCRID = iDCR_ID;

                    // Attach path outside fast track. Each row carries its own CR_ID and
                    // REQUEST_ID, which go into the statements as given. iDCR_ID only has to be
                    // positive.
                    if (iIsAddingToExistingDCR == 1 && !bIsForFastTrack)   //Attach Document object to existing DCR object
                    {
                        if (iDCR_ID <= 0)
                            throw new Exception(oTools.GetMessage("Failed to create CR.", 305111));

                        //Save in CR_OBJECTS Table
                        sSql = new string[1];

                        for (int i1 = 0; i1 < oDsReq.Tables[0].Rows.Count; i1++)
                        {
                            dr = oDsReq.Tables[0].Rows[i1];
                            int.TryParse(dr["OBJECT_TYPE"].ToString(), out iObjectType);

                            if (oDsReq.Tables[0].Columns.Contains("TEAM_ID"))
                            {
                                // IF NOT EXISTS, keyed on CR, object and revision, turns re-adding
                                // the same object revision into a no-op instead of a duplicate.
                                // TEAM_ID, when the column exists, is stored as a quoted string.
                                sSql[0] = "IF NOT EXISTS (SELECT 1 FROM CR_OBJECTS WHERE CR_ID=" + dr["CR_ID"] +
                                    " AND OBJECT_ID=" + dr["OBJECT_ID"] + " AND INT_REV_NO=" + dr["INT_REV_NO"] + ") " +
                                    "INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO, " +
                                    "WF_TEAM_ID) Values( " + dr["CR_ID"] + "," + dr["OBJECT_ID"] + "," +
                                    iObjectType + "," + dr["INT_REV_NO"] + ",'" + oTools.CompileSQL(dr["TEAM_ID"].ToString()) + "')";
                            }
                            else
                            {
                                sSql[0] = "IF NOT EXISTS (SELECT 1 FROM CR_OBJECTS WHERE CR_ID=" + dr["CR_ID"] +
                                    " AND OBJECT_ID=" + dr["OBJECT_ID"] + " AND INT_REV_NO=" + dr["INT_REV_NO"] + ") " +
                                    "INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO) Values( " +
                                    dr["CR_ID"] + "," + dr["OBJECT_ID"] + "," + iObjectType + "," + dr["INT_REV_NO"] + ")";
                            }
                            arlstSqlQueries.Add(sSql[0]);

                            // The request row is inserted every time, even when the object row
                            // already existed, so repeating a call adds more request rows for the
                            // same object.
                            sSql[0] = "INSERT INTO CR_REQUEST_DET(CR_ID," +
                            "REQUEST_ID,REQUEST_BY,REQUEST_ON,LAST_EDITED_BY," +
                            "LAST_EDITED_ON,DESC_OF_CHANGE_NEEDED," +
                            "REASON_FOR_CHANGE,REQUEST_STATUS,CAUSE_CODE," +
                            "PRIORITY,REQUEST_REMARKS,OBJECT_ID,OBJECT_TYPE ) VALUES(" + dr["CR_ID"].ToString() + "," +
                            dr["REQUEST_ID"].ToString() + ",'" + oTools.CompileSQL(dr["REQUEST_BY"].ToString()) + "','" +
                            oTools.CompileSQL(dr["REQUEST_ON"].ToString()) + "','" + oTools.CompileSQL(dr["LAST_EDITED_BY"].ToString()) + "','" +
                            oTools.CompileSQL(dr["LAST_EDITED_ON"].ToString()) + "','" + oTools.CompileSQL(dr["DESC_OF_CHANGE_NEEDED"].ToString()) + "','" +
                            oTools.CompileSQL(dr["REASON_FOR_CHANGE"].ToString()) + "'," + dr["REQUEST_STATUS"].ToString() + "," +
                            dr["CAUSE_CODE"].ToString() + "," + dr["PRIORITY"].ToString() + ",'" +
                            oTools.CompileSQL(dr["REQUEST_REMARKS"].ToString()) + "'," +
                            dr["OBJECT_ID"].ToString() + "," + iObjectType + ")";
                            arlstSqlQueries.Add(sSql[0]);

                            // Documents get a next-revision UPDATE only when all seven
                            // next-revision columns exist. The optional fields are set only when
                            // non-empty. This is the per-row form of UpdateNextRevDetails, also
                            // keyed on INT_REV_NO.
                            if (iObjectType == (int)SecurLib.Nucleus_Objects.DOCUMENT &&
                                (oDsReq.Tables[0].Columns.Contains("NEXT_REVISION_NO") &&
                                oDsReq.Tables[0].Columns.Contains("NEXT_USER_REV_NO") &&
                                oDsReq.Tables[0].Columns.Contains("NEXT_LCS_CODE") &&
                                oDsReq.Tables[0].Columns.Contains("NEXT_LCS_REV_SERIES_ID") &&
                                oDsReq.Tables[0].Columns.Contains("NEXT_LCS_REV_INDEX") &&
                                oDsReq.Tables[0].Columns.Contains("NEXT_REV_INDEX") &&
                                oDsReq.Tables[0].Columns.Contains("IS_LCS_USER_REV_NO_OVERRIDEN")
                                ))
                            {
                                sSql[0] = "UPDATE CR_OBJECTS SET " +
                                " NEXT_REVISION_NO ='" + oTools.CompileSQL(dr["NEXT_REVISION_NO"].ToString()) + "'" +
                                ",NEXT_USER_REV_NO_VALUE ='" +
                                oTools.CompileSQL(dr["NEXT_USER_REV_NO"].ToString()) + "'";
                                if (dr["NEXT_LCS_CODE"].ToString() != string.Empty)
                                {
                                    sSql[0] = sSql[0] + ",NEXT_LCS_CODE ='" +
                                    oTools.CompileSQL(dr["NEXT_LCS_CODE"].ToString()) +
                                    "'";
                                }
                                if (dr["NEXT_LCS_REV_SERIES_ID"].ToString() != string.Empty)
                                {
                                    sSql[0] = sSql[0] + ",NEXT_LCS_REV_SERIES_ID =" +
                                    dr["NEXT_LCS_REV_SERIES_ID"].ToString();
                                }
                                if (dr["NEXT_LCS_REV_INDEX"].ToString() != string.Empty)
                                {
                                    sSql[0] = sSql[0] + ",NEXT_USER_REV_NO_INDEX =" +
                                    dr["NEXT_LCS_REV_INDEX"].ToString();
                                }
                                if (dr["NEXT_REV_INDEX"].ToString() != string.Empty)
                                {
                                    sSql[0] = sSql[0] + ",NEXT_REV_NO_INDEX =" +
                                    dr["NEXT_REV_INDEX"].ToString();
                                }
                                if (dr["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString() != string.Empty)
                                {
                                    sSql[0] = sSql[0] + ",IS_LCS_USER_REV_NO_OVERRIDEN =" +
                                    dr["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString();
                                }
                                sSql[0] = sSql[0] + " WHERE CR_ID=" +
                                dr["CR_ID"].ToString() + " AND OBJECT_ID=" +
                                dr["OBJECT_ID"].ToString() + " AND INT_REV_NO=" +
                                dr["INT_REV_NO"].ToString();
                                arlstSqlQueries.Add(sSql[0]);
                            }
                        }
                        iRetVal = 0;
                        // All statements run in one ExecuteSQL call, so either the whole batch
                        // succeeds or its failure is thrown. With no rows nothing runs, and the
                        // path still reports 1.
                        if (arlstSqlQueries.Count > 0)
                        {
                            sNonQryStrings = new string[arlstSqlQueries.Count];
                            sSql = new string[arlstSqlQueries.Count];
                            arlstSqlQueries.CopyTo(sNonQryStrings);
                            iRetVal = oTools.ExecuteSQL(oTools.Native, sNonQryStrings, ref sSql, ref sErr);
                            if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                            {
                                iRetVal1 = -1;
                                throw new Exception(sErr);
                            }
                            iRetVal1 = 1;
                        }

                        sCommitInfo = "New object(s)/request(s) added to an existing CR successfully";
                        iDCRCreationStatus = 1;
                        iRetVal1 = 1;
                    }
                    else
                    {
                        // New CR, or fast track whether new or attach. The origin check applies
                        // only outside fast track. Rows whose TEAM_ID is 1 get their workflow
                        // routing users copied into CR_ROUTING_USERS. A missing TEAM_ID column
                        // makes the row indexer throw, which ends in the catch.
                        if (iIsAddingToExistingDCR == 0 || bIsForFastTrack)
                        {
                            if (!bIsForFastTrack)
                            {
                                if (eDcrOrigin == Shared.Enumerators.ChangeManagement.EDCR_ORIGINS.eWORKSPACE)
                                {
                                    iRetVal1 = -1;
                                    throw new Exception(oTools.GetMessage("You cannot create a new CR from workspace", 305111) + "workspace.");
                                }
                            }
                            //Save in CR_ROUTING_USERS Table
                            DataRow oRw = null;
                            oRw = oDsReq.Tables[0].Rows[0];
                            for (int i = 0; i < oDsReq.Tables[0].Rows.Count; i++)
                            {
                                oRw = oDsReq.Tables[0].Rows[i];
                                int.TryParse(oRw["TEAM_ID"].ToString(), out iWfTeamId);
                                if (iWfTeamId == 1)
                                {
                                    iRetVal = 0;
                                    // INSERT ... SELECT DISTINCT copies every recipient in the
                                    // object's workflow routing history. The row's OBJECT column
                                    // supplies the WF_RUN object type code, and OBJECT_TYPE is
                                    // stored quoted.
                                    sSql[0] = "INSERT INTO CR_ROUTING_USERS(CR_ID, " +
                                        "OBJECT_ID, OBJECT_TYPE, LOGIN_NAME)" +
                                        "SELECT DISTINCT " + iDCRID + "," +
                                        oRw["OBJECT_ID"] + ",'" +
                                        oTools.CompileSQL(oRw["OBJECT_TYPE"].ToString()) + "', RH.SENT_TO" +
                                        " FROM WF_RUN WR " +
                                        " INNER JOIN WF_RUN_ROUTING_HISTORY RH ON RH.RUN_ID = WR.RUN_ID " +
                                        " WHERE WR.OBJECT_TYPE = '" + oTools.CompileSQL(oRw["OBJECT"].ToString()) +
                                        " ' AND WR.OBJECT_ID =" +
                                        oRw["OBJECT_ID"].ToString();
                                    arlstSqlQueries.Add(sSql[0]);
                                }


                            }

                            if (arlstSqlQueries.Count > 0)
                            {
                                sNonQryStrings = new string[arlstSqlQueries.Count];
                                sSql = new string[arlstSqlQueries.Count];
                                arlstSqlQueries.CopyTo(sNonQryStrings);
                                iRetVal = oTools.ExecuteSQL(oTools.Native, sNonQryStrings, ref sSql, ref sErr);
                            }
                            // When nothing was queued, this tests the last value of iRetVal:
                            // CreateCR's result on the new-CR path, or the category lookup's
                            // result when attaching in fast track.
                            if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                            {
                                iRetVal1 = -1;
                                throw new Exception(sErr);
                            }
                            iRetVal1 = 1;

                            #region DocumentFromPrsnalFolder
                            // Fast track leaves iDCRCreationStatus at -1, so the commit happens
                            // without a dialog, as in the first overload.
                            if (!bIsForFastTrack)
                            {
                                if (iIsAddingToExistingDCR == 1)
                                {
                                    iDCRCreationStatus = 1;
                                    sCommitInfo = "Selected object added to an existing CR successfully";
                                }
                                else
                                {
                                    iDCRCreationStatus = 1;
                                    sCommitInfo = "New open CR created successfully";
                                }
                            }
                            iRetVal1 = 1;
                            iDCR_ID = iDCRID;
                            #endregion
                        }
                    }

                    // The "New Change request created" log entry is written on every path that
                    // reaches this point, including attaching to an existing CR.
                    oTools.WriteLog(Shared.Enumerators.LogOperations.NEW, Shared.Enumerators.Objects.CR,
                                   iDCRID, 0, 0, "New Change request created", ref sErr);

                    // NumberGen status is updated only outside fast track, with the flags the
                    // caller passed in.
                    if (!bIsForFastTrack)
                    {
                        NumberGenerator.NumberGen oNumGenObj = new NumberGenerator.NumberGen(ref oTools);
                        iRetVal = oNumGenObj.Update_Status(oDsUpdateFlag);
                    }

                    // The personal-folder link runs after all rows are written. A failure throws
                    // and rolls everything back.
                    if (FolderID > 0)
                    {
                        if (oDocTools.UpdateInPersonalFolder(FolderID, iDCRID, ref sErr) < 0)
                        {
                            throw new Exception(sErr);
                        }
                    }
                    // Only reaching this point lets finally commit.
                    iRefCreationStatus = 1;

                    return iRetVal1;

                }
                return iRetVal1;
            }
            catch (Exception oEx)
            {
                sErr = oEx.Message;
                return iRetVal1;
            }
            finally
            {
                if ((iTrnStarted == 1) && (iRefCreationStatus == 1))
                {
                    iRetVal = oTools.DBTransaction("C", ref sErr);
                    #region ShowCommitInfor
                    if (iDCRCreationStatus == 1)
                    {
                        MessageBox.Show(oTools.GetMessage(sCommitInfo, 305119, false), oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    #endregion ShowCommitInfor

                }
                else if ((iTrnStarted == 1) && (iRefCreationStatus == 0))
                {
                    iRetVal = oTools.DBTransaction("R", ref sErr);
                }
                if (sErr == MsgEng.GetMessage("M_7129"))
                    sErr = "";
                oTools.Msg();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        public int CheckNextSeriesIsDefined(int iRevSeriesID, int iInternalRevNo)
        {
            // Returns 1 when the next internal revision in the series has an EXTERNAL_REV_NO, or
            // when the user chooses to continue without one. Returns -1 on No, on a query failure
            // after an error dialog, or on exception.
            string[] sSql = new string[1];
            string sErr = string.Empty;
            int iRetVal = -1;
            DataSet ODs = new DataSet();
            try
            {
                // Looks one step ahead. Example: series 4 at internal revision 2 is checked for an
                // entry at revision 3.
                iInternalRevNo = iInternalRevNo + 1;
                sSql[0] = "*, select EXTERNAL_REV_NO from REV_SERIES_DTL_MSTR where " +
                    " REV_SERIES_ID = " + iRevSeriesID +
                    " and  INTERNAL_REV_NO = " + iInternalRevNo;
                iRetVal = oTools.GetData(oTools.Native, sSql, ref ODs, ref sErr);
                if ((iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS))
                {
                    MessageBox.Show(MsgEng.GetMessage("M_15") + sErr, oTools.ApplicationName,
                                       MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return -1;
                }
                else
                {
                    if (ODs != null && ODs.Tables.Count > 0)
                    {
                        if (ODs.Tables[0].Rows.Count > 0)
                        {
                            // A blank label and a missing row both ask the M_2051 Yes/No question.
                            // Yes falls through to return 1.
                            if (ODs.Tables[0].Rows[0]["EXTERNAL_REV_NO"].ToString().Trim() == "")
                            {
                                if (MessageBox.Show(MsgEng.GetMessage("M_2051"), oTools.ApplicationName,
                                       MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                                    return -1;
                            }
                        }
                        else//if dont have dtls mesage no EXTERNAL_REV_NO defined
                        {
                            if (MessageBox.Show(MsgEng.GetMessage("M_2051"), oTools.ApplicationName,
                                      MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.No)
                                return -1;
                        }
                    }
                    else
                    {
                        // A null or table-less result is treated as an error with M_4310 and no
                        // prompt.
                        MessageBox.Show(MsgEng.GetMessage("M_4310"), oTools.ApplicationName,
                                       MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return -1;
                    }
                }
                return 1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// To check whether new rev series defined or not...
        /// </summary>
        /// <param name="iRevSeriesID"></param>
        /// <param name="iInternalRevNo"></param>
        /// <returns></returns>
        public int CheckNextSeriesIsDefined(int iRevSeriesID, int iInternalRevNo, ref string sErr)
        {
            // Silent variant of the same lookup. A missing or blank next label sets M_6441 in sErr
            // and returns -1, and only a GetData result of -1 counts as a query failure.
            string[] sSql = new string[1];
            int iRetVal = -1;
            DataSet ODs = new DataSet();
            sErr = string.Empty;
            try
            {
                iInternalRevNo = iInternalRevNo + 1;
                sSql[0] = "*, select EXTERNAL_REV_NO from REV_SERIES_DTL_MSTR where " +
                    " REV_SERIES_ID = " + iRevSeriesID +
                    " and  INTERNAL_REV_NO = " + iInternalRevNo;
                iRetVal = oTools.GetData(oTools.Native, sSql, ref ODs, ref sErr);
                if (iRetVal == -1)
                {
                    return -1;
                }
                else
                {
                    if (ODs != null && ODs.Tables.Count > 0)
                    {
                        if (ODs.Tables[0].Rows.Count > 0)
                        {
                            if (ODs.Tables[0].Rows[0]["EXTERNAL_REV_NO"].ToString().Trim() == "")
                            {
                                sErr = MsgEng.GetMessage("M_6441");
                                return -1;
                            }
                        }
                        else
                        {
                            sErr = MsgEng.GetMessage("M_6441");
                            return -1;
                        }
                    }
                    else
                    {
                        sErr = MsgEng.GetMessage("M_4310");
                        return -1;
                    }
                }
                return 1;
            }
            catch
            {
                return -1;
            }
        }

        //Check Access Right
        /// <summary>
        /// This Function can be used to Check the Current Users' Document Right
        /// </summary>
        /// <param name="voDocId">Document ID</param>
        /// <param name="dsDCRRequests">Existing Doc. CRs</param>
        /// <param name="vbModuleSecurity">Weather need to check module security or not.. it should be false as default</param>
        /// <param name="vbShowMessage">wheather need to show err. messages or not</param>
        /// <returns>Values (1=success, -1 failed)</returns>
        public int GetUserDocumentSecurity(object voDocId,
            DataSet dsDCRRequests,
            bool vbModuleSecurity, bool vbShowMessage)
        {
            // Requires CERTIFY rights on the document and, when vbModuleSecurity is set, ACCESS
            // rights on the change-management module. Returns 1 when granted, and -1 when denied
            // or on exception, for example a non-numeric document id. Dialogs appear only when
            // vbShowMessage is set and the security helper supplied text.
            int iRetVal = 1;
            string sErr = "";
            bRight = false;
            try
            {
                if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                if (voDocId == null)
                {
                    if (vbShowMessage)
                        MessageBox.Show(oTools.GetMessage("Invalid Document specified, Closing.",
                            305165), oTools.ApplicationName, MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);

                    return iRetVal;
                }

                bRight = false;
                if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                // The document id is parsed from the object's text, so any numeric value or
                // numeric string is accepted.
                bRight = oNewSecurity.SM_CheckSecurity
                    (SecurLib.Nucleus_Objects.DOCUMENT, int.Parse(voDocId.ToString()),
                    oTools.LoginName, WSecurity.CSecurity.SecurityAccess.CERTIFY, ref sErr);
                if (bRight == false)
                {
                    if (vbShowMessage && sErr.Length > 0)
                        MessageBox.Show(sErr, oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    iRetVal = -1;
                    return iRetVal;
                }

                iRetVal = 1;

                //Check module security
                if (vbModuleSecurity)
                {
                    // The module right is checked with object id -1, which asks about the module
                    // itself, not a specific object.
                    if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                    bRight = oNewSecurity.SM_CheckSecurity
                        (SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT, -1,
                        oTools.LoginName, WSecurity.CSecurity.SecurityAccess.ACCESS, ref sErr);
                    if (bRight == false)
                    {
                        if (vbShowMessage && sErr.Length > 0)
                            MessageBox.Show(sErr, oTools.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        iRetVal = -1;
                    }
                    else
                    {
                        iRetVal = 1;
                    }
                    if (iRetVal == -1)
                        return iRetVal;
                }

                if (dsDCRRequests == null)
                {
                    bRight = false;
                    if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                    bRight = oNewSecurity.SM_CheckSecurity
                        (SecurLib.Nucleus_Objects.DOCUMENT, int.Parse(voDocId.ToString()),
                        oTools.LoginName, WSecurity.CSecurity.SecurityAccess.CERTIFY, ref sErr);
                    if (bRight == false)
                    {
                        if (vbShowMessage && sErr.Length > 0)
                            MessageBox.Show(sErr, oTools.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        iRetVal = -1;
                        return iRetVal;
                    }
                    iRetVal = 1;
                }
            }
            catch (Exception oEx)
            {
                sErr = oEx.Message;
                iRetVal = -1;
            }
            return iRetVal;
        }

        public int GetObjectCRRaiseSecurity(object voObjID, int iObjType, DataSet dsDCRRequests,
            bool vbModuleSecurity, bool vbShowMessage)
        {
            // No try/catch here, so a non-numeric id makes int.Parse throw to the caller. Dialogs
            // for denied module or document rights appear regardless of vbShowMessage, while the
            // M_4885 and M_4887 messages respect it.
            int iRetVal = -1;
            string sErr = "";
            if (voObjID == null)
            {
                if (vbShowMessage)
                    MessageBox.Show(oTools.GetMessage("Invalid object specified, Closing.",
                        305165), oTools.ApplicationName, MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);

                return iRetVal;
            }
            if (vbModuleSecurity)
            {
                bRight = false;
                if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                bRight = oNewSecurity.SM_CheckSecurity
                    (SecurLib.Nucleus_Objects.CHANGE_MANAGEMENT, -1,
                    oTools.LoginName, WSecurity.CSecurity.SecurityAccess.ACCESS, ref sErr);
                if (bRight == false)
                {
                    if (sErr.Length > 0)
                        MessageBox.Show(sErr, oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    iRetVal = -1;
                }
                else
                {
                    iRetVal = 1;
                }
                if (iRetVal == -1)
                    return iRetVal;
            }

            // With no existing request data, documents need CERTIFY rights, BOMs and parts pass,
            // and any other object type is refused.
            if (dsDCRRequests == null)
            {
                if (iObjType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                {
                    bRight = false;
                    if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                    bRight = oNewSecurity.SM_CheckSecurity
                        (SecurLib.Nucleus_Objects.DOCUMENT, int.Parse(voObjID.ToString()),
                        oTools.LoginName, WSecurity.CSecurity.SecurityAccess.CERTIFY, ref sErr);
                    if (bRight == false)
                    {
                        if (sErr.Length > 0)
                            MessageBox.Show(sErr, oTools.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        iRetVal = -1;
                        return iRetVal;
                    }
                    iRetVal = 1;
                }
                else if (iObjType == (int)SecurLib.Nucleus_Objects.BOM_HEADER)
                {
                    iRetVal = 1;
                }
                else if (iObjType == (int)SecurLib.Nucleus_Objects.PART)
                {
                    iRetVal = 1;
                }
                else
                {
                    iRetVal = -2;
                }
                if (iRetVal != 1)
                {
                    if (vbShowMessage)
                        MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_4885"), 305169), oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    iRetVal = -1;
                }
                if (iRetVal == -2)
                {
                    if (vbShowMessage)
                        MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_1874"), 305169), oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    iRetVal = -1;
                }
            }
            //Check the security for already existing objects.
            if ((dsDCRRequests != null && dsDCRRequests.Tables.Count > 0 &&
                dsDCRRequests.Tables["DCR_SHEETS"].Rows.Count > 0))
            {
                // Every object already listed in DCR_SHEETS is checked again. The first document
                // without CERTIFY rights stops the loop with -1. A data set that has tables must
                // include DCR_SHEETS, because a missing one makes Tables[...] return null.
                iRetVal = 1;
                foreach (DataRow oDataRow in dsDCRRequests.Tables["DCR_SHEETS"].Rows)
                {
                    iObjType = Convert.ToInt32(oDataRow["OBJECT_TYPE"].ToString());
                    if (iObjType == (int)SecurLib.Nucleus_Objects.DOCUMENT)
                    {
                        bRight = false;
                        if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                        bRight = oNewSecurity.SM_CheckSecurity
                            (SecurLib.Nucleus_Objects.DOCUMENT, int.Parse(oDataRow["OBJECT_ID"].ToString()),
                            oTools.LoginName, WSecurity.CSecurity.SecurityAccess.CERTIFY, ref sErr);
                        if (bRight == false)
                        {
                            iRetVal = -1;

                        }
                        else
                        {
                            iRetVal = 1;
                        }
                    }
                    else if (iObjType == (int)SecurLib.Nucleus_Objects.BOM_HEADER)
                    {
                        iRetVal = 1;
                    }
                    else if (iObjType == (int)SecurLib.Nucleus_Objects.PART)
                    {
                        iRetVal = 1;
                    }
                    if (iRetVal != 1)
                    {
                        if (vbShowMessage)
                            MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_4887"), 305171), oTools.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        iRetVal = -1;
                        break;
                    }
                    if (iRetVal == -2)
                    {
                        if (vbShowMessage)
                            MessageBox.Show(oTools.GetMessage(MsgEng.GetMessage("M_1852"), 305169), oTools.ApplicationName,
                                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        iRetVal = -1;
                    }
                }
            }
            return iRetVal;
        }

        public int GetBOMRight(object voObjId, WSecurity.CSecurity.SecurityAccess eBOMRight)
        {
            // Returns 1 when the user holds eBOMRight on the BOM, and -1 when denied, with a
            // dialog if the helper gave text. Returns -2 when an exception occurs, such as a null
            // or non-numeric id, and logs it.
            int iRetVal = -1;
            int iRetVal1 = -1;
            string sErr = string.Empty;
            try
            {

                if (oNewSecurity == null) oNewSecurity = new WSecurity.CSecurity(ref oTools);
                bRight = false;
                bRight = oNewSecurity.SM_CheckSecurity
                    (SecurLib.Nucleus_Objects.BOM_HEADER, int.Parse(voObjId.ToString()),
                    oTools.LoginName, eBOMRight, ref sErr);
                if (bRight == false)
                {
                    if (sErr.Length > 0)
                        MessageBox.Show(sErr, oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    iRetVal1 = -1;
                    return iRetVal1;
                }
                iRetVal1 = 1;
                return iRetVal1;
            }
            catch (Exception oEx)
            {
                iRetVal = -2;
                try
                {
                    oTools.ErrorLog(oEx.ToString(), oEx.Message, "", "CRPublicTools", "DCRBL");
                }
                catch { }
            }
            return iRetVal;
        }

        /// <summary>
        /// This function will return Maximum assigned ID of DCR.
        /// </summary>
        /// <returns>Returns the next ID, 0 on failure</returns>
        public int GetMaxID()
        {
            // Returns the value of the NEXT_CR_ID counter in SYS_COUNTERS as produced by
            // GetNextID. Returns 0 when that call reports below 1 or throws, so callers must treat
            // 0 as failure.
            string strErrMsg = string.Empty;
            int iStatus = -1;

            try
            {
                if (oTools.GetNextID("NEXT_CR_ID", "SYS_COUNTERS", ref iStatus, ref strErrMsg) < 1)
                    return 0;
                try
                {
                    return iStatus;
                }
                catch (Exception oExp)
                {
                    try
                    {
                        oTools.ErrorLog(oExp.ToString(), oExp.Message, "", "CRPublicTools", "DCRBL");
                    }
                    catch { }
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        public Shared.Enumerators.ChangeManagement.EDCR_STATUS GetDCRstatus(int viDcrId)
        {
            // Reads CR_MST.STATUS for one CR and maps it with the object overload. A failed query,
            // a missing row or a null data set all give eUNKNOWN.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            DataSet oDS = null;
            strQry = new string[1];
            strQry[0] = "*,SELECT STATUS FROM CR_MST WHERE CR_ID = " + viDcrId;
            try
            {
                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal == -1 || oDS.Tables[0].Rows.Count < 1)
                    return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eUNKNOWN;
                return GetDCRstatus(oDS.Tables[0].Rows[0][0]);
            }
            catch
            {
                return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eUNKNOWN;
            }
        }

        /// <summary>
        /// This function translate status code from database to a valid Enum
        /// </summary>
        /// <param name="voStatus">Document Status code</param>
        /// <returns>Status Enum</returns>
        public Shared.Enumerators.ChangeManagement.EDCR_STATUS GetDCRstatus(object voStatus)
        {
            // Maps stored codes 0 to 5 onto EDCR_STATUS. Any other number, an empty or DBNull
            // value, and null all give eUNKNOWN. Example: 4 maps to eFORWARDED and 6 to eUNKNOWN.
            try
            {
                switch (int.Parse(voStatus.ToString()))
                {
                    case 0: return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eINITIATED;
                    case 1: return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eWORK_IN_PROGRESS;
                    case 2: return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED_TO_CONCURRENCE;
                    case 3: return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eCLOSED_CONCURRENTLY_COMPLETED;
                    case 4: return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eFORWARDED;
                    case 5: return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eCONCURRENTLY_CLOSED;
                }
            }
            catch
            {
            }
            return Shared.Enumerators.ChangeManagement.EDCR_STATUS.eUNKNOWN;
        }

        /// <summary>
        /// This function veryfies whether the entered reason is already using in the database
        /// </summary>
        /// <param name="sReasonChange"></param>
        /// <returns></returns>
        public int Can_DeleteReasonForChange(string sReasonChange)
        {
            // Returns 0 when the reason text is used by any CR or DCN request, 1 when no request
            // uses it, and -1 when the query fails. Matching is on the exact text after
            // CompileSQL.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            strQry = new string[3];
            DataSet oDS = new DataSet();
            strQry[0] = " *,SELECT count(*) FROM CR_REQUEST_DET WHERE REASON_FOR_CHANGE='" + oTools.CompileSQL(sReasonChange) + "' ";
            strQry[1] = " *,SELECT count(*) FROM DCN_REQUEST_DET WHERE REASON_FOR_CHANGE='" + oTools.CompileSQL(sReasonChange) + "' ";
            strQry[2] = " *,SELECT count(*)FROM CHG_REASON_MSTR WHERE REASON_DESCR='" + oTools.CompileSQL(sReasonChange) + "'";
            try
            {
                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                // Only the CR and DCN request counts decide the result. A missing row in either
                // table throws, and the catch returns -1.
                if (Convert.ToInt32(oDS.Tables[0].Rows[0][0]) != 0 || Convert.ToInt32(oDS.Tables[1].Rows[0][0]) != 0)
                {
                    iRetVal = 0;
                }
                else
                {
                    iRetVal = 1;
                }
                return iRetVal;
            }
            catch { return -1; }

        }

        /// <summary>
        /// This function veryfies whether the entered cause code is already using in the database
        /// </summary>
        /// <param name="iCauseCode"></param>
        /// <returns></returns>
        public int Can_DeleteCauseCode(int iCauseCode)
        {
            // Same rule for cause codes: 0 when any CR or DCN request uses the code, 1 when none
            // does, -1 on failure.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            strQry = new string[3];
            DataSet oDS = new DataSet();
            strQry[0] = "*,SELECT count(*) FROM CR_REQUEST_DET WHERE CAUSE_CODE= " + iCauseCode;
            strQry[1] = "*,SELECT count(*) FROM DCN_REQUEST_DET WHERE CAUSE_CODE= " + iCauseCode;
            strQry[2] = "*,SELECT count(*) FROM CAUSE_CODE_MSTR WHERE CAUSE_CODE= " + iCauseCode;
            try
            {
                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                if (Convert.ToInt32(oDS.Tables[0].Rows[0][0]) != 0 || Convert.ToInt32(oDS.Tables[1].Rows[0][0]) != 0)
                {
                    iRetVal = 0;
                }
                else
                {
                    iRetVal = 1;
                }
                return iRetVal;
            }
            catch { return -1; }
        }

        /// <summary>
        /// This function veryfies whether the entered change narrator is already using in the database
        /// </summary>
        /// <param name="iDcn"></param>
        /// <param name="iDcr"></param>
        /// <param name="sChangeNarr"></param>
        /// <returns></returns>
        public int Can_DeleteChangeNarator(int iDcn, int iDcr, string sChangeNarr)
        {
            // Same rule for change descriptions. Tables 0 (CR requests) and 2 (DCN requests)
            // decide, so the query order differs from the other two checks.
            int iRetVal = -1;
            string sErr = "";
            string[] strQry;
            strQry = new string[3];
            DataSet oDS = new DataSet();
            strQry[0] = "*,SELECT count(*) FROM CR_REQUEST_DET WHERE DESC_OF_CHANGE_NEEDED='" + oTools.CompileSQL(sChangeNarr) + "' ";
            strQry[1] = "*,SELECT count(*) FROM CHG_REQ_NARR_MSTR WHERE REQ_NARRATION='" + oTools.CompileSQL(sChangeNarr) + "'";
            strQry[2] = "*,SELECT count(*) FROM DCN_REQUEST_DET WHERE DESC_OF_CHANGE_NEEDED='" + oTools.CompileSQL(sChangeNarr) + "' ";
            try
            {
                iRetVal = oTools.GetData(oTools.Native, strQry, ref oDS, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                if (Convert.ToInt32(oDS.Tables[0].Rows[0][0]) != 0 || Convert.ToInt32(oDS.Tables[2].Rows[0][0]) != 0)
                {
                    iRetVal = 0;
                }
                else
                {
                    iRetVal = 1;

                }
                return iRetVal;
            }
            catch { return -1; }
        }

        //This function will create part for a Document based in the configuration during the create CR
        /// <summary>
        /// This Function will create child object as PART for ther current Document object
        /// based on the configutaion in CC object
        /// </summary>
        /// <param name="roDRow">DataRow of all details for the Document </param>
        /// <param name="iDocID">Document Id</param>
        /// <param name="iDCRID">Dcr Id</param>
        /// <returns>Values (1=success, -1 failed</returns>
        public int AutoCreatePartObject(DataRow roDRow, int iDocID, int iDCRID)
        {
            // Adds to the CR the released parts that the document links with LINK_TYPE 0 and that
            // are not yet in this CR, each with a copy of the document's request. Runs inside the
            // caller's transaction. Returns -1 when configuration turns this off or any part is
            // refused, which can leave earlier parts already inserted. Otherwise returns the last
            // statement's result.
            DataSet dsUpdate = null;
            string[] sSql = new string[1];
            int iRetVal = -1;
            string sErr = "";
            int iGenoKey = 0;
            string[] sNonQryStrings = null;
            DataSet dsRequestId = null;
            int iEXTDCRId = -1;
            int iRequestId = -1;
            bool bPartCreation = false;
            try
            {
                Shared.Enumerators.ChangeManagement.EDOC_STATUS eDocStat = Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR;
                Shared.Enumerators.ChangeManagement.EDCR_STATUS eDcrStatus = Shared.Enumerators.ChangeManagement.EDCR_STATUS.eUNKNOWN;
                // IS_CR_REQ_PART 0 turns the feature off. A failed query or a missing row does
                // not, and the method goes on to CONFIG_PART.
                sSql[0] = "*, Select IS_CR_REQ_PART from CONFIG_CR";
                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsUpdate, ref sErr);
                if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    if (dsUpdate != null && dsUpdate.Tables.Count > 0 && dsUpdate.Tables[0].Rows.Count > 0)
                    {
                        int iPart = 0;
                        int.TryParse(dsUpdate.Tables[0].Rows[0]["IS_CR_REQ_PART"].ToString(), out iPart);
                        if (iPart == 0)
                        {
                            return -1;
                        }
                    }
                }
                // REL_PART_ON_DOC_REL must also be exactly 1. An empty value counts as off.
                sSql[0] = "*, Select REL_PART_ON_DOC_REL  from CONFIG_PART ";
                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsUpdate, ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                    throw new Exception("Unable to fetch part settings.");
                if (dsUpdate != null && dsUpdate.Tables.Count > 0 && dsUpdate.Tables[0].Rows.Count > 0)
                {
                    if (dsUpdate.Tables[0].Rows[0]["REL_PART_ON_DOC_REL"].ToString() != string.Empty &&
                        Convert.ToInt32(dsUpdate.Tables[0].Rows[0]["REL_PART_ON_DOC_REL"]) == 1)
                    {
                        bPartCreation = true;
                    }
                }
                if (!bPartCreation)
                    return -1;
                // The NOT EXISTS clause skips parts that are already in this CR at any revision.
                sSql[0] = "*,SELECT DISTINCT PART_DOCUMENTS.PART_ID, PART_NO, PART_DESC,INT_REV_NO FROM PART_DOCUMENTS INNER JOIN PART_MASTER " +
                                    " ON PART_DOCUMENTS.PART_ID= PART_MASTER.PART_ID WHERE PART_DOCUMENTS.IDOC_ID = " + iDocID + " AND " +
                                    " PART_DOCUMENTS.LINK_TYPE=0 AND PART_MASTER.PART_STATUS=" + (int)SecurLib.Part_Status.eRELEASED + " AND NOT EXISTS " +
                                    "(SELECT PM.PART_ID FROM PART_MASTER PM INNER JOIN CR_OBJECTS CO ON PM.PART_ID=CO.OBJECT_ID " +
                                    " AND CO.OBJECT_TYPE=" + (int)SecurLib.Nucleus_Objects.PART + " WHERE " +
                                    " PM.PART_ID=PART_DOCUMENTS.PART_ID  AND CO.CR_ID=" + iDCRID + ")";

                iRetVal = oTools.GetData(oTools.Native, sSql, ref dsUpdate, ref sErr);
                if (iRetVal == (int)SecurLib.ReturnCode_Nucleus.FAILURE)
                {
                    throw new Exception(oTools.GetMessage("Collecting part details failed...\n\n", 305113));
                }
                foreach (DataRow drow in dsUpdate.Tables[0].Rows)
                {
                    // Each part goes through the single-part check, which may show its own
                    // dialogs. A part already in this CR, a part in another open CR, or a part
                    // failing the check stops the whole loop with -1.
                    eDocStat = CanHaveChangeRequestForPart(System.Convert.ToInt32(drow["PART_ID"].ToString()), ref iEXTDCRId, ref eDcrStatus);
                    if (iEXTDCRId == iDCRID)
                    {
                        MessageBox.Show(MsgEng.GetMessage("M_3124"), oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return -1;
                    }
                    else if (eDocStat == Shared.Enumerators.ChangeManagement.EDOC_STATUS.eALREADY_HAVE_DCR)
                    {
                        MessageBox.Show(MsgEng.GetMessage("M_3125"), oTools.ApplicationName,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return -1;
                    }

                    else if (eDocStat == Shared.Enumerators.ChangeManagement.EDOC_STATUS.eSYSTEM_ERROR)
                    {
                        return -1;
                    }
                    DataSet _dsTemp = new DataSet();
                    sSql[0] = "*,Select GENO_KEY from PART_MASTER where PART_ID=" + drow["PART_ID"].ToString();
                    iRetVal = oTools.GetData(oTools.Native, sSql, ref _dsTemp, ref sErr);
                    if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                    if (_dsTemp == null && _dsTemp.Tables.Count == 0 && _dsTemp.Tables[0].Rows.Count == 0)
                    {
                    }
                    else
                    {
                        int.TryParse(_dsTemp.Tables[0].Rows[0]["GENO_KEY"].ToString(), out iGenoKey);
                    }
                    // A part without a genealogy key of at least 1 also stops the method with -1.
                    if (iGenoKey < 1)
                    {
                        return -1;
                    }

                    //Save in CR_OBJECTS Table
                    sSql[0] = " INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO , WF_TEAM_ID) VALUES (" +
                                        iDCRID + "," + drow["PART_ID"].ToString() + "," + (int)SecurLib.Nucleus_Objects.PART + "," +
                                        drow["INT_REV_NO"].ToString() +
                                        ",0)";
                    // The part joins the CR at its current revision with WF_TEAM_ID 0.
                    iRetVal = oTools.ExecuteSQL(oTools.Native, sSql, ref sNonQryStrings, ref sErr);
                    if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                    // Request ids use the shared maximum across the DCN and CR request tables plus
                    // one, as in CreateNewDCR.
                    sSql[0] = "*, SELECT MAX(REQ_ID) AS REQ_ID FROM ((SELECT MAX(REQUEST_ID) AS REQ_ID FROM DCN_REQUEST_DET)  UNION (SELECT MAX(REQUEST_ID) AS REQ_ID FROM CR_REQUEST_DET)) MAX_TABLE ";
                    iRetVal = oTools.GetData(oTools.Native, sSql, ref dsRequestId, ref sErr);
                    if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS)
                        throw new Exception("Unable to fetch request number.");
                    if (dsRequestId != null && dsRequestId.Tables.Count > 0 && dsRequestId.Tables[0].Rows.Count > 0)
                    {
                        if (dsRequestId.Tables[0].Rows[0]["REQ_ID"].ToString() != "")
                            iRequestId = int.Parse(dsRequestId.Tables[0].Rows[0]["REQ_ID"].ToString()) + 1;
                        else
                            iRequestId = 1;
                        // Description, reason, status, cause, priority and remarks are copied from
                        // the document's request row, and OBJECT_TYPE is written as the literal 2.
                        // Status, cause and priority are inserted unquoted.
                        sSql[0] = "INSERT INTO CR_REQUEST_DET(CR_ID," +
                        "REQUEST_ID,REQUEST_BY,REQUEST_ON,LAST_EDITED_BY," +
                        "LAST_EDITED_ON,DESC_OF_CHANGE_NEEDED," +
                        "REASON_FOR_CHANGE,REQUEST_STATUS,CAUSE_CODE," +
                        "PRIORITY,REQUEST_REMARKS,OBJECT_ID,OBJECT_TYPE)" +
                        " VALUES(" + iDCRID + "," + iRequestId + ",'" +
                        oTools.CompileSQL(roDRow["REQUEST_BY"].ToString()) + "','" + oTools.CompileSQL(roDRow["REQUEST_ON"].ToString()) + "','" +
                        oTools.CompileSQL(roDRow["LAST_EDITED_BY"].ToString()) + "','" + oTools.CompileSQL(roDRow["LAST_EDITED_ON"].ToString()) + "','" +
                        oTools.CompileSQL(roDRow["DESC_OF_CHANGE_NEEDED"].ToString()) + "','" +
                        oTools.CompileSQL(roDRow["REASON_FOR_CHANGE"].ToString()) + "'," + roDRow["REQUEST_STATUS"] + "," +
                        roDRow["CAUSE_CODE"] + "," + roDRow["PRIORITY"] + ",'" +
                        oTools.CompileSQL(roDRow["REQUEST_REMARKS"].ToString()) + "'," +
                        drow["PART_ID"].ToString() + ",2)";
                        iRetVal = oTools.ExecuteSQL(oTools.Native, sSql, ref sNonQryStrings, ref sErr);
                        if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                    }
                }
                // With no parts to add, this is the result of the part query.
                return iRetVal;
            }
            catch
            {
                return -1;
            }
        }

        //To update next version info.
        public int UpdateNextRevDetails(int iObjectId, int iCrId, DataSet oDsRevDetails, ref string sErr)
        {
            // Copies next-revision values from the first row of oDsRevDetails into the CR_OBJECTS
            // rows of one object in one CR. Returns 1 on success and -1 with sErr on failure. If
            // any of the seven next-revision columns is missing, it writes nothing and returns 1.
            int iRetVal = -1;
            string[] sSql = new string[1];
            string[] sNonQryString = new string[1];
            try
            {
                if (!oDsRevDetails.Tables[0].Columns.Contains("NEXT_REVISION_NO") ||
                    !oDsRevDetails.Tables[0].Columns.Contains("NEXT_USER_REV_NO") ||
                    !oDsRevDetails.Tables[0].Columns.Contains("NEXT_LCS_CODE") ||
                    !oDsRevDetails.Tables[0].Columns.Contains("NEXT_LCS_REV_SERIES_ID") ||
                    !oDsRevDetails.Tables[0].Columns.Contains("NEXT_LCS_REV_INDEX") ||
                    !oDsRevDetails.Tables[0].Columns.Contains("NEXT_REV_INDEX") ||
                    !oDsRevDetails.Tables[0].Columns.Contains("IS_LCS_USER_REV_NO_OVERRIDEN")
                    )
                {
                    return 1;
                }
                // NEXT_REVISION_NO and NEXT_USER_REV_NO_VALUE are always written, quoted, even
                // when empty. NEXT_LCS_CODE is added quoted, and the series id, user index and
                // revision index are added unquoted, but only when non-empty. Example: only
                // NEXT_REV_INDEX 3 filled adds ,NEXT_REV_NO_INDEX =3.
                sSql[0] = "UPDATE CR_OBJECTS SET " +
                " NEXT_REVISION_NO ='" + oTools.CompileSQL(oDsRevDetails.Tables[0].Rows[0]["NEXT_REVISION_NO"].ToString()) + "'" +
                    ",NEXT_USER_REV_NO_VALUE ='" + oTools.CompileSQL(oDsRevDetails.Tables[0].Rows[0]["NEXT_USER_REV_NO"].ToString()) + "'";
                if (oDsRevDetails.Tables[0].Rows[0]["NEXT_LCS_CODE"].ToString() != string.Empty)
                {
                    sSql[0] = sSql[0] + ",NEXT_LCS_CODE ='" +
                    oTools.CompileSQL(oDsRevDetails.Tables[0].Rows[0]["NEXT_LCS_CODE"].ToString()) + "'";
                }
                if (oDsRevDetails.Tables[0].Rows[0]["NEXT_LCS_REV_SERIES_ID"].ToString() != string.Empty)
                {
                    sSql[0] = sSql[0] + ",NEXT_LCS_REV_SERIES_ID =" +
                    oDsRevDetails.Tables[0].Rows[0]["NEXT_LCS_REV_SERIES_ID"].ToString();
                }
                if (oDsRevDetails.Tables[0].Rows[0]["NEXT_LCS_REV_INDEX"].ToString() != string.Empty)
                {
                    sSql[0] = sSql[0] + ",NEXT_USER_REV_NO_INDEX =" +
                    oDsRevDetails.Tables[0].Rows[0]["NEXT_LCS_REV_INDEX"].ToString();
                }
                if (oDsRevDetails.Tables[0].Rows[0]["NEXT_REV_INDEX"].ToString() != string.Empty)
                {
                    sSql[0] = sSql[0] + ",NEXT_REV_NO_INDEX =" +
                    oDsRevDetails.Tables[0].Rows[0]["NEXT_REV_INDEX"].ToString();
                }
                if (oDsRevDetails.Tables[0].Rows[0]["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString() != string.Empty)
                {
                    sSql[0] = sSql[0] + ",IS_LCS_USER_REV_NO_OVERRIDEN =" +
                    oDsRevDetails.Tables[0].Rows[0]["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString();
                }
                // The WHERE clause has no revision, so every revision row of this object in the CR
                // gets the same values. Only the first data row is ever read, whichever object
                // iObjectId names.
                sSql[0] = sSql[0] + " WHERE CR_ID=" +
                iCrId + " AND OBJECT_ID=" +
                iObjectId;
                iRetVal = oTools.ExecuteSQL(oTools.Native, sSql, ref sNonQryString,
                    ref sErr);
                if (iRetVal != (int)SecurLib.ReturnCode_Nucleus.SUCCESS) throw new Exception(sErr);
                iRetVal = 1;
            }
            catch (Exception oEx)
            {
                try
                {
                    iRetVal = -1;
                    sErr = oEx.Message;
                    oTools.ErrorLog(oEx.ToString(), sErr, "UpdateNextRevDetails", "CRPublicTools", "DCRBL");
                }
                catch (Exception) { }
            }
            return iRetVal;
        }
        /// <summary>
        /// This function creat CR using Nucleus_GateWay.cChangeManagement.CreateChangeRequest method
        /// </summary>
        /// <param name="iObjectId">DOcument/BOM ID</param>
        /// <param name="iNewCRID">New CRID</param>
        /// <returns></returns>        
        private int CreateCR(int iObjectId, ref int iNewCRID, int iCatID, DataSet oDsReq, DataSet oDsCustom, ref string sErr)
        {
            // Fills the gateway's CreateChangeRequest input schema from oDsReq and oDsCustom and
            // submits it. Returns 1 with iNewCRID set on success, and -1 on exception or a plain
            // failure with text. Otherwise returns the error-window helpers' result, or 0 when no
            // branch applies.
            int iTempVal = 0;
            int Return = -1;
            int iSettingFlag = -1;
            int i_ShowDialog = -1;
            string[] sSQL = new string[1];
            DataSet dsSettings = new DataSet();
            try
            {
                int iRetVal = -1;
                string sErrMsg = string.Empty;
                string strDefHdrShtWthDocs = string.Empty;
                string strPMTDefHdrShtWthDocs = string.Empty;
                DataSet oInputParam = new DataSet();
                DataSet oOutputParam = new DataSet();
                DataRow oRw = null;
                Nucleus_GateWay.cChangeManagement oCreateCRDll = new Nucleus_GateWay.cChangeManagement(ref oTools);
                SecurLib.ReturnCode_Nucleus ReturnCode = SecurLib.ReturnCode_Nucleus.FAILURE;
                // The gateway supplies the empty input tables INPUT_MAIN, INPUT_CR_OBJECTS,
                // INPUT_CR_REQUESTS and CR_CUSTOM_PROPERTY, and rows are added to them by name.
                if (oCreateCRDll.GetSchemaCreateChangetRequest(ref oInputParam, ref sErrMsg) !=
                    SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    throw new Exception(sErrMsg);
                }
                oRw = oInputParam.Tables["INPUT_MAIN"].NewRow();

                // Every row uses PROCESS_ID 1, which ties the objects, requests and custom
                // properties to this single CR.
                oRw["PROCESS_ID"] = "1";
                // The reference number and remarks come from the first request row, so the caller
                // must have filled CR_REF_NO there.
                oRw["CR_REF_NO"] = oDsReq.Tables[0].Rows[0]["CR_REF_NO"];
                oRw["CR_MODE"] = bForFastTrack ? 1 : 0;
                oRw["CR_CATEGORY"] = iCatID;
                oRw["REMARKS"] = oDsReq.Tables[0].Rows[0]["REQUEST_REMARKS"];
                oInputParam.Tables["INPUT_MAIN"].Rows.Add(oRw);
                // One object row per request row. The optional next-revision columns are copied
                // only when they exist and are non-empty.
                for (int iCnt = 0; iCnt < oDsReq.Tables[0].Rows.Count; iCnt++)
                {
                    oRw = oInputParam.Tables["INPUT_CR_OBJECTS"].NewRow();
                    oRw["PROCESS_ID"] = oInputParam.Tables["INPUT_MAIN"].Rows[0]["PROCESS_ID"].ToString();
                    oRw["OBJECT_ID"] = oDsReq.Tables[0].Rows[iCnt]["OBJECT_ID"];
                    oRw["OBJECT_TYPE"] = oDsReq.Tables[0].Rows[iCnt]["OBJECT_TYPE"];
                    oRw["INT_REV_NO"] = oDsReq.Tables[0].Rows[iCnt]["INT_REV_NO"];
                    if (oDsReq.Tables[0].Columns.Contains("NEXT_USER_REV_NO") &&
                        (oDsReq.Tables[0].Rows[iCnt]["NEXT_USER_REV_NO"].ToString().Length > 0))
                        oRw["NEXT_USER_REV_NO_VALUE"] = oDsReq.Tables[0].Rows[iCnt]["NEXT_USER_REV_NO"];
                    if (oDsReq.Tables[0].Columns.Contains("NEXT_LCS_REV_INDEX") &&
                        (oDsReq.Tables[0].Rows[iCnt]["NEXT_LCS_REV_INDEX"].ToString().Length > 0))
                        oRw["NEXT_USER_REV_NO_INDEX"] = oDsReq.Tables[0].Rows[iCnt]["NEXT_LCS_REV_INDEX"];
                    if (oDsReq.Tables[0].Columns.Contains("NEXT_LCS_CODE") &&
                        (oDsReq.Tables[0].Rows[iCnt]["NEXT_LCS_CODE"].ToString().Length > 0))
                        oRw["NEXT_LCS_CODE"] = oDsReq.Tables[0].Rows[iCnt]["NEXT_LCS_CODE"];
                    if (oDsReq.Tables[0].Columns.Contains("NEXT_REV_INDEX") &&
                        (oDsReq.Tables[0].Rows[iCnt]["NEXT_REV_INDEX"].ToString().Length > 0))
                        oRw["NEXT_REV_NO_INDEX"] = oDsReq.Tables[0].Rows[iCnt]["NEXT_REV_INDEX"];
                    // The override flag decides the LCS fields. 0 copies the series id and index
                    // from the request. 1 clears the series and sets the index to -1. Any other
                    // value leaves what was set above.
                    if (oDsReq.Tables[0].Columns.Contains("IS_LCS_USER_REV_NO_OVERRIDEN") &&
                        (oDsReq.Tables[0].Rows[iCnt]["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString().Length > 0))
                    {
                        oRw["IS_LCS_USER_REV_NO_OVERRIDEN"] = oDsReq.Tables[0].Rows[iCnt]["IS_LCS_USER_REV_NO_OVERRIDEN"];
                        if (oDsReq.Tables[0].Rows[iCnt]["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString().Equals("0"))
                        {
                            oRw["NEXT_LCS_REV_SERIES_ID"] = oDsReq.Tables[0].Rows[iCnt]["NEXT_LCS_REV_SERIES_ID"];
                            oRw["NEXT_USER_REV_NO_INDEX"] = oDsReq.Tables[0].Rows[iCnt]["NEXT_LCS_REV_INDEX"];
                        }
                        else if (oDsReq.Tables[0].Rows[iCnt]["IS_LCS_USER_REV_NO_OVERRIDEN"].ToString().Equals("1"))
                        {
                            oRw["NEXT_LCS_REV_SERIES_ID"] = DBNull.Value;
                            oRw["NEXT_USER_REV_NO_INDEX"] = -1;
                        }
                    }
                    oInputParam.Tables["INPUT_CR_OBJECTS"].Rows.Add(oRw);
                }
                // One request row per object. A CAUSE_CODE of -1 is stored as DBNull. A blank
                // cause code fails to parse, becomes 0, and the blank value is copied as it is.
                for (int iCnt = 0; iCnt < oDsReq.Tables[0].Rows.Count; iCnt++)
                {
                    oRw = oInputParam.Tables["INPUT_CR_REQUESTS"].NewRow();
                    oRw["OBJECT_ID"] = oDsReq.Tables[0].Rows[iCnt]["OBJECT_ID"];
                    oRw["OBJECT_TYPE"] = oDsReq.Tables[0].Rows[iCnt]["OBJECT_TYPE"];
                    oRw["PROCESS_ID"] = oInputParam.Tables["INPUT_MAIN"].Rows[0]["PROCESS_ID"].ToString();
                    oRw["DESC_OF_CHANGE_NEEDED"] = oDsReq.Tables[0].Rows[iCnt]["DESC_OF_CHANGE_NEEDED"];
                    oRw["REASON_FOR_CHANGE"] = oDsReq.Tables[0].Rows[iCnt]["REASON_FOR_CHANGE"];
                    int.TryParse(oDsReq.Tables[0].Rows[iCnt]["CAUSE_CODE"].ToString(), out iTempVal);
                    if (iTempVal == -1)
                        oRw["CAUSE_CODE"] = DBNull.Value;
                    else
                        oRw["CAUSE_CODE"] = oDsReq.Tables[0].Rows[iCnt]["CAUSE_CODE"];
                    oRw["PRIORITY"] = oDsReq.Tables[0].Rows[iCnt]["PRIORITY"];
                    oRw["REQUEST_REMARKS"] = oDsReq.Tables[0].Rows[iCnt]["REQUEST_REMARKS"];
                    oInputParam.Tables["INPUT_CR_REQUESTS"].Rows.Add(oRw);
                }

                //Check for Drawing No sheet (Rev/Modify header Sheet with documents flag)
                if (bForFastTrack)
                {
                    // Fast track only. When REV_HDR_SHT_WITH_DOCS is 1, the released sheet 1 that
                    // shares each requested document's DOC_NO is added too, unless it is already
                    // requested. PMT_HDR_SHT_REV 1 asks first. A No sets i_ShowDialog to 2, which
                    // stops all further additions in this call, while Yes asks again for the next
                    // document.
                    sSQL[0] = "*,SELECT REV_HDR_SHT_WITH_DOCS,PMT_HDR_SHT_REV FROM CONFIG_CR";
                    oTools.GetData(oTools.Native, sSQL, ref dsSettings, ref sErr);
                    if (dsSettings != null && dsSettings.Tables.Count > 0 && dsSettings.Tables[0].Rows.Count > 0)
                    {
                        int.TryParse(dsSettings.Tables[0].Rows[0]["PMT_HDR_SHT_REV"].ToString(), out i_ShowDialog);
                        int.TryParse(dsSettings.Tables[0].Rows[0]["REV_HDR_SHT_WITH_DOCS"].ToString(), out iSettingFlag);

                    }
                    if (Equals(iSettingFlag, 1))
                    {
                        foreach (DataRow drTblDCRRequests in oDsReq.Tables[0].Rows)
                        {
                            // The lookup excludes the requested document itself and needs an
                            // OBJECT_NO column in the request rows.
                            sSQL[0] = "*,SELECT IDOC_ID, INT_REV_NO FROM DOC_INFO WHERE DOC_NO='" + oTools.CompileSQL(drTblDCRRequests["OBJECT_NO"].ToString()) +
                                "' AND SHEET_NO ='1' AND DOC_STATUS =" + (int)SecurLib.Document_Status.eRELEASED +
                                 " AND IDOC_ID !=" + drTblDCRRequests["OBJECT_ID"];
                            oTools.GetData(oTools.Native, sSQL, ref dsSettings, ref sErr);
                            if (dsSettings != null && dsSettings.Tables.Count > 0 && dsSettings.Tables[0].Rows.Count > 0)
                            {
                                DataRow[] drowMandatory = oDsReq.Tables[0].Select("OBJECT_ID = " + dsSettings.Tables[0].Rows[0]["IDOC_ID"]);
                                if (drowMandatory.Length == 0)
                                {
                                    if (Equals(i_ShowDialog, 1))//Ask before adding the header sheet.
                                    {
                                        if ((MessageBox.Show(MsgEng.GetMessage("M_1819"), oTools.ApplicationName,
                                                 MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No))//If no then header sheets are not added.
                                            i_ShowDialog = 2;
                                    }
                                    if (Equals(iSettingFlag, 1) && !Equals(i_ShowDialog, 2))
                                    {
                                        oRw = oInputParam.Tables["INPUT_CR_OBJECTS"].NewRow();
                                        oRw["PROCESS_ID"] = oInputParam.Tables["INPUT_MAIN"].Rows[0]["PROCESS_ID"].ToString();
                                        oRw["OBJECT_ID"] = dsSettings.Tables[0].Rows[0]["IDOC_ID"];
                                        oRw["OBJECT_TYPE"] = (int)SecurLib.Nucleus_Objects.DOCUMENT;
                                        oRw["INT_REV_NO"] = dsSettings.Tables[0].Rows[0]["INT_REV_NO"];
                                        oInputParam.Tables["INPUT_CR_OBJECTS"].Rows.Add(oRw);
                                        oRw = oInputParam.Tables["INPUT_CR_REQUESTS"].NewRow();
                                        oRw["OBJECT_ID"] = dsSettings.Tables[0].Rows[0]["IDOC_ID"];
                                        oRw["OBJECT_TYPE"] = (int)SecurLib.Nucleus_Objects.DOCUMENT;
                                        oRw["PROCESS_ID"] = oInputParam.Tables["INPUT_MAIN"].Rows[0]["PROCESS_ID"].ToString();
                                        // The added header sheet reuses the description and reason
                                        // of the first request, with no cause code, priority or
                                        // remarks.
                                        oRw["DESC_OF_CHANGE_NEEDED"] = oInputParam.Tables["INPUT_CR_REQUESTS"].Rows[0]["DESC_OF_CHANGE_NEEDED"].ToString();
                                        oRw["REASON_FOR_CHANGE"] = oInputParam.Tables["INPUT_CR_REQUESTS"].Rows[0]["REASON_FOR_CHANGE"].ToString();
                                        oInputParam.Tables["INPUT_CR_REQUESTS"].Rows.Add(oRw);
                                    }
                                }
                            }
                        }
                    }
                }
                // A non-null oDsCustom must contain a table, because Tables[0] is read without a
                // count check. LOV_TYPE 1 values are split on commas into one row each, with empty
                // items dropped, so A,,B gives A and B. A list with no items becomes one empty
                // row.
                if (oDsCustom != null && oDsCustom.Tables[0].Rows.Count > 0)
                {
                    for (int icnt = 0; icnt < oDsCustom.Tables[0].Rows.Count; icnt++)
                    {
                        if (oDsCustom.Tables[0].Rows[icnt]["LOV_TYPE"].ToString().Equals("1"))
                        {
                            string[] sCharValues = oDsCustom.Tables[0].Rows[icnt]["CHAR_VALUE"].ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (sCharValues.Length > 0)
                            {
                                foreach (string sValues in sCharValues)
                                {

                                    oRw = oInputParam.Tables["CR_CUSTOM_PROPERTY"].NewRow();
                                    oRw["PROCESS_ID"] = 1;
                                    oRw["CHAR_FIELD"] = oDsCustom.Tables[0].Rows[icnt]["FIELD_NAME"].ToString();
                                    if (oDsCustom.Tables[0].Rows[icnt]["DATA_TYPE"].ToString().Trim() == "3"
                                                    && !oDsCustom.Tables[0].Rows[icnt]["LOV_TYPE"].ToString().Trim().Equals("1")
                                                    && sValues.Length > 0)
                                        oRw["CHAR_VALUE"] = Convert.ToDateTime(sValues).ToString("yyyy/MM/dd HH:mm", CultureInfo.CreateSpecificCulture("en-US"));
                                    else
                                        oRw["CHAR_VALUE"] = sValues;
                                    oInputParam.Tables["CR_CUSTOM_PROPERTY"].Rows.Add(oRw);
                                }
                            }
                            else
                            {
                                oRw = oInputParam.Tables["CR_CUSTOM_PROPERTY"].NewRow();
                                oRw["PROCESS_ID"] = 1;
                                oRw["CHAR_FIELD"] = oDsCustom.Tables[0].Rows[icnt]["FIELD_NAME"].ToString();
                                oRw["CHAR_VALUE"] = string.Empty;
                                oInputParam.Tables["CR_CUSTOM_PROPERTY"].Rows.Add(oRw);
                            }
                        }
                        else
                        {
                            oRw = oInputParam.Tables["CR_CUSTOM_PROPERTY"].NewRow();
                            oRw["PROCESS_ID"] = 1;
                            oRw["CHAR_FIELD"] = oDsCustom.Tables[0].Rows[icnt]["FIELD_NAME"].ToString();
                            // Other rows with DATA_TYPE 3 and a value are parsed with
                            // Convert.ToDateTime in the current culture and written as yyyy/MM/dd
                            // HH:mm in en-US. An unparsable value throws, and the method returns
                            // -1.
                            if (oDsCustom.Tables[0].Rows[icnt]["DATA_TYPE"].ToString().Trim() == "3"
                                                    && !oDsCustom.Tables[0].Rows[icnt]["LOV_TYPE"].ToString().Trim().Equals("1")
                                                    && oDsCustom.Tables[0].Rows[icnt]["CHAR_VALUE"].ToString().Trim().Length > 0)
                                oRw["CHAR_VALUE"] = Convert.ToDateTime(oDsCustom.Tables[0].Rows[icnt]["CHAR_VALUE"].ToString()).ToString("yyyy/MM/dd HH:mm", CultureInfo.CreateSpecificCulture("en-US"));
                            else
                                oRw["CHAR_VALUE"] = oDsCustom.Tables[0].Rows[icnt]["CHAR_VALUE"].ToString();
                            oInputParam.Tables["CR_CUSTOM_PROPERTY"].Rows.Add(oRw);
                        }
                    }
                }
                // Changes are accepted before submitting. The gateway receives the data set by ref
                // and writes the new CR_ID back into INPUT_MAIN.
                oInputParam.AcceptChanges();
                Return = 0;
                ReturnCode = oCreateCRDll.CreateChangeRequest(ref oInputParam, ref sErrMsg);
                if (ReturnCode == SecurLib.ReturnCode_Nucleus.SUCCESS)
                {
                    // A missing or unparsable CR_ID leaves iNewCRID at 0 even though 1 is
                    // returned.
                    int.TryParse(oInputParam.Tables["INPUT_MAIN"].Rows[0]["CR_ID"].ToString(), out iNewCRID);
                    Return = 1;
                }
                else
                {
                    //Added for common result window
                    Nucleus_GateWay.cUtilities oUtilities = new Nucleus_GateWay.cUtilities(ref oTools);
                    // A failure with more than one row in the gateway's second table shows those
                    // rows in a result window through CreateErrorTable and ShowHelpWindow. The
                    // window's result becomes the return value.
                    if (ReturnCode == SecurLib.ReturnCode_Nucleus.FAILURE && oInputParam != null && oInputParam.Tables.Count > 1
                        && oInputParam.Tables[1].Rows.Count > 1)
                    {
                        DataSet dsResult = new DataSet();
                        dsResult.Merge(oInputParam.Tables[1]);
                        sErrMsg = "Failed to create CR.";
                        Return = oUtilities.CreateErrorTable(ref dsResult, ref sErr);
                        if (Return == -1 && sErr.Length > 0)
                        {
                            MessageBox.Show(sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return Return;
                        }
                        if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                        {
                            oUtilities.ShowHelpWindow(dsResult, sErrMsg, 0, ref iRetVal);
                            Return = iRetVal;
                        }
                        return Return;
                    }
                    // Return code 2 with any result rows shows the same window, titled as a status
                    // report.
                    if ((int)ReturnCode == 2 && oInputParam != null && oInputParam.Tables.Count > 1
                        && oInputParam.Tables[1].Rows.Count > 0)
                    {
                        DataSet dsResult = new DataSet();
                        dsResult.Merge(oInputParam.Tables[1]);
                        sErrMsg = "CR operation status.";
                        Return = oUtilities.CreateErrorTable(ref dsResult, ref sErr);
                        if (Return == -1 && sErr.Length > 0)
                        {
                            MessageBox.Show(sErr, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            return Return;
                        }
                        if (dsResult != null && dsResult.Tables.Count > 0 && dsResult.Tables[0].Rows.Count > 0)
                        {
                            oUtilities.ShowHelpWindow(dsResult, sErrMsg, 0, ref iRetVal);
                            Return = iRetVal;
                        }
                        return Return;
                    }
                    else if (ReturnCode == SecurLib.ReturnCode_Nucleus.FAILURE && sErrMsg.Length > 0)
                    {
                        // A plain failure with text gets a dialog and -1. A failure with no text
                        // and too few result rows falls through and returns 0.
                        MessageBox.Show(sErrMsg, oTools.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return -1;
                    }
                }
                return Return;
            }
            catch (Exception oEx)
            {
                // Exceptions set sErr and -1. No dialog is shown here, so the caller reports the
                // text.
                sErr = oEx.Message;
                Return = -1;
            }
            return Return;
        }
        #endregion
    }
}
