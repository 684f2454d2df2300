/*
 * Answers whether a login holds a right, either on a whole module through SEC_MODULE_USER or on
 * one document, BOM or part. For an object, SM_CheckSecurity reads the object's GENO_KEY and hands
 * it to SM_CheckGenealogySecurity, which counts matching SEC_GENO_RIGHTS rows. Each refusal
 * returns false with a message in sErr. A failed query returns false with whatever sErr GetData
 * set.
 */
using System;
using System.Data;
using SecurLib = Shared.NucleusEnumerators;

namespace WSecurity
{
    /// <summary>Module rights (SEC_MODULE_USER) and rights granted per genealogy (SEC_GENO_RIGHTS).</summary>
    public class CSecurity
    {
        /// <summary>
        /// These names are matched as text: SM_CheckGenealogySecurity compares ACCESS_RIGHT with
        /// eAccess.ToString(), so renaming a member changes which rows match.
        /// </summary>
        public enum SecurityAccess { ACCESS, UPDATE, MANAGE, APPROVE, CERTIFY }

        private Shared.Tools oTools;

        public CSecurity(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>
        /// Object id -1 asks for the right on the module eObject: a module user has ACCESS, and
        /// every other right where CAN_EDIT is 1. Otherwise the object's genealogy decides.
        /// </summary>
        public bool SM_CheckSecurity(SecurLib.Nucleus_Objects eObject, int iObjectId, string sLoginName,
            SecurityAccess eAccess, ref string sErr)
        {
            DataSet oDs = null;
            string[] sSql = new string[1];
            if (iObjectId == -1)
            {
                sSql[0] = "*,SELECT CAN_EDIT FROM SEC_MODULE_USER WHERE MODULE_ID = @p0 AND LOGIN_NAME = @p1";
                if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, (int)eObject, sLoginName) != 1)
                    return false;
                // No row means the login is not a module user, so even ACCESS is refused. With a
                // row, ACCESS needs nothing more, while UPDATE, for example, needs CAN_EDIT 1.
                if (oDs.Tables[0].Rows.Count > 0 &&
                    (eAccess == SecurityAccess.ACCESS || Convert.ToInt32(oDs.Tables[0].Rows[0]["CAN_EDIT"]) == 1))
                    return true;
                sErr = "You do not have the " + eAccess + " right on the module " + eObject + ".";
                return false;
            }
            // Only these three object kinds have a table to read the genealogy from; any other
            // kind is refused without a query.
            if (eObject == SecurLib.Nucleus_Objects.DOCUMENT)
                sSql[0] = "*,SELECT GENO_KEY FROM DOC_INFO WHERE IDOC_ID = @p0";
            else if (eObject == SecurLib.Nucleus_Objects.BOM_HEADER)
                sSql[0] = "*,SELECT GENO_KEY FROM BOM_HDR WHERE BOM_ID = @p0";
            else if (eObject == SecurLib.Nucleus_Objects.PART)
                sSql[0] = "*,SELECT GENO_KEY FROM PART_MASTER WHERE PART_ID = @p0";
            else
            {
                sErr = "Rights on " + eObject + " " + iObjectId + " cannot be checked.";
                return false;
            }
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, iObjectId) != 1)
                return false;
            if (oDs.Tables[0].Rows.Count == 0)
            {
                sErr = eObject + " " + iObjectId + " was not found.";
                return false;
            }
            return SM_CheckGenealogySecurity(eObject, Convert.ToInt32(oDs.Tables[0].Rows[0]["GENO_KEY"]), sLoginName, eAccess, ref sErr);
        }

        /// <summary>
        /// True only when at least one SEC_GENO_RIGHTS row matches the genealogy, the login and the
        /// right's name. COUNT(*) always yields one row, so no empty check is needed.
        /// </summary>
        public bool SM_CheckGenealogySecurity(SecurLib.Nucleus_Objects eObject, int iGenoKey, string sLoginName,
            SecurityAccess eAccess, ref string sErr)
        {
            DataSet oDs = null;
            string[] sSql = { "*,SELECT COUNT(*) CNT FROM SEC_GENO_RIGHTS WHERE GENO_KEY = @p0 AND LOGIN_NAME = @p1 AND ACCESS_RIGHT = @p2" };
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, iGenoKey, sLoginName, eAccess.ToString()) != 1)
                return false;
            if (Convert.ToInt32(oDs.Tables[0].Rows[0]["CNT"]) > 0)
                return true;
            sErr = "You do not have the " + eAccess + " right on the " + eObject + " genealogy " + iGenoKey + ".";
            return false;
        }
    }
}
