using QUADARIO.Security.Rest.v1;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace QUADARIO.Security
{
    /// <summary>
    /// The where and order-by texts that clients send as "filter" and "sort" (for example
    /// "Ten = N'A' AND Id IN (1, 2)", "CreatedOn DESC"), read as conditions on columns before they
    /// reach the SQL: each literal becomes a parameter, and a text that holds anything other than
    /// columns, literals, comparisons, LIKE, IN, IS [NOT] NULL, BETWEEN, AND, OR, NOT, brackets and
    /// the functions ISNULL, LOWER, UPPER, YEAR, MONTH and DAY is refused. The password column is
    /// never a condition.
    /// </summary>
    public static class NDFilter
    {
        private static readonly string[] TuKhoa = { "AND", "OR", "NOT", "LIKE", "IN", "IS", "NULL", "BETWEEN", "ASC", "DESC" };
        private static readonly string[] SoSanh = { "=", "<>", "!=", "<", ">", "<=", ">=" };
        private static readonly string[] Ham = { "ISNULL", "LOWER", "UPPER", "YEAR", "MONTH", "DAY" };

        /// <summary>
        /// The filter as "(condition)" with its literals as "@n" parameters numbered after the
        /// arguments given in before; args is before followed by those literals. A filter that
        /// starts with AND gives " AND (condition)", to follow another condition. An empty filter
        /// gives "" (null stays null).
        /// </summary>
        public static string Where(string filter, out object[] args, params object[] before)
        {
            var values = new List<object>(before ?? new object[0]);
            args = values.ToArray();
            if (string.IsNullOrWhiteSpace(filter))
                return filter == null ? null : "";
            var reader = new Reader(filter, values);
            string prefix = "";
            if (reader.Is("AND"))
            {
                reader.Next();
                prefix = " AND ";
            }
            var sql = reader.Expression();
            if (!reader.End)
                throw Invalid();
            args = values.ToArray();
            return prefix + "(" + sql + ")";
        }

        /// <summary>
        /// The sort as columns, each with ASC or DESC if given, separated by commas; an empty
        /// sort is given back as it is.
        /// </summary>
        public static string OrderBy(string sort)
        {
            if (string.IsNullOrWhiteSpace(sort))
                return sort;
            var reader = new Reader(sort, new List<object>());
            var items = new List<string>();
            do
            {
                if (items.Count > 0)
                    reader.Next();
                var item = reader.Column();
                if (reader.Is("ASC") || reader.Is("DESC"))
                    item += " " + reader.Next().ToUpperInvariant();
                items.Add(item);
            } while (reader.Is(","));
            if (!reader.End)
                throw Invalid();
            return string.Join(", ", items);
        }

        private static BusinessLayerException Invalid()
        {
            return new BusinessLayerException(500, "Điều kiện lọc hoặc sắp xếp không hợp lệ");
        }

        /// <summary>
        /// Reads the text token by token: words (columns and keywords, with "." and [brackets]),
        /// literals ('text', N'text', numbers) and the signs of the grammar.
        /// </summary>
        private class Reader
        {
            private readonly List<string> tokens = new List<string>();
            private readonly List<object> literals = new List<object>();
            private readonly List<object> values;
            private int position;

            public Reader(string text, List<object> values)
            {
                this.values = values;
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    int start = i;
                    if (c == '\'' || ((c == 'N' || c == 'n') && i + 1 < text.Length && text[i + 1] == '\''))
                    {
                        if (c != '\'') i++;
                        var value = new StringBuilder();
                        while (true)
                        {
                            i++;
                            if (i >= text.Length) throw Invalid();
                            if (text[i] == '\'')
                            {
                                if (i + 1 < text.Length && text[i + 1] == '\'') { value.Append('\''); i++; }
                                else break;
                            }
                            else value.Append(text[i]);
                        }
                        i++;
                        Literal(value.ToString());
                        continue;
                    }
                    if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1]) && !OperandBefore()))
                    {
                        i++;
                        while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                        string number = text.Substring(start, i - start);
                        long whole;
                        decimal real;
                        if (long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole)) Literal(whole);
                        else if (decimal.TryParse(number, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out real)) Literal(real);
                        else throw Invalid();
                        continue;
                    }
                    if (char.IsLetter(c) || c == '_' || c == '[')
                    {
                        while (true)
                        {
                            if (i < text.Length && text[i] == '[')
                            {
                                int close = text.IndexOf(']', i);
                                if (close < 0) throw Invalid();
                                i = close + 1;
                            }
                            else if (i < text.Length && (char.IsLetter(text[i]) || text[i] == '_'))
                            {
                                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                            }
                            else throw Invalid();
                            if (i < text.Length && text[i] == '.') i++;
                            else break;
                        }
                        tokens.Add(text.Substring(start, i - start));
                        literals.Add(null);
                        continue;
                    }
                    string sign = i + 1 < text.Length ? text.Substring(i, 2) : null;
                    if (sign != null && SoSanh.Contains(sign)) i += 2;
                    else if ("=<>(),".IndexOf(c) >= 0) i++;
                    else throw Invalid();
                    tokens.Add(text.Substring(start, i - start));
                    literals.Add(null);
                }
            }

            //'-' after a column, a literal or ")" is a minus sign, which is not allowed; else it starts a number
            private bool OperandBefore()
            {
                if (tokens.Count == 0) return false;
                var last = tokens[tokens.Count - 1];
                return last == ")" || literals[literals.Count - 1] != null || (IsWord(last) && !TuKhoa.Contains(last.ToUpperInvariant()));
            }

            private void Literal(object value)
            {
                tokens.Add("'");
                literals.Add(value);
            }

            private static bool IsWord(string token)
            {
                return char.IsLetter(token[0]) || token[0] == '_' || token[0] == '[';
            }

            public bool End { get { return position >= tokens.Count; } }

            public bool Is(string token)
            {
                return !End && literals[position] == null && string.Equals(tokens[position], token, StringComparison.OrdinalIgnoreCase);
            }

            public string Next()
            {
                if (End) throw Invalid();
                return tokens[position++];
            }

            private void Expect(string token)
            {
                if (!Is(token)) throw Invalid();
                position++;
            }

            // condition {AND|OR condition}
            public string Expression()
            {
                var sql = Condition();
                while (Is("AND") || Is("OR"))
                    sql += " " + Next().ToUpperInvariant() + " " + Condition();
                return sql;
            }

            // NOT condition | (expression) | operand comparison
            private string Condition()
            {
                if (Is("NOT"))
                {
                    Next();
                    return "NOT " + Condition();
                }
                if (Is("("))
                {
                    Next();
                    var inner = Expression();
                    Expect(")");
                    return "(" + inner + ")";
                }
                var left = Operand();
                if (Is("IS"))
                {
                    Next();
                    var not = "";
                    if (Is("NOT")) { Next(); not = "NOT "; }
                    Expect("NULL");
                    return left + " IS " + not + "NULL";
                }
                string negate = "";
                if (Is("NOT")) { Next(); negate = "NOT "; }
                if (Is("LIKE"))
                {
                    Next();
                    return left + " " + negate + "LIKE " + Operand();
                }
                if (Is("BETWEEN"))
                {
                    Next();
                    var low = Operand();
                    Expect("AND");
                    return left + " " + negate + "BETWEEN " + low + " AND " + Operand();
                }
                if (Is("IN"))
                {
                    Next();
                    Expect("(");
                    var items = new List<string> { Operand() };
                    while (Is(","))
                    {
                        Next();
                        items.Add(Operand());
                    }
                    Expect(")");
                    return left + " " + negate + "IN (" + string.Join(", ", items) + ")";
                }
                if (negate != "" || End || literals[position] != null || !SoSanh.Contains(tokens[position]))
                    throw Invalid();
                var sign = Next();
                return left + " " + sign + " " + Operand();
            }

            // a column, a literal (as a parameter), NULL or one of the functions on operands
            private string Operand()
            {
                if (End) throw Invalid();
                if (literals[position] != null)
                {
                    values.Add(literals[position++]);
                    return "@" + (values.Count - 1);
                }
                if (Is("NULL"))
                {
                    Next();
                    return "NULL";
                }
                if (Ham.Contains(tokens[position].ToUpperInvariant()) && position + 1 < tokens.Count && tokens[position + 1] == "(")
                {
                    var ham = Next().ToUpperInvariant();
                    Next();
                    var items = new List<string> { Operand() };
                    while (Is(","))
                    {
                        Next();
                        items.Add(Operand());
                    }
                    Expect(")");
                    return ham + "(" + string.Join(", ", items) + ")";
                }
                return Column();
            }

            // a column: [alias.]name, not a keyword and not the password
            public string Column()
            {
                if (End || literals[position] != null || !IsWord(tokens[position]) || TuKhoa.Contains(tokens[position].ToUpperInvariant()))
                    throw Invalid();
                var column = tokens[position++];
                if (column.Split('.').Last().Trim('[', ']').Equals("MatKhau", StringComparison.OrdinalIgnoreCase))
                    throw Invalid();
                if (Is("(")) throw Invalid();
                return column;
            }
        }
    }
}
