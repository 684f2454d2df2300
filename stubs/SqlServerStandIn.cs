// Stand-in for SQL Server, which no package registry serves (see README): a MariaDB connection
// through MySqlConnector, opened from the host's connection setting "DCRBL". Each T-SQL statement
// is rewritten into MariaDB's dialect where the two differ (TOP n, two-argument ISNULL,
// IF NOT EXISTS (...) [BEGIN] ... [END] [ELSE BEGIN ... END]); every other statement passes as it is.
using System;
using System.Configuration;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Stubs
{
    public class SqlServerConnection : IDisposable
    {
        private readonly MySqlConnection oConn;
        private MySqlTransaction oTrans;

        public SqlServerConnection()
        {
            oConn = new MySqlConnection(ConfigurationManager.ConnectionStrings["DCRBL"].ConnectionString);
            oConn.Open();
            // Not strict, as SQL Server stores '' into an INT column; quotes only, no backslash escapes.
            using (MySqlCommand oCmd = new MySqlCommand("SET SESSION sql_mode = 'NO_BACKSLASH_ESCAPES,NO_ENGINE_SUBSTITUTION'", oConn))
                oCmd.ExecuteNonQuery();
        }

        public bool InTransaction { get { return oTrans != null; } }

        public void Begin() { oTrans = oConn.BeginTransaction(); }

        public void Commit() { oTrans.Commit(); oTrans = null; }

        public void Rollback() { oTrans.Rollback(); oTrans = null; }

        /// <summary>A command for one T-SQL statement; oValues bind to @p0, @p1, ...</summary>
        public MySqlCommand Command(string sTSql, object[] oValues)
        {
            MySqlCommand oCmd = new MySqlCommand(Rewrite(sTSql), oConn, oTrans);
            for (int i = 0; oValues != null && i < oValues.Length; i++)
                oCmd.Parameters.AddWithValue("@p" + i, oValues[i] ?? DBNull.Value);
            return oCmd;
        }

        public static string Rewrite(string sSql)
        {
            Match oIf = Regex.Match(sSql, @"^\s*IF\s+NOT\s+EXISTS\s*\(", RegexOptions.IgnoreCase);
            if (oIf.Success)
            {
                int iDepth = 1, i = oIf.Length;
                for (; i < sSql.Length && iDepth > 0; i++)
                    iDepth += sSql[i] == '(' ? 1 : sSql[i] == ')' ? -1 : 0;
                string sCondition = sSql.Substring(oIf.Length - 1, i - oIf.Length + 1);
                string sRest = sSql.Substring(i).Trim(), sThen = sRest, sElse = null;
                Match oBlock = Regex.Match(sRest, @"^BEGIN\s+(.*?)\s+END\s*(ELSE\s+BEGIN\s+(.*)\s+END)?\s*$",
                    RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (oBlock.Success)
                {
                    sThen = oBlock.Groups[1].Value;
                    if (oBlock.Groups[3].Success) sElse = oBlock.Groups[3].Value;
                }
                return "BEGIN NOT ATOMIC IF NOT EXISTS " + Rewrite(sCondition) + " THEN " + Rewrite(sThen) + ";"
                    + (sElse == null ? "" : " ELSE " + Rewrite(sElse) + ";") + " END IF; END";
            }
            Match oTop = Regex.Match(sSql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (oTop.Success)
                sSql = "SELECT " + oTop.Groups[2].Value.TrimEnd() + " LIMIT " + oTop.Groups[1].Value;
            return Regex.Replace(sSql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        }

        public void Dispose() { oConn.Dispose(); }
    }
}
