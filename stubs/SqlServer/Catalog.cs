// Stand-in for SQL Server, for tries and tests only: an in-memory catalogue of user tables, their
// columns and their extended properties, and the few statements that the two programs send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    public class Column
    {
        public string Name;
        public string Type;
        public int Length;
        public int Scale;
        public bool Nullable = true;
        public bool Identity;
        public Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class TableDef
    {
        public string Name;
        public List<Column> Columns = new List<Column>();
        public Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// What one statement gives: a result set (Columns and Rows), a done with no rows, or an error.
    /// </summary>
    public class Result
    {
        public List<string> Columns = new List<string>();
        public List<bool> IsInt = new List<bool>();
        public List<object[]> Rows;
        public int ErrorNumber;
        public string Error;
    }

    public class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    public class Catalog
    {
        public List<TableDef> Tables = new List<TableDef>();

        const RegexOptions Opt = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        const string Literal = @"N?'((?:[^']|'')*)'";
        static readonly Dictionary<string, int> FixedLength = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["int"] = 4, ["datetime"] = 8, ["money"] = 8, ["timestamp"] = 8
        };
        static readonly string[] IntFields = { "length", "xscale", "isnullable", "domain", "status", "colstat" };

        /// <summary>
        /// Runs a batch statement by statement; the batch stops at the first error.
        /// </summary>
        public List<Result> Execute(string batch)
        {
            var results = new List<Result>();
            lock (this)
            {
                string rest = batch.Trim();
                while (rest != "")
                {
                    try
                    {
                        Match create = Regex.Match(rest, @"^create\s+table\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*\(", Opt);
                        if (create.Success)
                        {
                            int end = Closing(rest, create.Length - 1);
                            CreateTable(create.Groups[1].Value, rest.Substring(create.Length, end - create.Length));
                            rest = rest.Substring(end + 1).TrimStart(' ', '\t', '\r', '\n', ';');
                            results.Add(new Result());
                            continue;
                        }
                        results.Add(Regex.IsMatch(rest, @"^select\s", Opt) ? Select(rest) : Exec(rest));
                    }
                    catch (SqlError e)
                    {
                        results.Add(new Result { ErrorNumber = e.Number, Error = e.Message });
                    }
                    // Any statement other than create table ends the batch here, so whatever
                    // follows a select or exec is dropped without a result, whereas SQL Server
                    // runs every statement of a batch.
                    break;
                }
            }
            return results;
        }

        static int Closing(string text, int open)
        {
            int depth = 0;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '(') depth++;
                else if (text[i] == ')' && --depth == 0) return i;
            }
            throw new SqlError(102, "Incorrect syntax near the end of: " + text);
        }

        static List<string> SplitTopLevel(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '\'') quoted = !quoted;
                else if (!quoted && ch == '(') depth++;
                else if (!quoted && ch == ')') depth--;
                else if (!quoted && depth == 0 && ch == ',')
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start).Trim());
            return parts;
        }

        TableDef Find(string name)
        {
            return Tables.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        void CreateTable(string name, string body)
        {
            if (Find(name) != null) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
            var table = new TableDef { Name = name };
            foreach (string def in SplitTopLevel(body))
            {
                Match m = Regex.Match(def, @"^\[?(\w+)\]?\s+(\w+)(?:\s*\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\))?(.*)$", Opt);
                if (!m.Success) throw new SqlError(102, $"Incorrect syntax near '{def}'.");
                var col = new Column { Name = m.Groups[1].Value, Type = m.Groups[2].Value.ToLower() };
                string size = m.Groups[3].Value, tail = m.Groups[5].Value.ToLower();
                int n = size == "" ? 1 : int.Parse(size);
                if (col.Type == "nvarchar") col.Length = 2 * n;
                else if (col.Type == "varchar") col.Length = n;
                else if (col.Type == "numeric")
                {
                    int precision = size == "" ? 18 : n;
                    col.Length = precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17;
                    col.Scale = m.Groups[4].Value == "" ? 0 : int.Parse(m.Groups[4].Value);
                }
                else if (FixedLength.TryGetValue(col.Type, out int length)) col.Length = length;
                else throw new SqlError(2715, $"Column, parameter, or variable #{table.Columns.Count + 1}: Cannot find data type {col.Type}.");
                // Default clauses and other constraints in the rest of the definition are not
                // kept.
                col.Identity = Regex.IsMatch(tail, @"\bidentity\b");
                col.Nullable = !col.Identity && !Regex.IsMatch(tail, @"\bnot\s+null\b");
                table.Columns.Add(col);
            }
            Tables.Add(table);
        }

        /// <summary>
        /// The catalogue queries: rows over sysobjects (one a user table) or over syscolumns (one a
        /// column of the table that the where clause names), joined to systypes, syscomments and
        /// sys.extended_properties by the aliases that the from clause gives them.
        /// </summary>
        Result Select(string sql)
        {
            Match m = Regex.Match(sql, @"^select\s+(.*?)\s+from\s+(\w+)\s+(\w+)(.*?)(?:\bwhere\b(.*?))?(?:\border\s+by\b(.*))?$", Opt);
            string baseTable = m.Groups[2].Value.ToLower();
            // Any query not over sysobjects or syscolumns fails with 208 here, though SQL Server
            // runs it.
            if (!m.Success || !(baseTable == "sysobjects" || baseTable == "syscolumns"))
                throw new SqlError(208, "Only the catalogue queries are supported: " + sql);
            string joins = m.Groups[4].Value, where = m.Groups[5].Value, order = m.Groups[6].Value.Trim();
            var source = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { [m.Groups[3].Value] = baseTable };
            var property = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match j in Regex.Matches(joins, @"join\s+([\w.]+)\s+(\w+)\s+on\s+(.*?)(?=\bleft\b|\binner\b|$)", Opt))
            {
                source[j.Groups[2].Value] = j.Groups[1].Value.ToLower();
                Match name = Regex.Match(j.Groups[3].Value, @"\b" + j.Groups[2].Value + @"\.name\s*=\s*'(\w+)'", Opt);
                if (name.Success) property[j.Groups[2].Value] = name.Groups[1].Value;
            }
            string objects = source.FirstOrDefault(s => s.Value == "sysobjects").Key;

            // Only name like and name = conditions on sysobjects filter the rows; every other
            // condition of the where clause, such as one on the object type, is ignored here,
            // unlike SQL Server.
            IEnumerable<TableDef> tables = Tables;
            Match like = Regex.Match(where, @"\b" + objects + @"\.name\s+like\s+" + Literal, Opt);
            if (like.Success)
            {
                // A bracketed character class in the pattern is matched literally here, unlike SQL
                // Server's LIKE.
                string pattern = "^" + Regex.Escape(like.Groups[1].Value.Replace("''", "'")).Replace("%", ".*").Replace("_", ".") + "$";
                tables = tables.Where(t => Regex.IsMatch(t.Name, pattern, Opt));
            }
            Match equal = Regex.Match(where, @"\b" + objects + @"\.name\s*=\s*" + Literal, Opt);
            if (equal.Success) tables = tables.Where(t => string.Equals(t.Name, equal.Groups[1].Value.Replace("''", "'"), StringComparison.OrdinalIgnoreCase));
            if (order.Equals(objects + ".name", StringComparison.OrdinalIgnoreCase)) tables = tables.OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase);
            var rows = baseTable == "sysobjects"
                ? tables.Select(t => (t, (Column)null))
                : tables.SelectMany(t => t.Columns.Select(c => (t, c)));

            var result = new Result { Rows = new List<object[]>() };
            var items = new List<Func<TableDef, Column, object>>();
            foreach (string item in SplitTopLevel(m.Groups[1].Value))
            {
                Match i = Regex.Match(item, @"^(?:isnull\((?<ref>.+?),\s*'(?<default>[^']*)'\)|(?<ref>[\w.\[\]]+))(?:\s+(?:as\s+)?(?<alias>\w+))?$", Opt);
                Match r = Regex.Match(i.Groups["ref"].Value, @"^(\w+)\.\[?(\w+)\]?$");
                if (!i.Success || !r.Success || !source.ContainsKey(r.Groups[1].Value))
                    throw new SqlError(207, $"Invalid column name '{item}'.");
                string alias = r.Groups[1].Value, field = r.Groups[2].Value.ToLower();
                bool wrapped = i.Groups["default"].Success;
                string fallback = i.Groups["default"].Value;
                result.Columns.Add(i.Groups["alias"].Success ? i.Groups["alias"].Value : r.Groups[2].Value);
                // Length, xscale, status and colstat are sent as int here, while SQL Server gives
                // several of these syscolumns columns smaller types, such as smallint for length
                // and tinyint for xscale.
                result.IsInt.Add(source[alias] == "syscolumns" && IntFields.Contains(field));
                Func<TableDef, Column, object> value = Field(source[alias], field, property.TryGetValue(alias, out string p) ? p : null);
                items.Add((t, c) => value(t, c) ?? (wrapped ? fallback : null));
            }
            foreach (var (t, c) in rows) result.Rows.Add(items.Select(f => f(t, c)).ToArray());
            return result;
        }

        static Func<TableDef, Column, object> Field(string source, string field, string property)
        {
            switch (source + "." + field)
            {
                case "sysobjects.name": return (t, c) => t.Name;
                case "syscolumns.name": return (t, c) => c.Name;
                case "syscolumns.length": return (t, c) => c.Length;
                case "syscolumns.xscale": return (t, c) => c.Scale;
                case "syscolumns.isnullable": return (t, c) => c.Nullable ? 1 : 0;
                case "syscolumns.domain": return (t, c) => 0;
                case "syscolumns.status": return (t, c) => (c.Nullable ? 8 : 0) | (c.Identity ? 0x80 : 0);
                case "syscolumns.colstat": return (t, c) => c.Identity ? 1 : 0;
                case "systypes.name": return (t, c) => c.Type;
                // Always null, as default clauses are not kept, where SQL Server returns the
                // stored text of a column default.
                case "syscomments.text": return (t, c) => null;
                case "sys.extended_properties.value":
                    return (t, c) => (c == null ? t.Properties : c.Properties).TryGetValue(property ?? "", out string v) ? v : null;
            }
            throw new SqlError(207, $"Invalid column name '{field}'.");
        }

        /// <summary>
        /// sp_addextendedproperty and sp_updateextendedproperty on a table or on one of its columns.
        /// </summary>
        Result Exec(string sql)
        {
            Match m = Regex.Match(sql, @"^exec\s+(sp_addextendedproperty|sp_updateextendedproperty)\s+(.*)$", Opt);
            if (!m.Success) throw new SqlError(102, "Unsupported statement: " + sql);
            var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in SplitTopLevel(m.Groups[2].Value.Trim().TrimEnd(';')))
            {
                Match a = Regex.Match(arg, @"^@(\w+)\s*=\s*(?:" + Literal + @"|(\w+))$", Opt);
                if (!a.Success) throw new SqlError(102, $"Incorrect syntax near '{arg}'.");
                args[a.Groups[1].Value] = a.Groups[2].Success ? a.Groups[2].Value.Replace("''", "'") : a.Groups[3].Value;
            }
            // The level type arguments and level0name are ignored: level1name is taken as a table
            // of dbo and level2name as its column, whereas SQL Server checks them.
            args.TryGetValue("name", out string name);
            args.TryGetValue("level1name", out string tableName);
            args.TryGetValue("level2name", out string columnName);
            string target = "dbo." + tableName + (columnName == null ? "" : "." + columnName);
            TableDef table = Find(tableName ?? "");
            Column column = columnName == null ? null : table?.Columns.Find(c => string.Equals(c.Name, columnName, StringComparison.OrdinalIgnoreCase));
            if (name == null || table == null || (columnName != null && column == null))
                throw new SqlError(15135, $"Object is invalid. Extended properties are not permitted on '{target}', or the object does not exist.");
            var properties = column == null ? table.Properties : column.Properties;
            bool add = m.Groups[1].Value.ToLower() == "sp_addextendedproperty";
            if (add && properties.ContainsKey(name))
                throw new SqlError(15233, $"Property cannot be added. Property '{name}' already exists for '{target}'.");
            if (!add && !properties.ContainsKey(name))
                throw new SqlError(15217, $"Property cannot be updated or deleted. Property '{name}' does not exist for '{target}'.");
            properties[name] = args.TryGetValue("value", out string value) ? value : null;
            return new Result();
        }
    }
}
