// Stand-in for the ERP's DataProvider library: the code's SQL is Oracle's and is sent as it is,
// but for the four forms that MariaDB 10.11 lacks even in its Oracle mode, rewritten here just
// before sending:
//   bit(            ->  `bit`(                  bit is a MariaDB keyword; bit(v, n) is a schema function
//   sql%notfound    ->  row_count() = 0         MySqlConnector counts found rows, as Oracle does
//   a.x = b.y(+)    ->  from a left join b on a.x = b.y
//   merge into t1 using (select v c from dual) t2 on (...) when matched then update set ...
//                   ->  insert into t1 (...) values (...) on duplicate key update ...
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DataProvider
{
    internal static class OracleSql
    {
        private static readonly Regex Merge = new Regex(
            @"^\s*merge\s+into\s+(\w+)\s+(\w+)\s+using\s*\(\s*select\s+(.*)\s+(\w+)\s+from\s+dual\s*\)\s*(\w+)\s+on\s*\(.*?\)\s*" +
            @"when\s+matched\s+then\s+update\s+set\s+(.*?)\s+when\s+not\s+matched\s+then\s+insert\s*\((.*?)\)\s*values\s*\((.*)\)\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"(?<![\w`])bit\s*\(", "`bit`(", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"sql\s*%\s*notfound", "row_count() = 0", RegexOptions.IgnoreCase);
            if (sql.Contains("(+)")) sql = OuterJoins(sql);
            Match m = Merge.Match(sql);
            if (m.Success)
            {
                string target = m.Groups[2].Value + ".", source = m.Groups[5].Value + "." + m.Groups[4].Value, value = m.Groups[3].Value;
                Func<string, string> local = s => Regex.Replace(s, @"\b" + Regex.Escape(target), "", RegexOptions.IgnoreCase);
                string values = Regex.Replace(m.Groups[8].Value, @"\b" + Regex.Escape(source) + @"\b", x => value, RegexOptions.IgnoreCase);
                sql = "insert into " + m.Groups[1].Value + " (" + local(m.Groups[7].Value) + ") values (" + values +
                      ") on duplicate key update " + local(m.Groups[6].Value);
            }
            return sql;
        }

        /// <summary>
        /// Moves each table whose columns carry (+) out of the top-level from list into a left join
        /// on those predicates, which leave the where clause.
        /// </summary>
        private static string OuterJoins(string sql)
        {
            int from = Find(sql, "from", 0), where = Find(sql, "where", from);
            int end = new[] { Find(sql, "group by", where), Find(sql, "order by", where), sql.Length }.Where(i => i >= 0).Min();
            List<string> tables = Split(sql.Substring(from + 4, where - from - 4), ",");
            var on = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var kept = new List<string>();
            foreach (string predicate in Split(sql.Substring(where + 5, end - where - 5), "and"))
            {
                Match outer = Regex.Match(predicate, @"(\w+)\.\w+\s*\(\+\)");
                if (!outer.Success) { kept.Add(predicate); continue; }
                if (!on.ContainsKey(outer.Groups[1].Value)) on[outer.Groups[1].Value] = new List<string>();
                on[outer.Groups[1].Value].Add(predicate.Replace("(+)", ""));
            }
            Func<string, string> alias = t => Regex.Match(t, @"(\w+)\s*$").Groups[1].Value;
            List<string> inner = tables.Where(t => !on.ContainsKey(alias(t))).ToList();
            string joined = inner.Count == 1 ? inner[0] : "(" + string.Join(",", inner) + ")";
            foreach (string t in tables.Where(t => on.ContainsKey(alias(t))))
                joined += " left join " + t + " on " + string.Join(" and ", on[alias(t)]);
            return sql.Substring(0, from + 4) + " " + joined + (kept.Count > 0 ? " where " + string.Join(" and ", kept) : "") + " " + sql.Substring(end);
        }

        /// <summary>Index of the keyword outside brackets and quotes, from start on; -1 if none.</summary>
        private static int Find(string sql, string keyword, int start)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = start; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') quoted = !quoted;
                if (quoted) continue;
                if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (depth == 0 && (i == 0 || !IsWord(sql[i - 1])) && string.Compare(sql, i, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0
                         && (i + keyword.Length == sql.Length || !IsWord(sql[i + keyword.Length])))
                    return i;
            }
            return -1;
        }

        private static List<string> Split(string text, string separator)
        {
            var parts = new List<string>();
            int at;
            while ((at = separator == "," ? Comma(text) : Find(text, separator, 0)) >= 0)
            {
                parts.Add(text.Substring(0, at).Trim());
                text = text.Substring(at + separator.Length);
            }
            parts.Add(text.Trim());
            return parts;
        }

        private static int Comma(string text)
        {
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')') depth--;
                else if (text[i] == ',' && depth == 0) return i;
            }
            return -1;
        }

        private static bool IsWord(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_';
        }
    }
}
