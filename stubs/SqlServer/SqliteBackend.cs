// Stands in for SQL Server's database engine: one SQLite file per database (Mono.Data.Sqlite) and a small T-SQL to
// SQLite translation of what LINQ to SQL, DBManager and SnapshotManager send; foreign keys are kept in a table
// __fk and checked after each INSERT/UPDATE/DELETE so a violation names its constraint (SQL Server error 547).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class StmtResult
    {
        public List<TdsColumn> Columns; public List<object[]> Rows; public long Count = -1;
        public int ErrorNumber; public string ErrorMessage; public string NewDatabase, OldDatabase;
    }

    internal class SqliteBackend : IDisposable
    {
        #region Fields
        private const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private const string N = @"(\[[^\]]+\]|[\w#]+)";
        private const string Types = "uniqueidentifier|datetime2|datetime|smalldatetime|date|bit|tinyint|smallint|int|bigint|decimal|numeric|money|smallmoney|float|real|nvarchar|varchar|nchar|char|ntext|text|varbinary|binary|image|sysname";
        private static bool mblnRegistered;
        private SqliteConnection mobjCon;
        public string Database;
        #endregion

        public SqliteBackend(string vstrDatabase) { Open(vstrDatabase); }

        public void Dispose() { if (mobjCon != null) mobjCon.Dispose(); mobjCon = null; }

        #region Databases
        private static string FileOf(string vstrDatabase) { return Path.Combine(TdsServer.DataFolder, vstrDatabase.ToLowerInvariant() + ".db"); }

        public static bool Exists(string vstrDatabase) { return vstrDatabase.Equals("master", StringComparison.OrdinalIgnoreCase) || File.Exists(FileOf(vstrDatabase)); }

        private void Open(string vstrDatabase)
        {
            Dispose();
            mobjCon = new SqliteConnection("Data Source=" + FileOf(vstrDatabase) + ";Version=3;Default Timeout=30");
            mobjCon.Open();
            Database = vstrDatabase;
            Run("CREATE TABLE IF NOT EXISTS __fk(name, child, ccols, parent, pcols)");
            // Here sys.objects lists only tables, all as schema 1 with type U, and sys.indexes
            // lists only indexes created by name, all as nonclustered; SQL Server's catalog views
            // also list constraints, views and the indexes behind primary and unique keys.
            Run("CREATE TEMP VIEW sys_objects AS SELECT OBJECT_ID(name) AS object_id, name, 'U' AS type, 'USER_TABLE' AS type_desc, 1 AS schema_id FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%' AND name <> '__fk'");
            Run("CREATE TEMP VIEW sys_indexes AS SELECT OBJECT_ID(tbl_name) AS object_id, name, 2 AS type, 'NONCLUSTERED' AS type_desc FROM main.sqlite_master WHERE type = 'index' AND name NOT LIKE 'sqlite%'");
        }

        /// <summary>Connection reset (pooled SqlConnection reused): roll back and go back to the login database.</summary>
        public void Reset(string vstrLoginDatabase)
        {
            try { Run("ROLLBACK"); } catch (SqliteException) { }
            if (!string.Equals(Database, vstrLoginDatabase, StringComparison.OrdinalIgnoreCase)) Open(vstrLoginDatabase);
        }

        public string Transaction(string vstrStatement)
        {
            try { Run(vstrStatement); return null; } catch (SqliteException ex) { return ex.Message; }
        }

        private void Run(string vstrSql, params object[] vobjArgs)
        {
            using (SqliteCommand objCommand = new SqliteCommand(vstrSql, mobjCon))
            {
                for (int i = 0; i < vobjArgs.Length; i++) objCommand.Parameters.Add(new SqliteParameter("@a" + i, vobjArgs[i]));
                objCommand.ExecuteNonQuery();
            }
        }
        #endregion

        #region Functions
        public static void RegisterFunctions()
        {
            if (mblnRegistered) return;
            mblnRegistered = true;
            SqliteFunction.RegisterFunction(typeof(ObjectIdFunction));
            SqliteFunction.RegisterFunction(typeof(DbIdFunction));
        }

        [SqliteFunction(Name = "OBJECT_ID", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class ObjectIdFunction : SqliteFunction
        {
            /// <summary>
            /// This gives a number for any name, whether or not such an object exists, computed
            /// from the last dotted part of the name alone, so the same table name in two schemas
            /// gets the same number; SQL Server's OBJECT_ID gives NULL for an unknown object.
            /// </summary>
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return null;
                string strName = Regex.Replace(args[0].ToString(), @"[\[\]]", "").ToLowerInvariant();
                strName = strName.Substring(strName.LastIndexOf('.') + 1);
                long lngHash = 17;
                foreach (char c in strName) lngHash = (lngHash * 31 + c) % 2147483629;
                return lngHash;
            }
        }

        [SqliteFunction(Name = "DB_ID", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class DbIdFunction : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                // The id is the name's position in a list with master first and the other database
                // files after it in the order Directory.GetFiles returns them, so an id can shift
                // as databases are added, unlike SQL Server's ids, which are fixed when a database
                // is created.
                if (args[0] == null || args[0] is DBNull || !Exists(args[0].ToString())) return null;
                List<string> objNames = DatabaseNames();
                return (long)objNames.FindIndex(n => n.Equals(args[0].ToString(), StringComparison.OrdinalIgnoreCase)) + 1;
            }
        }

        private static List<string> DatabaseNames()
        {
            List<string> objNames = new List<string> { "master" };
            foreach (string strFile in Directory.GetFiles(TdsServer.DataFolder, "*.db"))
            {
                string strName = Path.GetFileNameWithoutExtension(strFile);
                if (strName != "master") objNames.Add(strName);
            }
            return objNames;
        }
        #endregion

        #region Values
        internal static object ToSqlite(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Guid) return v.ToString();
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is decimal) return ((decimal)v).ToString(CultureInfo.InvariantCulture);
            return v;
        }

        internal static string ToText(object v)
        {
            return v is DateTime || v is Guid || v is bool || v is decimal ? ToSqlite(v).ToString() : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        internal static decimal ToDecimal(object v) { return v is string ? decimal.Parse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture) : Convert.ToDecimal(v, CultureInfo.InvariantCulture); }

        internal static DateTime ToDateTime(object v) { return DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture); }

        /// <summary>The column's declared type (CREATE TABLE) decides its TDS type; expressions take theirs from the values.</summary>
        private static TdsColumn Describe(string vstrName, string vstrDeclared, List<object[]> vobjRows, int vintIndex)
        {
            TdsColumn c = new TdsColumn { Name = vstrName };
            Match m = Regex.Match(vstrDeclared ?? "", @"^\s*\[?(\w+)\]?\s*(?:\(\s*(\w+)\s*(?:,\s*(\d+))?\s*\))?", I);
            int intA, intB;
            if (!int.TryParse(m.Groups[2].Value, out intA)) intA = m.Groups[2].Value.Equals("max", StringComparison.OrdinalIgnoreCase) ? -1 : 0;
            int.TryParse(m.Groups[3].Value, out intB);
            switch (m.Groups[1].Value.ToLowerInvariant())
            {
                case "uniqueidentifier": c.Type = 0x24; c.Size = 16; return c;
                case "int": case "smallint": case "tinyint": c.Type = 0x26; c.Size = 4; return c;
                case "bigint": c.Type = 0x26; c.Size = 8; return c;
                case "bit": c.Type = 0x68; c.Size = 1; return c;
                // date, smalldatetime and datetime2 columns report the same type as datetime, and
                // varchar, char and text columns report the same type as nvarchar, whereas SQL
                // Server describes each with its own type.
                case "datetime": case "datetime2": case "smalldatetime": case "date": c.Type = 0x6F; c.Size = 8; return c;
                case "decimal": case "numeric": c.Type = 0x6A; c.Precision = (byte)(intA > 0 ? Math.Min(intA, 38) : 18); c.Scale = (byte)intB; return c;
                case "money": case "smallmoney": c.Type = 0x6E; c.Size = 8; return c;
                case "float": case "real": c.Type = 0x6D; c.Size = 8; return c;
                case "nvarchar": case "varchar": case "nchar": case "char": c.Type = 0xE7; c.Size = intA <= 0 || intA > 4000 ? -1 : intA; return c;
                case "sysname": c.Type = 0xE7; c.Size = 128; return c;
                case "ntext": case "text": c.Type = 0xE7; c.Size = -1; return c;
                case "varbinary": case "binary": case "image": c.Type = 0xA5; c.Size = -1; return c;
            }
            object v = null; bool blnLong = false, blnLongText = false;
            foreach (object[] objRow in vobjRows)
            {
                if (objRow[vintIndex] == null) continue;
                if (v == null) v = objRow[vintIndex];
                if (objRow[vintIndex] is long && ((long)objRow[vintIndex] > int.MaxValue || (long)objRow[vintIndex] < int.MinValue)) blnLong = true;
                if (objRow[vintIndex] is string && ((string)objRow[vintIndex]).Length > 4000) blnLongText = true;
            }
            if (v is Guid) return Describe(vstrName, "uniqueidentifier", vobjRows, vintIndex);
            if (v is DateTime) return Describe(vstrName, "datetime", vobjRows, vintIndex);
            if (v is bool) return Describe(vstrName, "bit", vobjRows, vintIndex);
            if (v is decimal) return Describe(vstrName, "decimal(38,10)", vobjRows, vintIndex);
            if (v is double || v is float) return Describe(vstrName, "float", vobjRows, vintIndex);
            if (v is byte[]) return Describe(vstrName, "varbinary(max)", vobjRows, vintIndex);
            if (v is string) return Describe(vstrName, blnLongText ? "nvarchar(max)" : "nvarchar(4000)", vobjRows, vintIndex);
            return Describe(vstrName, blnLong ? "bigint" : "int", vobjRows, vintIndex);
        }
        #endregion

        #region Execution
        /// <summary>Runs a T-SQL batch (statements split at ';' and GO lines); stops at the first error.</summary>
        public List<StmtResult> Execute(string vstrSql, List<KeyValuePair<string, object>> vobjParams)
        {
            List<StmtResult> objResults = new List<StmtResult>();
            foreach (string strStatement in Split(vstrSql))
            {
                StmtResult objResult;
                try { objResult = ExecuteOne(strStatement, vobjParams); }
                catch (SqliteException ex) { objResult = SqlError(ex); }
                catch (Exception ex) { objResult = new StmtResult { ErrorNumber = 50000, ErrorMessage = ex.Message }; }
                objResults.Add(objResult);
                // Ending the batch at the first failed statement differs from SQL Server, where
                // errors such as a key or foreign key violation end only that statement and the
                // rest of the batch still runs.
                if (objResult.ErrorMessage != null) break;
            }
            return objResults;
        }

        /// <summary>Splits a batch at ';', GO lines and at lines starting a new statement (T-SQL needs no ';'), outside quotes and parentheses.</summary>
        private static List<string> Split(string vstrSql)
        {
            List<string> objStatements = new List<string>();
            int intStart = 0, intDepth = 0; char chrQuote = '\0';
            for (int i = 0; i <= vstrSql.Length; i++)
            {
                char c = i < vstrSql.Length ? vstrSql[i] : ';';
                if (chrQuote != '\0') { if (c == chrQuote) chrQuote = '\0'; continue; }
                if (c == '\'') chrQuote = '\''; else if (c == '[') chrQuote = ']'; else if (c == '(') intDepth++; else if (c == ')') intDepth--;
                else if (c == ';' || (c == '\n' && intDepth == 0 && StartsStatement(vstrSql.Substring(intStart, i - intStart).Trim(), vstrSql.Substring(i + 1))))
                {
                    string strPart = Regex.Replace(vstrSql.Substring(intStart, i - intStart), @"^\s*GO\s*$", "", I | RegexOptions.Multiline).Trim();
                    if (strPart.Length > 0) objStatements.Add(strPart);
                    intStart = i + 1;
                }
            }
            return objStatements;
        }

        private static bool StartsStatement(string vstrPiece, string vstrRest)
        {
            Match m = Regex.Match(vstrRest, @"^\s*(CREATE|ALTER|DROP|USE|IF|INSERT|DELETE|UPDATE|EXEC|EXECUTE|DECLARE|GRANT|SET|SELECT|GO)\b", I);
            if (!m.Success || vstrPiece.Length == 0) return false;
            string strKeyword = m.Groups[1].Value.ToUpperInvariant(), strFirst = Regex.Match(vstrPiece, @"^\w+").Value.ToUpperInvariant();
            if (strFirst == "IF" && ConditionEnd(vstrPiece) >= vstrPiece.Length - 1) return false;
            return !(strKeyword == "SET" && strFirst == "UPDATE") && !(strKeyword == "SELECT" && strFirst == "INSERT");
        }

        /// <summary>Index of the ')' closing the first '(' of an IF [NOT] EXISTS (...) statement.</summary>
        private static int ConditionEnd(string s)
        {
            int intDepth = 0, i = s.IndexOf('(');
            for (; i >= 0 && i < s.Length; i++) { if (s[i] == '(') intDepth++; else if (s[i] == ')' && --intDepth == 0) return i; }
            return s.Length;
        }

        private static string Unquote(string vstrName) { return vstrName.Trim().Trim('[', ']'); }

        private static string[] Columns(string vstrList)
        {
            List<string> objColumns = new List<string>();
            foreach (string strColumn in vstrList.Split(',')) objColumns.Add(Unquote(Regex.Replace(strColumn.Trim(), @"\s+(ASC|DESC)$", "", I)).ToLowerInvariant());
            return objColumns.ToArray();
        }

        private StmtResult ExecuteOne(string s, List<KeyValuePair<string, object>> vobjParams)
        {
            s = Regex.Replace(s, @"\bsys\s*\.\s*(\w+)", "sys_$1", I);
            s = Regex.Replace(s, @"(\[dbo\]|\bdbo)\s*\.\s*", "", I);
            s = Regex.Replace(s, @"(?<![\w'])N'", "'");
            s = Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", I);
            Match m;
            if ((m = Regex.Match(s, @"^USE\s+" + N + @"\s*$", I)).Success)
            {
                string strDatabase = Unquote(m.Groups[1].Value);
                if (!Exists(strDatabase)) return new StmtResult { ErrorNumber = 911, ErrorMessage = string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", strDatabase) };
                string strOld = Database;
                Open(strDatabase);
                return new StmtResult { NewDatabase = strDatabase, OldDatabase = strOld };
            }
            if ((m = Regex.Match(s, @"^CREATE\s+DATABASE\s+" + N, I)).Success)
            {
                string strDatabase = Unquote(m.Groups[1].Value);
                if (Exists(strDatabase)) return new StmtResult { ErrorNumber = 1801, ErrorMessage = string.Format("Database '{0}' already exists. Choose a different database name.", strDatabase) };
                new SqliteBackend(strDatabase).Dispose();
                return new StmtResult();
            }
            // SET options such as NOCOUNT, XACT_ABORT or IDENTITY_INSERT are accepted and have no
            // effect here, unlike in SQL Server.
            if (Regex.IsMatch(s, @"^SET\s", I))
            {
                return new StmtResult();
            }
            if ((m = Regex.Match(s, @"^IF\s+(NOT\s+)?EXISTS\s*\(", I)).Success)
            {
                int intEnd = ConditionEnd(s);
                StmtResult objCondition = ExecuteOne("SELECT EXISTS(" + s.Substring(m.Length, intEnd - m.Length) + ")", vobjParams);
                if (objCondition.ErrorMessage != null) return objCondition;
                if ((Convert.ToInt64(objCondition.Rows[0][0]) != 0) == (m.Groups[1].Length == 0)) return ExecuteOne(s.Substring(intEnd + 1).Trim(), vobjParams);
                return new StmtResult();
            }
            // Nothing after the referenced column list is kept, so an ON DELETE or ON UPDATE
            // action such as CASCADE is lost, and deleting a referenced row then fails with 547
            // where SQL Server would cascade.
            if ((m = Regex.Match(s, @"^ALTER\s+TABLE\s+" + N + @"\s+(?:WITH\s+(?:NO)?CHECK\s+)?ADD\s+CONSTRAINT\s+" + N + @"\s+FOREIGN\s+KEY\s*\(([^)]*)\)\s*REFERENCES\s+" + N + @"\s*\(([^)]*)\)", I)).Success)
            {
                Run("INSERT INTO __fk VALUES (@a0, @a1, @a2, @a3, @a4)", Unquote(m.Groups[2].Value), Unquote(m.Groups[1].Value), m.Groups[3].Value, Unquote(m.Groups[4].Value), m.Groups[5].Value);
                return new StmtResult();
            }
            if ((m = Regex.Match(s, @"^CREATE\s+TABLE\s+" + N, I)).Success)
            {
                StmtResult objCreated = Query(Ddl(s, true), vobjParams);
                foreach (Match f in Regex.Matches(s, @"CONSTRAINT\s+" + N + @"\s+FOREIGN\s+KEY\s*\(([^)]*)\)\s*REFERENCES\s+" + N + @"\s*\(([^)]*)\)", I))
                    Run("INSERT INTO __fk VALUES (@a0, @a1, @a2, @a3, @a4)", Unquote(f.Groups[1].Value), Unquote(m.Groups[1].Value), f.Groups[2].Value, Unquote(f.Groups[3].Value), f.Groups[4].Value);
                return objCreated;
            }
            else if (Regex.IsMatch(s, @"^CREATE\s+(UNIQUE\s+)?((NON)?CLUSTERED\s+)?INDEX\s", I)) s = Ddl(s, false);
            else if ((m = Regex.Match(s, @"^DROP\s+INDEX\s+" + N + @"\s+ON\s+", I)).Success) s = "DROP INDEX " + m.Groups[1].Value;
            else if ((m = Regex.Match(s, @"^DROP\s+TABLE\s+" + N + @"\s*$", I)).Success)
            {
                StmtResult objDropped = Query(s, vobjParams);
                Run("DELETE FROM __fk WHERE child = @a0 COLLATE NOCASE", Unquote(m.Groups[1].Value));
                return objDropped;
            }
            else if ((m = Regex.Match(s, @"^SELECT\s+(DISTINCT\s+)?TOP\s*(?:\(\s*([^)]+?)\s*\)|(\d+))\s*", I)).Success)
                s = "SELECT " + m.Groups[1].Value + s.Substring(m.Length) + " LIMIT " + m.Groups[2].Value + m.Groups[3].Value;
            if ((m = Regex.Match(s, @"^(INSERT\s+INTO|UPDATE|DELETE\s+FROM|DELETE)\s+" + N, I)).Success) return Modify(s, vobjParams, m.Groups[1].Value.Split(' ')[0].ToUpperInvariant(), Unquote(m.Groups[2].Value));
            return Query(s, vobjParams);
        }

        private static string Ddl(string s, bool vblnTable)
        {
            s = Regex.Replace(s, @"\bWITH\s*\([^)]*\)", "", I);
            s = Regex.Replace(s, @"\b(TEXTIMAGE_)?ON\s*(\[PRIMARY\]|PRIMARY(?!\s+KEY))", "", I);
            s = Regex.Replace(s, @"\b(NON)?CLUSTERED\b", "", I);
            // Column collations are dropped, and for tables the text columns then get NOCASE, so a
            // case-sensitive COLLATE written in the T-SQL compares without regard to case here.
            s = Regex.Replace(s, @"\bCOLLATE\s+\w+", "", I);
            s = Regex.Replace(s, @"\(\s*max\s*\)", "(2147483647)", I);
            s = Regex.Replace(s, @"(?<=\]\s+)\[(" + Types + @")\]", "$1", I);
            if (vblnTable) s = Regex.Replace(s, @"([^,(\s])\s*\n\s*CONSTRAINT\b", "$1,\nCONSTRAINT", I);
            if (vblnTable) s = Regex.Replace(s, @"(?<![\[\w])(uniqueidentifier|n?varchar\s*\(\s*\d+\s*\)|n?char\s*\(\s*\d+\s*\)|n?text|sysname)(?![\]\w])", "$1 COLLATE NOCASE", I);
            return Regex.Replace(s, @",\s*\)", ")");
        }

        private StmtResult Query(string vstrSql, List<KeyValuePair<string, object>> vobjParams)
        {
            using (SqliteCommand objCommand = new SqliteCommand(vstrSql, mobjCon))
            {
                if (vobjParams != null)
                    foreach (KeyValuePair<string, object> objParam in vobjParams)
                        if (Regex.IsMatch(vstrSql, Regex.Escape(objParam.Key) + @"\b", I)) objCommand.Parameters.Add(new SqliteParameter(objParam.Key, ToSqlite(objParam.Value)));
                using (SqliteDataReader objReader = objCommand.ExecuteReader())
                {
                    StmtResult objResult = new StmtResult();
                    if (objReader.FieldCount == 0) { if (Regex.IsMatch(vstrSql, @"^(INSERT|UPDATE|DELETE)\b", I)) objResult.Count = objReader.RecordsAffected; return objResult; }
                    objResult.Rows = new List<object[]>();
                    while (objReader.Read())
                    {
                        object[] objRow = new object[objReader.FieldCount];
                        for (int i = 0; i < objRow.Length; i++) objRow[i] = objReader.IsDBNull(i) ? null : objReader.GetValue(i);
                        objResult.Rows.Add(objRow);
                    }
                    objResult.Columns = new List<TdsColumn>();
                    for (int i = 0; i < objReader.FieldCount; i++) objResult.Columns.Add(Describe(objReader.GetName(i), objReader.GetDataTypeName(i), objResult.Rows, i));
                    objResult.Count = objResult.Rows.Count;
                    return objResult;
                }
            }
        }

        /// <summary>INSERT/UPDATE/DELETE inside a savepoint; the foreign keys recorded in __fk that touch the table are checked afterwards.</summary>
        private StmtResult Modify(string vstrSql, List<KeyValuePair<string, object>> vobjParams, string vstrVerb, string vstrTable)
        {
            List<string[]> objKeys = new List<string[]>();
            using (SqliteCommand objCommand = new SqliteCommand("SELECT name, child, ccols, parent, pcols FROM __fk WHERE child = @t COLLATE NOCASE OR parent = @t COLLATE NOCASE", mobjCon))
            {
                objCommand.Parameters.Add(new SqliteParameter("@t", vstrTable));
                using (SqliteDataReader objReader = objCommand.ExecuteReader())
                    while (objReader.Read()) objKeys.Add(new[] { objReader.GetString(0), objReader.GetString(1), objReader.GetString(2), objReader.GetString(3), objReader.GetString(4) });
            }
            if (objKeys.Count == 0) return Query(vstrSql, vobjParams);
            Run("SAVEPOINT fkcheck");
            StmtResult objResult;
            try { objResult = Query(vstrSql, vobjParams); }
            catch (Exception) { Run("ROLLBACK TO fkcheck"); Run("RELEASE fkcheck"); throw; }
            foreach (string[] strKey in objKeys)
            {
                string[] strChild = Columns(strKey[2]), strParent = Columns(strKey[4]);
                // The check scans every row of the child table, not only the rows this statement
                // touched, so a row left orphaned earlier (for example after adding the key WITH
                // NOCHECK) makes any later change to either table fail, which SQL Server would
                // allow.
                string strCheck = string.Format("SELECT 1 FROM [{0}] c WHERE c.[{1}] IS NOT NULL AND NOT EXISTS (SELECT 1 FROM [{2}] p WHERE ", strKey[1], strChild[0], strKey[3]);
                for (int i = 0; i < strChild.Length; i++) strCheck += (i > 0 ? " AND " : "") + string.Format("p.[{0}] = c.[{1}]", strParent[i], strChild[i]);
                if (Query(strCheck + ") LIMIT 1", null).Rows.Count == 0) continue;
                Run("ROLLBACK TO fkcheck"); Run("RELEASE fkcheck");
                bool blnReference = vstrVerb == "DELETE" || !strKey[1].Equals(vstrTable, StringComparison.OrdinalIgnoreCase);
                return new StmtResult
                {
                    ErrorNumber = 547,
                    ErrorMessage = string.Format("The {0} statement conflicted with the {1} constraint \"{2}\". The conflict occurred in database \"{3}\", table \"dbo.{4}\", column '{5}'.",
                        vstrVerb, blnReference ? "REFERENCE" : "FOREIGN KEY", strKey[0], Database, blnReference ? strKey[1] : strKey[3], blnReference ? Unquote(strKey[2].Split(',')[0]) : Unquote(strKey[4].Split(',')[0]))
                };
            }
            Run("RELEASE fkcheck");
            return objResult;
        }

        /// <summary>Turns a SQLite error into the SQL Server message the product would see (constraint names looked up in the schema).</summary>
        private StmtResult SqlError(SqliteException ex)
        {
            Match m = Regex.Match(ex.Message, @"UNIQUE constraint failed: (.+?)\s*$", I | RegexOptions.Multiline);
            if (m.Success)
            {
                string strTable = m.Groups[1].Value.Substring(0, m.Groups[1].Value.Split(',')[0].LastIndexOf('.'));
                string strColumns = string.Join(",", Columns(m.Groups[1].Value.Replace(strTable + ".", "")));
                foreach (object[] objRow in Query("SELECT type, name, sql FROM sqlite_master WHERE tbl_name = '" + strTable.Replace("'", "''") + "' AND sql IS NOT NULL", null).Rows)
                {
                    // Unlike SQL Server's, these 2601 and 2627 messages do not end with the
                    // duplicate key value.
                    if ((string)objRow[0] == "index" && string.Join(",", Columns(Regex.Match((string)objRow[2], @"\(([^)]*)\)\s*$").Groups[1].Value)) == strColumns)
                        return new StmtResult { ErrorNumber = 2601, ErrorMessage = string.Format("Cannot insert duplicate key row in object 'dbo.{0}' with unique index '{1}'.", strTable, objRow[1]) };
                    foreach (Match c in Regex.Matches((string)objRow[2], @"CONSTRAINT\s+" + N + @"\s+(PRIMARY\s+KEY|UNIQUE)\s*\(([^)]*)\)", I))
                        if (string.Join(",", Columns(c.Groups[3].Value)) == strColumns)
                            return new StmtResult { ErrorNumber = 2627, ErrorMessage = string.Format("Violation of {0} constraint '{1}'. Cannot insert duplicate key in object 'dbo.{2}'.", c.Groups[2].Value.StartsWith("P", StringComparison.OrdinalIgnoreCase) ? "PRIMARY KEY" : "UNIQUE KEY", Unquote(c.Groups[1].Value), strTable) };
                }
                return new StmtResult { ErrorNumber = 2627, ErrorMessage = string.Format("Violation of UNIQUE KEY constraint. Cannot insert duplicate key in object 'dbo.{0}'.", strTable) };
            }
            if ((m = Regex.Match(ex.Message, @"no such table: (\S+)")).Success) return new StmtResult { ErrorNumber = 208, ErrorMessage = string.Format("Invalid object name '{0}'.", m.Groups[1].Value) };
            if ((m = Regex.Match(ex.Message, @"table (\S+) already exists")).Success) return new StmtResult { ErrorNumber = 2714, ErrorMessage = string.Format("There is already an object named '{0}' in the database.", Unquote(m.Groups[1].Value.Trim('"'))) };
            if ((m = Regex.Match(ex.Message, @"no such column: (\S+)")).Success) return new StmtResult { ErrorNumber = 207, ErrorMessage = string.Format("Invalid column name '{0}'.", m.Groups[1].Value) };
            // Any other SQLite error reaches the client as number 50000 with SQLite's own text,
            // where SQL Server would report its own error number and message.
            return new StmtResult { ErrorNumber = 50000, ErrorMessage = ex.Message.Replace("\r\n", " ") };
        }
        #endregion
    }
}
