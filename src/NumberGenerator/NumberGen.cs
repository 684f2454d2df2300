using System;
using System.Data;

namespace NumberGenerator
{
    /// <summary>Number series (NUMBER_SERIES): PREFIX followed by NEXT_NO padded to NO_WIDTH digits.</summary>
    public class NumberGen
    {
        private Shared.Tools oTools;

        public NumberGen(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>
        /// The next number of the series of the object type at the level, without using it up;
        /// oDsUpdateFlag gets what Update_Status must mark used. The MODULE level takes no key
        /// (Type.Missing) and its numbers no field values.
        /// </summary>
        /// <returns>1, or -1 with sErr</returns>
        public int Generate(int iObjectType, string sLevel, object oLevelKey, ref string sNumber, ref string sErr,
            DataSet oDsFieldValues, ref DataSet oDsUpdateFlag, ref int iGeneratedIndex)
        {
            DataSet oDs = null;
            string[] sSql = { "*,SELECT SERIES_ID, PREFIX, NEXT_NO, NO_WIDTH FROM NUMBER_SERIES WHERE OBJECT_TYPE = @p0 AND SERIES_LEVEL = @p1" };
            if (oTools.GetData(oTools.Native, sSql, ref oDs, ref sErr, iObjectType, sLevel) != 1)
                return -1;
            if (oDs.Tables[0].Rows.Count == 0)
            {
                sErr = "No number series is defined for object type " + iObjectType + " at the " + sLevel + " level.";
                return -1;
            }
            DataRow oRw = oDs.Tables[0].Rows[0];
            iGeneratedIndex = Convert.ToInt32(oRw["NEXT_NO"]);
            sNumber = oRw["PREFIX"] + iGeneratedIndex.ToString().PadLeft(Convert.ToInt32(oRw["NO_WIDTH"]), '0');
            oDsUpdateFlag = new DataSet();
            DataTable oDt = oDsUpdateFlag.Tables.Add("NUMBER_USED");
            oDt.Columns.Add("SERIES_ID", typeof(int));
            oDt.Columns.Add("USED_NO", typeof(int));
            oDt.Rows.Add(oRw["SERIES_ID"], iGeneratedIndex);
            return 1;
        }

        /// <summary>Marks the numbers Generate gave as used; with nothing to mark, 1.</summary>
        public int Update_Status(DataSet oDsUpdateFlag)
        {
            string sErr = string.Empty;
            string[] sResult = null;
            if (oDsUpdateFlag == null || oDsUpdateFlag.Tables.Count == 0)
                return 1;
            foreach (DataRow oRw in oDsUpdateFlag.Tables[0].Rows)
                if (oTools.ExecuteSQL(oTools.Native, new string[] { "UPDATE NUMBER_SERIES SET NEXT_NO = @p1 + 1 WHERE SERIES_ID = @p0 AND NEXT_NO = @p1" },
                    ref sResult, ref sErr, oRw["SERIES_ID"], oRw["USED_NO"]) != 1)
                    return -1;
            return 1;
        }
    }
}
