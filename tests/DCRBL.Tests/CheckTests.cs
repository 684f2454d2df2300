/*
 * Tests the change-request eligibility checks and the right checks of oCR against seeded tables.
 * Object types 0, 8 and 2 select the document, BOM and part variants. Each test changes rows with
 * Exec, calls through Run, which also hands back the texts in lstBoxes, and compares statuses, CR
 * ids, texts and the per-object rows of the batch variants with catalogue texts from
 * WMsg.MsgManager.GetMessage. Several tests change data step by step, so each assertion depends on
 * the Exec calls above it.
 */
using System.Collections.Generic;
using System.Data;
using Xunit;
using CM = Shared.Enumerators.ChangeManagement;

namespace DCRBL.Tests
{
    public class CheckTests : TestBase
    {
        /// <summary>
        /// Picks the single-object check by type (0 document, 8 BOM, anything else part). Results
        /// come out through locals copied afterwards, because a lambda cannot capture out
        /// parameters.
        /// </summary>
        private CM.EDOC_STATUS Check(int iObjectType, int iObjectId, out int iCrId, out CM.EDCR_STATUS eCrStatus, out List<string> lstBoxes)
        {
            int iId = 0;
            CM.EDCR_STATUS eStatus = CM.EDCR_STATUS.eUNKNOWN;
            CM.EDOC_STATUS eResult = Run(() => iObjectType == 0 ? oCR.CanHaveChangeRequestForDocument(iObjectId, ref iId, ref eStatus)
                : iObjectType == 8 ? oCR.CanHaveChangeRequestForBOM(iObjectId, ref iId, ref eStatus)
                : oCR.CanHaveChangeRequestForPart(iObjectId, ref iId, ref eStatus), out lstBoxes);
            iCrId = iId;
            eCrStatus = eStatus;
            return eResult;
        }

        /// <summary>
        /// A refusal is eSYSTEM_ERROR with exactly one text. Assert.Single fails on none or several
        /// texts, and otherwise returns that text.
        /// </summary>
        private string Refusal(int iObjectType, int iObjectId)
        {
            int iCrId;
            CM.EDCR_STATUS eStatus;
            List<string> lstBoxes;
            Assert.Equal(CM.EDOC_STATUS.eSYSTEM_ERROR, Check(iObjectType, iObjectId, out iCrId, out eStatus, out lstBoxes));
            return Assert.Single(lstBoxes);
        }

        [Fact]
        public void CanHaveChangeRequest_ReleasedObjectsWithoutAnOpenCr()
        {
            int iCrId;
            CM.EDCR_STATUS eStatus;
            List<string> lstBoxes;
            // Workflow rows exist for document 1 and BOM 3, yet with these values they do not
            // block: each of the three objects can take a CR, shows no text and reports CR id -1.
            Exec("INSERT INTO WF_RUN VALUES (1, 'DOC', 1, 1, 0), (2, 'BOM', 3, 2, 0)");
            foreach (int iType in new[] { 0, 8, 2 })
            {
                Assert.Equal(CM.EDOC_STATUS.eCAN_ADD_DCR, Check(iType, iType == 0 ? 1 : iType == 8 ? 3 : 2, out iCrId, out eStatus, out lstBoxes));
                Assert.Empty(lstBoxes);
                Assert.Equal(-1, iCrId);
            }
        }

        [Fact]
        public void CanHaveChangeRequest_ObjectInAnOpenCr()
        {
            int iCrId;
            CM.EDCR_STATUS eStatus;
            List<string> lstBoxes;
            // Document 1 is in both CR 8 and CR 9. Every type is expected to report
            // eALREADY_HAVE_DCR with CR 9 and status eFORWARDED.
            Exec("INSERT INTO CR_MST (CR_ID, STATUS) VALUES (9, 4), (8, 3);" +
                "INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO) VALUES (8, 1, 0, 0), (9, 1, 0, 0), (9, 3, 8, 0), (9, 2, 2, 0)");
            foreach (int iType in new[] { 0, 8, 2 })
            {
                Assert.Equal(CM.EDOC_STATUS.eALREADY_HAVE_DCR, Check(iType, iType == 0 ? 1 : iType == 8 ? 3 : 2, out iCrId, out eStatus, out lstBoxes));
                Assert.Equal(9, iCrId);
                Assert.Equal(CM.EDCR_STATUS.eFORWARDED, eStatus);
            }
        }

        [Fact]
        public void CanHaveChangeRequestForDocument_Refusals()
        {
            // Document refusals are tested in turn, each Exec removing the previous cause. The
            // causes are a missing document 99, a check-out by bob, DOC_STATUS 0, a second
            // workflow row, and a DCN row under AUTO_CN 1 and CN_REL_TYPE 3. Some expected texts
            // add a number in brackets, others do not.
            Assert.Equal(WMsg.MsgManager.GetMessage("M_845") + " (305107)", Refusal(0, 99));
            Exec("UPDATE FILE_INDEX SET COUT_BY = 'bob'");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_835") + " (305108)", Refusal(0, 1));
            Exec("UPDATE FILE_INDEX SET COUT_BY = NULL; UPDATE DOC_INFO SET DOC_STATUS = 0");
            Assert.StartsWith("Document not released", Refusal(0, 1));
            Exec("UPDATE DOC_INFO SET DOC_STATUS = 1; INSERT INTO WF_RUN VALUES (1, 'DOC', 1, 1, 0), (2, 'DOC', 1, 0, 0)");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_7936") + " (305108)", Refusal(0, 1));
            Exec("DELETE FROM WF_RUN; UPDATE CONFIG_CR SET AUTO_CN = 1, CN_REL_TYPE = 3;" +
                "INSERT INTO DCN_MST VALUES (1, 0); INSERT INTO DCN_OBJECTS VALUES (1, 1, 0, 0)");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_584"), Refusal(0, 1));
        }

        [Fact]
        public void CanHaveChangeRequestForBOMAndPart_Refusals()
        {
            Assert.Equal(WMsg.MsgManager.GetMessage("M_425"), Refusal(8, 99));
            Assert.Equal(WMsg.MsgManager.GetMessage("M_2341"), Refusal(2, 99));
            // Workflow rows whose fourth value is 0 refuse BOM 3 and part 2, each with its own
            // message.
            Exec("INSERT INTO WF_RUN VALUES (1, 'BOM', 3, 0, 0), (2, 'PRT', 2, 0, 0)");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_7935"), Refusal(8, 3));
            Assert.Equal(WMsg.MsgManager.GetMessage("M_7937"), Refusal(2, 2));
            // Part statuses 2 and 0 are refused with different messages, M_4639 and M_7696.
            Exec("DELETE FROM WF_RUN; UPDATE BOM_HDR SET BOM_STATUS = 1; UPDATE PART_MASTER SET PART_STATUS = 2");
            Assert.StartsWith("BOM is not released", Refusal(8, 3));
            Assert.Equal(WMsg.MsgManager.GetMessage("M_4639"), Refusal(2, 2));
            Exec("UPDATE PART_MASTER SET PART_STATUS = 0");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_7696"), Refusal(2, 2));
            Exec("UPDATE CONFIG_CR SET AUTO_CN = 1, CN_REL_TYPE = 3; INSERT INTO DCN_MST VALUES (1, 1); INSERT INTO DCN_OBJECTS VALUES (1, 3, 8, 0)");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_584"), Refusal(8, 3));
            // With the workflow table dropped, the BOM check's lookup fails, so the refusal
            // becomes M_4480 rather than a pass.
            Exec("DELETE FROM DCN_OBJECTS; DROP TABLE WF_RUN");
            Assert.Equal(WMsg.MsgManager.GetMessage("M_4480"), Refusal(8, 3));
        }

        /// <summary>
        /// A one-column int table of object ids. The batch checks look for a particular column
        /// name, so a wrong name tests their rejection.
        /// </summary>
        private static DataTable Objects(string sIdColumn, params int[] iIds)
        {
            DataTable oDt = new DataTable();
            oDt.Columns.Add(sIdColumn, typeof(int));
            foreach (int iId in iIds) oDt.Rows.Add(iId);
            return oDt;
        }

        [Fact]
        public void CanHaveChangeRequestForPart_BatchGivesAStatusPerPart()
        {
            // Parts 2, 5, 6 and 7 are checked in one call: 5 is not released, 6 is in open CR 9
            // and 7 has a workflow row. The call itself still returns eCAN_ADD_DCR with no texts,
            // because refusals go only into oDtStat.
            Exec("INSERT INTO PART_MASTER VALUES (5, 'P-5', 'Nut', 0, 0, 1, 0, 20), (6, 'P-6', 'Pin', 1, 0, 1, 0, 20), (7, 'P-7', 'Cap', 1, 0, 1, 0, 20);" +
                "INSERT INTO CR_MST (CR_ID, STATUS) VALUES (9, 0); INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO) VALUES (9, 6, 2, 0);" +
                "INSERT INTO WF_RUN VALUES (1, 'PRT', 7, 0, 0)");
            DataTable oDtStat = null;
            string sErr = "";
            List<string> lstBoxes;
            Assert.Equal(CM.EDOC_STATUS.eCAN_ADD_DCR, Run(() => oCR.CanHaveChangeRequestForPart(Objects("PART_ID", 2, 5, 6, 7), ref oDtStat, ref sErr), out lstBoxes));
            Assert.Empty(lstBoxes);
            Assert.Equal(4, oDtStat.Rows.Count);
            // oDtStat is keyed on object id and object type, so {5, 2} finds part 5.
            Assert.Equal((int)CM.EDOC_STATUS.eCAN_ADD_DCR, oDtStat.Rows.Find(new object[] { 2, 2 })["DCR_STATUS"]);
            Assert.Equal((int)CM.EDOC_STATUS.eSYSTEM_ERROR, oDtStat.Rows.Find(new object[] { 5, 2 })["DCR_STATUS"]);
            Assert.Contains("not in Released", oDtStat.Rows.Find(new object[] { 5, 2 })["ERROR"].ToString());
            DataRow oInCr = oDtStat.Rows.Find(new object[] { 6, 2 });
            Assert.Equal((int)CM.EDOC_STATUS.eALREADY_HAVE_DCR, oInCr["DCR_STATUS"]);
            Assert.Equal(9, oInCr["EXT_DCR_ID"]);
            Assert.Equal(0, oInCr["EXT_DCR_STATUS"]);
            Assert.Contains("WorkFlow", oDtStat.Rows.Find(new object[] { 7, 2 })["ERROR"].ToString());
            // A table whose column is ID instead of PART_ID fails the whole call, with M_6086 in
            // sErr.
            Assert.Equal(CM.EDOC_STATUS.eSYSTEM_ERROR, oCR.CanHaveChangeRequestForPart(Objects("ID", 2), ref oDtStat, ref sErr));
            Assert.Equal(WMsg.MsgManager.GetMessage("M_6086"), sErr);
        }

        [Fact]
        public void CanHaveChangeRequestForDocument_BatchAndFastTrack()
        {
            // Document 4's file is checked out by bob. Document 5 has no user revision, so its row
            // shows the revision value A in USER_REV_NO_VALUE instead.
            Exec("INSERT INTO FILE_INDEX VALUES (2, 'bob'), (3, NULL);" +
                "INSERT INTO DOC_INFO (IDOC_ID, FILE_ID, DOC_NO, DOC_STATUS, INT_REV_NO, REV_SERIES_ID, REV_NO_VALUE, USER_REV_NO_VALUE, GENO_KEY) " +
                "VALUES (4, 2, 'D-4', 1, 0, 1, 'A', 'X', 11), (5, 3, 'D-5', 1, 0, 1, 'A', NULL, 11);" +
                "INSERT INTO DP_LEVEL_DOC VALUES (10, 1), (11, 0)");
            DataTable oDtStat = null;
            string sErr = "";
            Assert.Equal(CM.EDOC_STATUS.eCAN_ADD_DCR, oCR.CanHaveChangeRequestForDocument(Objects("IDOC_ID", 1, 4, 5), false, ref oDtStat, ref sErr));
            Assert.Equal((int)CM.EDOC_STATUS.eCAN_ADD_DCR, oDtStat.Rows.Find(new object[] { 1, 0 })["DCR_STATUS"]);
            Assert.Contains("check out", oDtStat.Rows.Find(new object[] { 4, 0 })["ERROR"].ToString());
            Assert.Equal("X", oDtStat.Rows.Find(new object[] { 4, 0 })["USER_REV_NO_VALUE"]);
            Assert.Equal("A", oDtStat.Rows.Find(new object[] { 5, 0 })["USER_REV_NO_VALUE"]);
            Assert.Equal((int)CM.EDOC_STATUS.eCAN_ADD_DCR, oDtStat.Rows.Find(new object[] { 5, 0 })["DCR_STATUS"]);
            // In fast track the id column is OBJECT_ID. Document 5, of genealogy 11, is refused
            // with a text containing M_5352 while document 1, of genealogy 10, passes. The
            // DP_LEVEL_DOC rows seeded above pair 10 with 1 and 11 with 0.
            Assert.Equal(CM.EDOC_STATUS.eCAN_ADD_DCR, oCR.CanHaveChangeRequestForDocument(Objects("OBJECT_ID", 1, 5), true, ref oDtStat, ref sErr));
            Assert.Equal((int)CM.EDOC_STATUS.eCAN_ADD_DCR, oDtStat.Rows.Find(new object[] { 1, 0 })["DCR_STATUS"]);
            Assert.Equal((int)CM.EDOC_STATUS.eSYSTEM_ERROR, oDtStat.Rows.Find(new object[] { 5, 0 })["DCR_STATUS"]);
            Assert.Contains(WMsg.MsgManager.GetMessage("M_5352"), oDtStat.Rows.Find(new object[] { 5, 0 })["ERROR"].ToString());
            // ID is not an accepted column for documents and fails the call with M_6084.
            Assert.Equal(CM.EDOC_STATUS.eSYSTEM_ERROR, oCR.CanHaveChangeRequestForDocument(Objects("ID", 1), false, ref oDtStat, ref sErr));
            Assert.Equal(WMsg.MsgManager.GetMessage("M_6084"), sErr);
        }

        [Fact]
        public void Rights_HeldGiveOneAndMissingGiveMinusOneWithTheRefusal()
        {
            List<string> lstBoxes;
            // oCR runs as alice, who holds these rights, so each call returns 1; deleting her
            // module row at the end makes it fail.
            Assert.Equal(1, oCR.GetUserDocumentSecurity(1, null, true, true));
            Assert.Equal(1, oCR.GetObjectCRRaiseSecurity(1, 0, null, true, true));
            Assert.Equal(1, oCR.GetBOMRight(3, WSecurity.CSecurity.SecurityAccess.UPDATE));
            Exec("INSERT INTO FILE_INDEX VALUES (2, NULL); INSERT INTO DOC_INFO (IDOC_ID, FILE_ID, GENO_KEY) VALUES (4, 2, 11)");
            DataSet oDsInCr = new DataSet();
            oDsInCr.Tables.Add("DCR_SHEETS").Columns.AddRange(new[] { new DataColumn("OBJECT_ID"), new DataColumn("OBJECT_TYPE") });
            oDsInCr.Tables[0].Rows.Add(4, 0);
            // Document 4, listed in the DCR_SHEETS table passed in, makes the raise check fail
            // with M_4887 and a number in brackets.
            Assert.Equal(-1, Run(() => oCR.GetObjectCRRaiseSecurity(1, 0, oDsInCr, false, true), out lstBoxes));
            Assert.Equal(new[] { WMsg.MsgManager.GetMessage("M_4887") + " (305171)" }, lstBoxes);
            // A second CRPublicTools works through a Shared.Tools for bob. His texts come from
            // SM_CheckGenealogySecurity: no CERTIFY on document genealogy 10 and no UPDATE on BOM
            // genealogy 40.
            Shared.Tools oBobTools = new Shared.Tools("bob");
            CRPublicTools oBob = new CRPublicTools(ref oBobTools);
            Assert.Equal(-1, Run(() => oBob.GetUserDocumentSecurity(1, null, false, false), out lstBoxes));
            Assert.Empty(lstBoxes);
            Assert.Equal(-1, Run(() => oBob.GetObjectCRRaiseSecurity(1, 0, null, true, true), out lstBoxes));
            Assert.Equal("You do not have the CERTIFY right on the DOCUMENT genealogy 10.", lstBoxes[0]);
            Assert.Equal(-1, Run(() => oBob.GetBOMRight(3, WSecurity.CSecurity.SecurityAccess.UPDATE), out lstBoxes));
            Assert.Equal(new[] { "You do not have the UPDATE right on the BOM_HEADER genealogy 40." }, lstBoxes);
            // Without alice's SEC_MODULE_USER row, the module path of SM_CheckSecurity refuses
            // even ACCESS, and that is the text shown.
            Exec("DELETE FROM SEC_MODULE_USER WHERE LOGIN_NAME = 'alice'");
            Assert.Equal(-1, Run(() => oCR.GetUserDocumentSecurity(1, null, true, true), out lstBoxes));
            Assert.Equal(new[] { "You do not have the ACCESS right on the module CHANGE_MANAGEMENT." }, lstBoxes);
        }
    }
}
