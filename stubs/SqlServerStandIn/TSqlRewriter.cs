// Stands in for SQL Server's T-SQL dialect: turns the T-SQL constructs that this project's SQL uses
// into SQLite's. Only those constructs; each rule is written from the SQL texts in the project.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;
        private const string Literal = @"'(?:[^']|'')*'";

        // dbo.NguoiDung, [dbo].[NguoiDung]
        private static readonly Regex Dbo = new Regex(@"(?<![\w\]])\[?dbo\]?\.", Options);
        // declare @PageSize int
        private static readonly Regex Declare = new Regex(@"\bdeclare\s+@\w+\s+\w+(?:\s*\(\s*\w+(?:\s*,\s*\d+)?\s*\))?\s*;?", Options);
        // set @Index=@0
        private static readonly Regex Set = new Regex(@"\bset\s+(?<v>@\w+)\s*=\s*(?<x>@\w+|-?\d+(?:\.\d+)?|" + Literal + @")\s*;?", Options);
        // stuff((SELECT '; ' + pb.Ten FROM ... FOR XML PATH(''), TYPE).value('.', 'NVARCHAR(MAX)'), 1, 1, '')
        private static readonly Regex Stuff = new Regex(@"\bstuff\s*\(\s*\(\s*SELECT\s+(?<sep>" + Literal + @")\s*\+\s*(?<expr>.+?)\s+FROM\s+(?<from>.+?)\s+FOR\s+XML\s+PATH\s*\(\s*''\s*\)\s*(?:,\s*TYPE\s*)?\)\s*(?:\.value\s*\(\s*'\.'\s*,\s*" + Literal + @"\s*\)\s*)?,\s*1\s*,\s*(?<n>\d+)\s*,\s*''\s*\)", Options);
        // FREETEXT((Ten,Email), @0)
        private static readonly Regex FreeText = new Regex(@"\bFREETEXT\s*\(\s*(?:\((?<cols>[^()]*)\)|(?<cols>[\w.\[\]]+))\s*,\s*(?<p>@\w+|" + Literal + @")\s*\)", Options);
        // ISNULL(a, b)
        private static readonly Regex IsNull = new Regex(@"\bISNULL\s*\(", Options);
        // OFFSET x ROWS FETCH NEXT y ROWS ONLY
        private static readonly Regex OffsetFetch = new Regex(@"\bOFFSET\s+(?<x>[^;]+?)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(?<y>[^;]+?)\s+ROWS?\s+ONLY\b", Options);
        // SELECT [DISTINCT] TOP n / TOP (n)
        private static readonly Regex Top = new Regex(@"\bSELECT(?<d>\s+DISTINCT)?\s+TOP\s*(?:\(\s*(?<n>\d+|@\w+)\s*\)|(?<n>\d+))\s+", Options);
        // JOIN t AS e LEFT JOIN p ON <inner condition> ON <outer condition>
        private static readonly Regex NestedJoin = new Regex(@"\bJOIN\s+(?<t>[\w\[\]]+(?:\s+AS)?\s+(?!(?:LEFT|RIGHT|INNER|OUTER|CROSS|JOIN|ON)\b)\w+)\s+(?<inner>(?:(?:LEFT|RIGHT|INNER)\s+(?:OUTER\s+)?)?JOIN\s+[\w\[\]]+(?:\s+AS)?\s+\w+\s+ON\s+(?:(?!\bON\b).)+?)\s+ON\s+(?<on>(?:(?!\b(?:WHERE|ORDER|GROUP|LEFT|RIGHT|INNER|JOIN|UNION)\b)[^;)])+)", Options);
        // ORDER BY Id, where the select list names nd.Id (SQL Server reads the select list first, SQLite finds Id ambiguous)
        private static readonly Regex OrderByName = new Regex(@"\bORDER\s+BY\s+(?<c>\w+)\b(?!\s*[.(])", Options);
        private static readonly Regex ScopeIdentity = new Regex(@"\bSCOPE_IDENTITY\s*\(\s*\)", Options);
        // '; ' + col, col + ', '
        private static readonly Regex Concat = new Regex(@"(?<pre>\+\s*)?(?<lit>" + Literal + @")(?<post>\s*\+)?", Options);

        public static string Rewrite(string sql)
        {
            if (string.IsNullOrWhiteSpace(sql)) return sql;
            sql = Dbo.Replace(sql, "");
            sql = ReplaceVariables(sql);
            sql = Stuff.Replace(sql, m => string.Format("substr((SELECT group_concat({0} || {1}, '') FROM {2}), {3})",
                m.Groups["sep"].Value, m.Groups["expr"].Value, m.Groups["from"].Value, int.Parse(m.Groups["n"].Value) + 1));
            sql = FreeText.Replace(sql, m => "(" + string.Join(" OR ", m.Groups["cols"].Value.Split(',')
                .Select(c => c.Trim()).Where(c => c.Length > 0)
                .Select(c => c + " LIKE '%' || " + m.Groups["p"].Value + " || '%'")) + ")");
            sql = IsNull.Replace(sql, "IFNULL(");
            sql = OffsetFetch.Replace(sql, "LIMIT (${y}) OFFSET (${x})");
            sql = RewriteTop(sql);
            sql = OrderByName.Replace(sql, QualifyOrderBy);
            sql = NestedJoin.Replace(sql, m => "JOIN " + m.Groups["t"].Value + " ON " + m.Groups["on"].Value.TrimEnd() + " " + m.Groups["inner"].Value + " ");
            sql = ScopeIdentity.Replace(sql, "last_insert_rowid()");
            sql = Concat.Replace(sql, m => (m.Groups["pre"].Success ? "|| " : "") + m.Groups["lit"].Value + (m.Groups["post"].Success ? " ||" : ""));
            return sql;
        }

        // declare @v int / set @v=@n: drops both and writes @n wherever @v stood.
        private static string ReplaceVariables(string sql)
        {
            if (Declare.IsMatch(sql) || Set.IsMatch(sql))
            {
                var values = Set.Matches(sql).Cast<Match>().ToDictionary(m => m.Groups["v"].Value, m => m.Groups["x"].Value, StringComparer.OrdinalIgnoreCase);
                sql = Set.Replace(Declare.Replace(sql, ""), "");
                foreach (var v in values)
                {
                    sql = Regex.Replace(sql, Regex.Escape(v.Key) + @"\b", v.Value.Replace("$", "$$"), Options);
                }
            }
            // ";WITH x AS (...)": SQLite takes no empty statement in front.
            return sql.TrimStart(' ', '\t', '\r', '\n', ';');
        }

        // SELECT TOP n ... -> SELECT ... LIMIT n, at the end of that SELECT (its closing parenthesis, ';' or the end).
        private static string RewriteTop(string sql)
        {
            Match m;
            while ((m = Top.Match(sql)).Success)
            {
                var head = "SELECT" + m.Groups["d"].Value + " ";
                var sb = new StringBuilder(sql.Substring(0, m.Index) + head + sql.Substring(m.Index + m.Length));
                var start = m.Index + head.Length;
                var end = EndOfSelect(sb.ToString(), start);
                while (end > start && char.IsWhiteSpace(sb[end - 1])) end--;
                sb.Insert(end, " LIMIT " + m.Groups["n"].Value);
                sql = sb.ToString();
            }
            return sql;
        }

        // The one select-list column "t.c" (not renamed by AS) that a bare ORDER BY c names, found at the same nesting level.
        private static string QualifyOrderBy(Match m)
        {
            var sql = m.Result("$_");
            var column = m.Groups["c"].Value;
            int depth = 0, i = m.Index - 1;
            for (; i >= 0; i--)
            {
                if (sql[i] == ')') depth++;
                else if (sql[i] == '(' && depth-- == 0) return m.Value;
                else if (depth == 0 && i + 6 <= sql.Length && string.Compare(sql, i, "SELECT", 0, 6, StringComparison.OrdinalIgnoreCase) == 0
                    && (i == 0 || !char.IsLetterOrDigit(sql[i - 1])) && !char.IsLetterOrDigit(sql[i + 6])) break;
            }
            if (i < 0) return m.Value;
            var list = sql.Substring(i + 6, m.Index - i - 6);
            string previous;
            do
            {
                previous = list;
                list = Regex.Replace(list, @"\([^()]*\)", "");
            } while (list != previous);
            var from = Regex.Match(list, @"\bFROM\b", Options);
            if (from.Success) list = list.Substring(0, from.Index);
            var owners = Regex.Matches(list, @"(?<q>\w+)\." + Regex.Escape(column) + @"\s*(?=,|$)", Options).Cast<Match>()
                .Select(x => x.Groups["q"].Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (owners.Count != 1 || Regex.IsMatch(list, @"\bAS\s+" + Regex.Escape(column) + @"\b", Options)) return m.Value;
            return m.Value.Substring(0, m.Groups["c"].Index - m.Index) + owners[0] + "." + column;
        }

        private static int EndOfSelect(string sql, int i)
        {
            var depth = 0;
            for (; i < sql.Length; i++)
            {
                var c = sql[i];
                if (c == '\'' || c == '[')
                {
                    var close = c == '[' ? ']' : '\'';
                    i = sql.IndexOf(close, i + 1);
                    if (i < 0) return sql.Length;
                }
                else if (c == '(') depth++;
                else if (c == ')' && depth-- == 0) return i;
                else if (c == ';' && depth == 0) return i;
            }
            return sql.Length;
        }
    }
}
