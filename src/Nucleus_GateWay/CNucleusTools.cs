/*
 * Lines up labels in two passes. The first finds the widest trimmed label among lines whose
 * separator sits past position 0. The second pads each such label to that width and rebuilds it as
 * label, separator and trimmed value, joined by CRLF.
 */
using System.Collections.Generic;
using System.Text;

namespace Nucleus_GateWay
{
    public static class CNucleusTools
    {
        /// <summary>Lines of "label&lt;separator&gt;value" as one text, the separators lined up.</summary>
        public static string AlignText(List<string> lstLines, string sSeparator)
        {
            int iWidth = 0;
            foreach (string sLine in lstLines)
                if (sLine.IndexOf(sSeparator) > 0)
                    iWidth = System.Math.Max(iWidth, sLine.Substring(0, sLine.IndexOf(sSeparator)).TrimEnd().Length);
            StringBuilder oText = new StringBuilder();
            foreach (string sLine in lstLines)
            {
                int iAt = sLine.IndexOf(sSeparator);
                if (oText.Length > 0) oText.Append("\r\n");
                // For ["Id: 7", "Name : x"] with ":", the width is 4, giving "Id   : 7" and "Name
                // : x". A line with no separator, or one at position 0, passes unchanged.
                if (iAt > 0)
                    oText.Append(sLine.Substring(0, iAt).TrimEnd().PadRight(iWidth) + " " + sSeparator + " " + sLine.Substring(iAt + sSeparator.Length).Trim());
                else
                    oText.Append(sLine);
            }
            return oText.ToString();
        }
    }
}
