/*
 * Checks the data access of CRPublicTools against the seeded test database: the CR id counter,
 * status lookup, the in-use checks behind deleting reasons, cause codes and change descriptions,
 * the next-index check on revision series, and saving next-revision details onto CR objects. Each
 * test seeds rows with Exec, calls oCR, then reads the outcome back with Value or from the boxes
 * Run collects.
 */
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Xunit;
using CM = Shared.Enumerators.ChangeManagement;

namespace DCRBL.Tests
{
    public class DataLayerTests : TestBase
    {
        [Fact]
        public void GetMaxID_GivesTheNextIdAndAdvancesTheCounter()
        {
            // Each call returns the stored next id and advances it, so two calls give 1 and 2 and
            // leave 3 in SYS_COUNTERS.
            Assert.Equal(1, oCR.GetMaxID());
            Assert.Equal(2, oCR.GetMaxID());
            Assert.Equal("3", Value("SELECT NEXT_CR_ID FROM SYS_COUNTERS"));
            // With the counter row gone, GetMaxID is expected to give 0 rather than fail.
            Exec("DELETE FROM SYS_COUNTERS");
            Assert.Equal(0, oCR.GetMaxID());
        }

        [Fact]
        public void GetDCRstatus_ReadsTheStatusOfACrAndMapsCodes()
        {
            Exec("INSERT INTO CR_MST (CR_ID, STATUS) VALUES (7, 4)");
            Assert.Equal(CM.EDCR_STATUS.eFORWARDED, oCR.GetDCRstatus(7));
            Assert.Equal(CM.EDCR_STATUS.eUNKNOWN, oCR.GetDCRstatus(8));
            // The object overload is given a status code, not a CR id: no CR 5 exists, yet "5"
            // maps to eCONCURRENTLY_CLOSED, while the unmapped "9" falls to eUNKNOWN.
            Assert.Equal(CM.EDCR_STATUS.eCONCURRENTLY_CLOSED, oCR.GetDCRstatus((object)"5"));
            Assert.Equal(CM.EDCR_STATUS.eUNKNOWN, oCR.GetDCRstatus((object)"9"));
        }

        [Fact]
        public void CanDelete_IsZeroWhileInUseAndOneWhenFree()
        {
            // One value sits in the CR request table and one in the DCN request table, so each
            // check must search both; 'Cost''s' stores an apostrophe that the lookup has to match.
            Exec("INSERT INTO CR_REQUEST_DET (CR_ID, REASON_FOR_CHANGE, CAUSE_CODE, DESC_OF_CHANGE_NEEDED) VALUES (1, 'Wear', 3, 'Harden it');" +
                "INSERT INTO DCN_REQUEST_DET (DCN_ID, REASON_FOR_CHANGE, CAUSE_CODE, DESC_OF_CHANGE_NEEDED) VALUES (1, 'Cost''s', 4, 'Cheaper')");
            Assert.Equal(0, oCR.Can_DeleteReasonForChange("Wear"));
            Assert.Equal(0, oCR.Can_DeleteReasonForChange("Cost's"));
            Assert.Equal(1, oCR.Can_DeleteReasonForChange("Noise"));
            Assert.Equal(0, oCR.Can_DeleteCauseCode(3));
            Assert.Equal(0, oCR.Can_DeleteCauseCode(4));
            Assert.Equal(1, oCR.Can_DeleteCauseCode(5));
            Assert.Equal(0, oCR.Can_DeleteChangeNarator(0, 0, "Harden it"));
            Assert.Equal(0, oCR.Can_DeleteChangeNarator(0, 0, "Cheaper"));
            Assert.Equal(1, oCR.Can_DeleteChangeNarator(0, 0, "Paint it"));
        }

        [Fact]
        public void CheckNextSeriesIsDefined_AsksWhenTheNextRevisionIsMissing()
        {
            List<string> lstBoxes;
            // Series 1 defines indexes 0 and 1, so asking from index 0 finds index 1 and opens no
            // box.
            Assert.Equal(1, Run(() => oCR.CheckNextSeriesIsDefined(1, 0), out lstBoxes));
            Assert.Empty(lstBoxes);
            // Index 2 of series 1 is missing, so the method asks with message M_2051, and
            // answering No gives -1.
            Assert.Equal(-1, Run(() => oCR.CheckNextSeriesIsDefined(1, 1), out lstBoxes, "No"));
            Assert.Equal(new[] { WMsg.MsgManager.GetMessage("M_2051") }, lstBoxes);
            Exec("INSERT INTO REV_SERIES_DTL_MSTR VALUES (1, 2, '')");
            Assert.Equal(1, Run(() => oCR.CheckNextSeriesIsDefined(1, 1), out lstBoxes, "Yes"));
            Assert.Single(lstBoxes);
        }

        [Fact]
        public void CheckNextSeriesIsDefined_WithoutBoxesTellsInSErr()
        {
            string sErr = "old";
            Assert.Equal(1, oCR.CheckNextSeriesIsDefined(1, 0, ref sErr));
            Assert.Equal("", sErr);
            // Series 2 defines only index 0, so its next index is missing: the result is -1 and
            // sErr receives message M_6441.
            Assert.Equal(-1, oCR.CheckNextSeriesIsDefined(2, 0, ref sErr));
            Assert.Equal(WMsg.MsgManager.GetMessage("M_6441"), sErr);
        }

        [Fact]
        public void UpdateNextRevDetails_StoresTheDetailsOnTheCrObject()
        {
            // Both objects belong to CR 4, but the set built next holds only object 1, so object 2
            // shows that rows left out of the set keep a null next user revision.
            Exec("INSERT INTO CR_OBJECTS (CR_ID, OBJECT_ID, OBJECT_TYPE, INT_REV_NO) VALUES (4, 1, 0, 0), (4, 2, 2, 0)");
            DataSet oDs = Request(1, 0, 4);
            foreach (string sColumn in new[] { "NEXT_REVISION_NO", "NEXT_USER_REV_NO", "NEXT_LCS_CODE", "NEXT_LCS_REV_SERIES_ID",
                "NEXT_LCS_REV_INDEX", "NEXT_REV_INDEX", "IS_LCS_USER_REV_NO_OVERRIDEN" })
                oDs.Tables[0].Columns.Add(sColumn);
            DataRow oRw = oDs.Tables[0].Rows[0];
            oRw["NEXT_REVISION_NO"] = "1"; oRw["NEXT_USER_REV_NO"] = "B"; oRw["NEXT_LCS_CODE"] = "PR";
            oRw["NEXT_LCS_REV_SERIES_ID"] = "2"; oRw["NEXT_LCS_REV_INDEX"] = "3"; oRw["NEXT_REV_INDEX"] = "4"; oRw["IS_LCS_USER_REV_NO_OVERRIDEN"] = "0";
            string sErr = "";
            Assert.Equal(1, oCR.UpdateNextRevDetails(1, 4, oDs, ref sErr));
            // Set and table names differ: NEXT_USER_REV_NO goes to NEXT_USER_REV_NO_VALUE,
            // NEXT_LCS_REV_INDEX to NEXT_USER_REV_NO_INDEX and NEXT_REV_INDEX to
            // NEXT_REV_NO_INDEX.
            Assert.Equal("1|B|PR|2|3|4|0", Value("SELECT CONCAT_WS('|', NEXT_REVISION_NO, NEXT_USER_REV_NO_VALUE, NEXT_LCS_CODE, " +
                "NEXT_LCS_REV_SERIES_ID, NEXT_USER_REV_NO_INDEX, NEXT_REV_NO_INDEX, IS_LCS_USER_REV_NO_OVERRIDEN) FROM CR_OBJECTS WHERE OBJECT_ID = 1"));
            Assert.Equal("", Value("SELECT IFNULL(NEXT_USER_REV_NO_VALUE, '') FROM CR_OBJECTS WHERE OBJECT_ID = 2"));
        }
    }
}
