/*
 * Tests oCR.CreateNewDCR, which either makes a new CR or adds objects and requests to an existing
 * one. Single objects go through the Create helper, and several objects through rows built by
 * Rows. Each test seeds data with Exec, calls through Run to collect the shown texts, and reads
 * back CR_MST, CR_OBJECTS, CR_REQUEST_DET and related rows with Value. iAdding is 0 for a new CR
 * and 1 for adding to the CR in iCrId, and refused calls are checked to leave the row counts
 * unchanged.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;
using CM = Shared.Enumerators.ChangeManagement;

namespace DCRBL.Tests
{
    public class CreateTests : TestBase
    {
        /// <summary>
        /// eStatus starts as eCAN_ADD_DCR, and sAnswers are passed on to Run.
        /// </summary>
        private int Create(int iObjectId, int iObjectType, DataSet oDsReq, int iAdding, ref int iCrId, ref string sErr, out List<string> lstBoxes,
            CM.EDCR_ORIGINS eOrigin = CM.EDCR_ORIGINS.eOBJECT, params string[] sAnswers)
        {
            CM.EDOC_STATUS eStatus = CM.EDOC_STATUS.eCAN_ADD_DCR;
            // A lambda cannot capture ref or out parameters, so iCrId and sErr travel through
            // locals and are copied back after the call.
            int iId = iCrId;
            string sError = sErr;
            int iResult = Run(() => oCR.CreateNewDCR(iObjectId, eOrigin, ref eStatus, ref iId, oDsReq, iAdding, ref sError, iObjectType, "", false, null),
                out lstBoxes, sAnswers);
            iCrId = iId;
            sErr = sError;
            return iResult;
        }

        [Fact]
        public void CreateNewDCR_CreatesACrForADocumentABomAndAPart()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            // With FolderID 7 set, each new CR is also listed once in personal folder 7.
            oCR.FolderID = 7;
            foreach (int iType in new[] { 0, 8, 2 })
            {
                int iObjectId = iType == 0 ? 1 : iType == 8 ? 3 : 2;
                Assert.Equal(1, Create(iObjectId, iType, Request(iObjectId, iType), 0, ref iCrId, ref sErr, out lstBoxes));
                Assert.Equal(new[] { "New open CR created successfully" }, lstBoxes);
                Assert.Equal("", sErr);
                // The reference is the login, an underscore and the id after five zeros, e.g.
                // alice_000001 for CR 1. Status, mode and category are expected as 0, 0 and 1.
                Assert.Equal("alice_00000" + iCrId + "|0|alice|0|1|Urgent", Value("SELECT CONCAT_WS('|', CR_REF_NO, STATUS, RAISED_BY, CR_MODE, " +
                    "CR_CATEGORY, REMARKS) FROM CR_MST WHERE CR_ID = " + iCrId));
                Assert.Equal(iObjectId + "|" + iType + "|0", Value("SELECT CONCAT_WS('|', OBJECT_ID, OBJECT_TYPE, INT_REV_NO) FROM CR_OBJECTS WHERE CR_ID = " + iCrId));
                // For a new CR the request row is numbered with the CR id.
                Assert.Equal(iCrId + "|alice|Widen the hole|Bolt does not fit|1|2", Value("SELECT CONCAT_WS('|', REQUEST_ID, REQUEST_BY, " +
                    "DESC_OF_CHANGE_NEEDED, REASON_FOR_CHANGE, CAUSE_CODE, PRIORITY) FROM CR_REQUEST_DET WHERE CR_ID = " + iCrId));
                Assert.Equal("1", Value("SELECT COUNT(*) FROM PERSONAL_FOLDER_OBJECTS WHERE FOLDER_ID = 7 AND OBJECT_ID = " + iCrId));
            }
            Assert.Equal("3", Value("SELECT COUNT(*) FROM CR_MST"));
            Assert.Equal("3", Value("SELECT COUNT(*) FROM ACTIVITY_LOG WHERE DESCRIPTION = 'New Change request created'"));
        }

        [Fact]
        public void CreateNewDCR_TakesItsNumberFromTheSeriesWhenConfigured()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            // With CR_REFNO_AUTO_GEN 1, references come from NUMBER_SERIES instead of the login.
            // Two CRs take CR-000001 and CR-000002 and leave NEXT_NO at 3.
            Exec("UPDATE CONFIG_CR SET CR_REFNO_AUTO_GEN = 1");
            Assert.Equal(1, Create(1, 0, Request(1, 0), 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal(1, Create(2, 2, Request(2, 2), 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal("CR-000001,CR-000002", Value("SELECT GROUP_CONCAT(CR_REF_NO ORDER BY CR_ID) FROM CR_MST"));
            Assert.Equal("3", Value("SELECT NEXT_NO FROM NUMBER_SERIES"));
        }

        [Fact]
        public void CreateNewDCR_RefusesAnEmptyMandatoryPropertyAndTheWorkspace()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            // From the workspace origin the single-object call is refused before any text is
            // shown; the reason is only in sErr.
            Assert.Equal(-1, Create(1, 0, Request(1, 0), 0, ref iCrId, ref sErr, out lstBoxes, CM.EDCR_ORIGINS.eWORKSPACE));
            Assert.Equal("You cannot create a new CR from workspace (305111)", sErr);
            Assert.Empty(lstBoxes);
            // A mandatory custom property with no value refuses the new CR with two texts and
            // stores nothing. Once the property is no longer mandatory, the CR is stored with its
            // value empty.
            Exec("INSERT INTO CUSTOM_PROPERTY_DEF VALUES (5, 1, 'Cost centre', 1, 0, 1)");
            Assert.Equal(-1, Create(1, 0, Request(1, 0), 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal(new[] { "Custom properties", WMsg.MsgManager.GetMessage("M_6390") }, lstBoxes);
            Assert.Equal("0", Value("SELECT COUNT(*) FROM CR_MST"));
            Exec("UPDATE CUSTOM_PROPERTY_DEF SET IS_MANDATORY = 0");
            Assert.Equal(1, Create(1, 0, Request(1, 0), 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal(2, lstBoxes.Count);
            Assert.Equal("Cost centre:", Value("SELECT CONCAT(CHAR_FIELD, ':', CHAR_VALUE) FROM CR_CUSTOM_PROPERTY WHERE CR_ID = " + iCrId));
            DataSet oDsStale = Request(2, 2);
            // A request at revision 5, which the part does not have, is refused after the
            // custom-properties text. A null OBJECT_TYPE is refused too, and only the CR made
            // above remains.
            oDsStale.Tables[0].Rows[0]["INT_REV_NO"] = 5;
            Assert.Equal(-1, Create(2, 2, oDsStale, 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal(new[] { "Custom properties", "Failed to create CR: The object was not found at this revision." }, lstBoxes);
            oDsStale.Tables[0].Rows[0]["OBJECT_TYPE"] = System.DBNull.Value;
            Assert.Equal(-1, Create(2, 2, oDsStale, 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.NotEqual("", sErr);
            Assert.Equal("1", Value("SELECT COUNT(*) FROM CR_MST"));
        }

        [Fact]
        public void CreateNewDCR_AddsObjectsAndRequestsToExistingCrs()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            Assert.Equal(1, Create(1, 0, Request(1, 0), 0, ref iCrId, ref sErr, out lstBoxes));
            // iAdding 1 adds part 2 to the CR in iCrId, which then holds object types 0 and 2.
            Assert.Equal(1, Create(2, 2, Request(2, 2), 1, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal(new[] { "Selected object added to an existing CR successfully" }, lstBoxes);
            Assert.Equal("0,2", Value("SELECT GROUP_CONCAT(OBJECT_TYPE ORDER BY OBJECT_TYPE) FROM CR_OBJECTS WHERE CR_ID = " + iCrId));
            int iOpenCr = 0;
            // Passing that CR's id in the request data with iAdding 0 adds a third request to it
            // and returns its id, instead of making a new CR.
            Assert.Equal(1, Create(1, 0, Request(1, 0, iCrId), 0, ref iOpenCr, ref sErr, out lstBoxes));
            Assert.Equal(iCrId, iOpenCr);
            Assert.Equal(new[] { "New request added to an existing CR successfully" }, lstBoxes);
            Assert.Equal("1,2,3", Value("SELECT GROUP_CONCAT(REQUEST_ID ORDER BY REQUEST_ID) FROM CR_REQUEST_DET WHERE CR_ID = " + iCrId));
            // Once the CR's status is 1, the same call is refused as a forwarded CR and no request
            // is added.
            Exec("UPDATE CR_MST SET STATUS = 1");
            Assert.Equal(-1, Create(1, 0, Request(1, 0, iCrId), 0, ref iOpenCr, ref sErr, out lstBoxes));
            Assert.StartsWith("This object have a Forwarded Change Request", sErr);
            Assert.Equal("3", Value("SELECT COUNT(*) FROM CR_REQUEST_DET"));
            Exec("INSERT INTO CUSTOM_PROPERTY_DEF VALUES (5, 1, 'Cost centre', 1, 0, 1); INSERT INTO BOM_HDR VALUES (6, 2, 2, 0, 0, 1, 40)");
            // When adding to a CR, the mandatory-property refusal is a single text: M_6390
            // followed by a line naming the property. BOM 6 is not added.
            Assert.Equal(-1, Create(6, 8, Request(6, 8), 1, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal(new[] { WMsg.MsgManager.GetMessage("M_6390") + "\nEnter a value for Cost centre." }, lstBoxes);
            Assert.Equal("0", Value("SELECT COUNT(*) FROM CR_OBJECTS WHERE OBJECT_ID = 6"));
        }

        [Fact]
        public void CreateNewDCR_AddsTheDocumentsReleasedPartsToItsCr()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            // With both settings on, a new CR on document 1 also takes part 2 once, though it is
            // linked twice. Part 5, which is not released, is left out, and the part's request
            // copies the document's description.
            Exec("UPDATE CONFIG_CR SET IS_CR_REQ_PART = 1; UPDATE CONFIG_PART SET REL_PART_ON_DOC_REL = 1;" +
                "INSERT INTO PART_MASTER VALUES (5, 'P-5', 'Nut', 0, 0, 1, 0, 20);" +
                "INSERT INTO PART_DOCUMENTS VALUES (2, 1, 0), (5, 1, 0), (2, 1, 1)");
            Assert.Equal(1, Create(1, 0, Request(1, 0), 0, ref iCrId, ref sErr, out lstBoxes));
            Assert.Equal("1|0,2|2", Value("SELECT GROUP_CONCAT(CONCAT(OBJECT_ID, '|', OBJECT_TYPE) ORDER BY OBJECT_TYPE) FROM CR_OBJECTS WHERE CR_ID = " + iCrId));
            Assert.Equal("Widen the hole", Value("SELECT DESC_OF_CHANGE_NEEDED FROM CR_REQUEST_DET WHERE OBJECT_ID = 2 AND OBJECT_TYPE = 2"));
        }

        private static DataSet Rows(params int[] iObjects)
        {
            // iObjects holds the type and id of the first object, the type and id of the second,
            // and an optional CR id. Rows(0, 1, 2, 2) gives document 1 and part 2, with reference
            // CR/7 on the first row.
            DataSet oDs = Request(iObjects[1], iObjects[0], iObjects.Length > 4 ? iObjects[4] : 0);
            oDs.Tables[0].Columns.Add("CR_REF_NO");
            AddRequest(oDs, iObjects[3], iObjects[2], iObjects.Length > 4 ? iObjects[4] : 0);
            oDs.Tables[0].Rows[0]["CR_REF_NO"] = "CR/7";
            return oDs;
        }

        [Fact]
        public void CreateNewDCR_ForSeveralObjectsNormalAndFastTrack()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            // With a workflow run on document 1 that has bob in its routing history, and TEAM_ID 1
            // on the first row, bob lands in CR_ROUTING_USERS for that object.
            Exec("INSERT INTO WF_RUN VALUES (1, 'DOC', 1, 1, 0); INSERT INTO WF_RUN_ROUTING_HISTORY VALUES (1, 'bob')");
            DataSet oDs = Rows(0, 1, 2, 2);
            oDs.Tables[0].Rows[0]["TEAM_ID"] = 1;
            Assert.Equal(1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eOBJECT, ref iCrId, oDs, 0, false, null, ref sErr), out lstBoxes));
            Assert.Equal(new[] { "New open CR created successfully" }, lstBoxes);
            // The multi-object call takes its reference from the first row's CR_REF_NO and stores
            // both objects and both requests.
            Assert.Equal("CR/7|0", Value("SELECT CONCAT_WS('|', CR_REF_NO, CR_MODE) FROM CR_MST WHERE CR_ID = " + iCrId));
            Assert.Equal("2", Value("SELECT COUNT(*) FROM CR_OBJECTS WHERE CR_ID = " + iCrId));
            Assert.Equal("2", Value("SELECT COUNT(*) FROM CR_REQUEST_DET WHERE CR_ID = " + iCrId));
            Assert.Equal("bob", Value("SELECT LOGIN_NAME FROM CR_ROUTING_USERS WHERE OBJECT_ID = 1 AND CR_ID = " + iCrId));
            Exec("UPDATE CR_MST SET STATUS = 3");
            oCR.bIsForFastTrack = true;
            // In fast track, with the earlier CR at status 3, iCrId comes back naming a CR of mode
            // 1 with two objects, and no text is shown.
            Assert.Equal(1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eOBJECT, ref iCrId, Rows(8, 3, 2, 2), 0, true, null, ref sErr), out lstBoxes));
            Assert.Empty(lstBoxes);
            Assert.Equal("1", Value("SELECT CR_MODE FROM CR_MST WHERE CR_ID = " + iCrId));
            Assert.Equal("2", Value("SELECT COUNT(*) FROM CR_OBJECTS WHERE CR_ID = " + iCrId));
        }

        [Fact]
        public void CreateNewDCR_AddsSeveralObjectsAndRequestsToAnExistingCr()
        {
            int iCrId = 5;
            string sErr = "";
            List<string> lstBoxes;
            Exec("INSERT INTO CR_MST (CR_ID, STATUS) VALUES (5, 0); INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO) VALUES (5, 1, 0, 0);" +
                "INSERT INTO FILE_INDEX VALUES (2, NULL); INSERT INTO DOC_INFO (IDOC_ID, FILE_ID, DOC_STATUS, INT_REV_NO, REV_SERIES_ID) VALUES (4, 2, 1, 0, 1)");
            // Documents 1 and 4 go into existing CR 5. The NEXT_* columns carry each object's next
            // revision, stored as 1 and 7, and user revision G for document 4.
            DataSet oDs = Rows(0, 1, 0, 4, 5);
            foreach (string sColumn in new[] { "NEXT_REVISION_NO", "NEXT_USER_REV_NO", "NEXT_LCS_CODE", "NEXT_LCS_REV_SERIES_ID",
                "NEXT_LCS_REV_INDEX", "NEXT_REV_INDEX", "IS_LCS_USER_REV_NO_OVERRIDEN" })
                oDs.Tables[0].Columns.Add(sColumn);
            oDs.Tables[0].Rows[0]["NEXT_REVISION_NO"] = "1";
            oDs.Tables[0].Rows[1]["NEXT_REVISION_NO"] = "7";
            oDs.Tables[0].Rows[1]["NEXT_USER_REV_NO"] = "G";
            oCR.FolderID = 12;
            Assert.Equal(1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eOBJECT, ref iCrId, oDs, 1, false, null, ref sErr), out lstBoxes));
            Assert.Equal(new[] { "New object(s)/request(s) added to an existing CR successfully" }, lstBoxes);
            Assert.Equal("1,7", Value("SELECT GROUP_CONCAT(NEXT_REVISION_NO ORDER BY OBJECT_ID) FROM CR_OBJECTS WHERE CR_ID = 5"));
            Assert.Equal("G", Value("SELECT NEXT_USER_REV_NO_VALUE FROM CR_OBJECTS WHERE OBJECT_ID = 4"));
            Assert.Equal("100,101", Value("SELECT GROUP_CONCAT(REQUEST_ID ORDER BY REQUEST_ID) FROM CR_REQUEST_DET WHERE CR_ID = 5"));
            Exec("INSERT INTO WF_RUN VALUES (1, 'BOM', 3, 1, 0); INSERT INTO WF_RUN_ROUTING_HISTORY VALUES (1, 'bob')");
            // A fast-track add of BOM 3 keeps CR 5, routes it to bob and logs a second creation
            // entry for CR 5. Folder 12 still lists CR 5 only once.
            DataSet oDsFast = Request(3, 8, 5);
            oDsFast.Tables[0].Rows[0]["TEAM_ID"] = 1;
            oCR.bIsForFastTrack = true;
            Assert.Equal(1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eOBJECT, ref iCrId, oDsFast, 1, true, null, ref sErr), out lstBoxes));
            Assert.Equal(5, iCrId);
            Assert.Equal("5|bob", Value("SELECT CONCAT_WS('|', CR_ID, LOGIN_NAME) FROM CR_ROUTING_USERS WHERE OBJECT_ID = 3"));
            Assert.Equal("5,5", Value("SELECT GROUP_CONCAT(OBJECT_ID) FROM ACTIVITY_LOG WHERE DESCRIPTION = 'New Change request created'"));
            Assert.Equal("5", Value("SELECT GROUP_CONCAT(OBJECT_ID) FROM PERSONAL_FOLDER_OBJECTS WHERE FOLDER_ID = 12"));
            oCR.bIsForFastTrack = false;
            // A request with NEXT_REVISION_NO but none of the other NEXT_* columns is still
            // accepted.
            DataSet oDsPartial = Request(4, 0, 5);
            oDsPartial.Tables[0].Columns.Add("NEXT_REVISION_NO");
            Assert.Equal(1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eOBJECT, ref iCrId, oDsPartial, 1, false, null, ref sErr), out lstBoxes));
        }

        [Fact]
        public void CreateNewDCR_ShowsTheResultWindowWhenTheCrIsRefusedForSeveralObjects()
        {
            int iCrId = 0;
            string sErr = "";
            List<string> lstBoxes;
            // For several objects a refusal, here missing document 99, shows the single text
            // Change Requests.
            Assert.Equal(-1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eOBJECT, ref iCrId, Rows(0, 1, 0, 99), 0, false, null, ref sErr), out lstBoxes));
            Assert.Equal(new[] { "Change Requests" }, lstBoxes);
            // The workspace origin is refused for several objects too, with the reason in sErr,
            // and neither call stores a CR.
            Assert.Equal(-1, Run(() => oCR.CreateNewDCR(CM.EDCR_ORIGINS.eWORKSPACE, ref iCrId, Rows(0, 1, 2, 2), 0, false, null, ref sErr), out lstBoxes));
            Assert.StartsWith("You cannot create a new CR from workspace", sErr);
            Assert.Equal("0", Value("SELECT COUNT(*) FROM CR_MST"));
        }
    }
}
