/*
 * Files a CR into a personal folder with one statement on the Native connection of the shared
 * Shared.Tools, and returns ExecuteSQL's result.
 */
namespace Utilities
{
    /// <summary>Documents and personal folders.</summary>
    public class DocumentTools
    {
        private Shared.Tools oTools;

        public DocumentTools(ref Shared.Tools roTools)
        {
            oTools = roTools;
        }

        /// <summary>Puts the CR into the personal folder.</summary>
        public int UpdateInPersonalFolder(int iFolderId, int iCrId, ref string sErr)
        {
            string[] sResult = null;
            // The IF NOT EXISTS guard means a repeat call for the same folder and CR adds no
            // second row.
            string[] sSql = { "IF NOT EXISTS (SELECT 1 FROM PERSONAL_FOLDER_OBJECTS WHERE FOLDER_ID = @p0 AND OBJECT_TYPE = @p1 AND OBJECT_ID = @p2) " +
                "INSERT INTO PERSONAL_FOLDER_OBJECTS (FOLDER_ID, OBJECT_TYPE, OBJECT_ID) VALUES (@p0, @p1, @p2)" };
            return oTools.ExecuteSQL(oTools.Native, sSql, ref sResult, ref sErr, iFolderId, (int)Shared.Enumerators.Objects.CR, iCrId);
        }
    }
}
