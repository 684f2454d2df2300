/*
 * Holds the numeric codes the layers share: change request origins and statuses, a document's CR
 * outcome, log and object codes, and the gateway's object types and return codes. Code and
 * database rows compare against these numbers, so changing a value changes what stored rows mean.
 */
namespace Shared
{
    public class Enumerators
    {
        public class ChangeManagement
        {
            public enum EDCR_ORIGINS { eOBJECT = 0, eWORKSPACE = 1 }

            /// <summary>
            /// eCAN_ADD_DCR (0) is the only outcome that lets the example create a CR.
            /// </summary>
            public enum EDOC_STATUS { eSYSTEM_ERROR = -1, eCAN_ADD_DCR = 0, eALREADY_HAVE_DCR = 1 }

            /// <summary>CR_MST.STATUS codes.</summary>
            public enum EDCR_STATUS
            {
                /// <summary>
                /// eINITIATED, eWORK_IN_PROGRESS and eFORWARDED (0, 1, 4) are what
                /// CreateChangeRequest counts as an open CR. Every other code counts as not open.
                /// </summary>
                eUNKNOWN = -1, eINITIATED = 0, eWORK_IN_PROGRESS = 1, eFORWARDED_TO_CONCURRENCE = 2,
                eCLOSED_CONCURRENTLY_COMPLETED = 3, eFORWARDED = 4, eCONCURRENTLY_CLOSED = 5
            }

            /// <summary>DCN_MST.STATUS codes.</summary>
            public enum EDCN_STATUS { eINITIATED = 0, eWORK_IN_PROGRESS = 1 }
        }

        public enum LogOperations { NEW = 1 }

        public enum Objects { CR = 5 }

        public class Mail
        {
            public enum ExternalMailList { DCR_CREATION = 1, DCR_SUBMIT = 2 }
        }
    }

    public class NucleusEnumerators
    {
        /// <summary>
        /// DOCUMENT and BOM_HEADER pick the table CreateChangeRequest checks; any other value
        /// checks PART_MASTER.
        /// </summary>
        public enum Nucleus_Objects { DOCUMENT = 0, PART = 2, CHANGE_MANAGEMENT = 5, BOM_HEADER = 8 }

        /// <summary>
        /// These match the 1 and -1 that Tools' methods return.
        /// </summary>
        public enum ReturnCode_Nucleus { FAILURE = -1, SUCCESS = 1 }

        /// <summary>DOC_INFO.DOC_STATUS codes.</summary>
        public enum Document_Status { eDOCUMENT_CREATED = 0, eRELEASED = 1 }

        /// <summary>BOM_HDR.BOM_STATUS codes.</summary>
        public enum Bom_Status { eNEW = 0, eCREATED = 1, eRELEASED = 2 }

        /// <summary>PART_MASTER.PART_STATUS codes.</summary>
        public enum Part_Status { eOPEN = 0, eRELEASED = 1, eOBSOLETED = 2, eCLOSED = 3 }

        /// <summary>Sees the enumerations above under its own name too.</summary>
        public class CommonGlobals : NucleusEnumerators
        {
            /// <summary>CR_MST.STATUS codes.</summary>
            public enum CR_STATUS { eWIP = 1 }
        }
    }
}
