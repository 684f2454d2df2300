/*
 * Reads the embedded message catalogue into a dictionary of code to text on first use, and answers
 * every later lookup from it.
 */
using System.Collections.Generic;
using System.IO;

namespace WMsg
{
    /// <summary>The message catalogue (Messages.txt, shipped inside the assembly).</summary>
    public static class MsgManager
    {
        private static Dictionary<string, string> oMessages;

        /// <summary>The text of the message code; the code itself where the catalogue lacks it.</summary>
        public static string GetMessage(string sCode)
        {
            if (oMessages == null)
            {
                Dictionary<string, string> oRead = new Dictionary<string, string>();
                using (StreamReader oReader = new StreamReader(typeof(MsgManager).Assembly.GetManifestResourceStream("WMsg.Messages.txt")))
                {
                    string sLine;
                    while ((sLine = oReader.ReadLine()) != null)
                    {
                        int iEqual = sLine.IndexOf('=');
                        // Lines starting with # are skipped, as are lines with no key before the
                        // first '='. A later line with the same key wins, and a literal \n becomes
                        // a line break, so "K=a\nb" stores two lines under K.
                        if (!sLine.StartsWith("#") && iEqual > 0)
                            oRead[sLine.Substring(0, iEqual)] = sLine.Substring(iEqual + 1).Replace("\\n", "\n");
                    }
                }
                // Set only after the whole file is read, so a read that throws leaves it null and
                // the next call reads again.
                oMessages = oRead;
            }
            string sText;
            return oMessages.TryGetValue(sCode, out sText) ? sText : sCode;
        }
    }
}
