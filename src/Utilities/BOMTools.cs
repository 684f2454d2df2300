/*
 * Finds genealogy keys for BOMs through the shared Shared.Tools instance in two ways. One looks up
 * the GENEALOGY row of the BOM header object named after a BOM category. The other follows a BOM's
 * header to its part in PART_MASTER. Both return FAILURE with sErr when the query fails or finds
 * no row, and SUCCESS with the key in iGenoKey otherwise.
 */
using System;
using System.Data;
using SecurLib = Shared.NucleusEnumerators;

namespace Utilities
{
    /// <summary>BOM genealogy.</summary>
    public class BOMTools
    {
        /// <summary>
        /// Handed over by the constructor; every query here runs on its Native connection.
        /// </summary>
        private Shared.Tools oTools;

        public BOMTools(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>The genealogy key of a BOM category: its BOM row of GENEALOGY, named after the category.</summary>
        public WBizLogics.CEnum.ReturnCodes GetBOMCategoryGenoKey(ref int iGenoKey, WBizLogics.CEnum.BOMCategory eCategory, ref string sErr)
        {
            DataSet oDs = null;
            string[] sSql = { "*,SELECT GENO_KEY FROM GENEALOGY WHERE OBJECT = @p0 AND GENO_NAME = @p1" };
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, (int)SecurLib.Nucleus_Objects.BOM_HEADER, eCategory.ToString()) != 1)
                return WBizLogics.CEnum.ReturnCodes.FAILURE;
            // A missing row is reported in sErr, and iGenoKey is left as the caller passed it.
            if (oDs.Tables[0].Rows.Count == 0)
            {
                sErr = "The genealogy of the " + eCategory + " BOM category is not defined.";
                return WBizLogics.CEnum.ReturnCodes.FAILURE;
            }
            iGenoKey = Convert.ToInt32(oDs.Tables[0].Rows[0]["GENO_KEY"]);
            return WBizLogics.CEnum.ReturnCodes.SUCCESS;
        }

        /// <summary>The genealogy key of the BOM's part, and a filter on it in sGenoKeyFilter.</summary>
        public WBizLogics.CEnum.ReturnCodes GetPartGenokeyByBOM(int iBomId, ref int iGenoKey, ref string sGenoKeyFilter, ref string sErr)
        {
            DataSet oDs = null;
            string[] sSql = { "*,SELECT PM.GENO_KEY FROM BOM_HDR BH INNER JOIN PART_MASTER PM ON PM.PART_ID = BH.PART_ID WHERE BH.BOM_ID = @p0" };
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, iBomId) != 1)
                return WBizLogics.CEnum.ReturnCodes.FAILURE;
            if (oDs.Tables[0].Rows.Count == 0)
            {
                sErr = "The part of BOM " + iBomId + " was not found.";
                return WBizLogics.CEnum.ReturnCodes.FAILURE;
            }
            iGenoKey = Convert.ToInt32(oDs.Tables[0].Rows[0]["GENO_KEY"]);
            // For key 12 the filter is " GENO_KEY = 12", leading space included.
            sGenoKeyFilter = " GENO_KEY = " + iGenoKey;
            return WBizLogics.CEnum.ReturnCodes.SUCCESS;
        }
    }
}
