/*
 * Builds an in-memory view of each user table by merging two sources: SQL Server metadata (table
 * and column names, types and MS_Description texts) and JSON copies stored as files in
 * TableFilePath. GetTables queries the database, reads every file in the folder, pairs files with
 * tables by description and lets CompareFile mark what differs or is missing on either side. Files
 * that pair with no table become tables with IsSqlExist false. AllTables caches the result until
 * Reset. SaveFile writes a table to its file, SetTableCName and SetFieldCName write descriptions
 * to the database, and SqlHelper's connection and TableFilePath must be set before AllTables is
 * first read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using common;
using System.Reflection;
using Newtonsoft.Json;

namespace WpfApplication1
{
    public class Table
    {
        private string _name;
        private string _cname;
        private Table _fileTable;
        private bool _isSqlExist;

        /// <summary>
        /// The path comes from the description, not the table name: CName "订单" gives
        /// TableFilePath\订单.txt.
        /// </summary>
        private string filename
        {
            get
            {
                return Path.Combine(TableFilePath, CName + ".txt");
            }
        }
        public List<Field> Fields;

        private static List<Table> alltables;
        /// <summary>
        /// Built on first read with an empty prefix, so it holds every table; later reads return
        /// the same list and objects until Reset.
        /// </summary>
        public static List<Table> AllTables
        {
            get {
                if (alltables == null) alltables = GetTables("");
                return alltables;                
            }            
        }

        /// <summary>
        /// Only drops the cache; the list is rebuilt on the next AllTables read.
        /// </summary>
        internal static void Reset()
        {
            alltables = null;
        }
        public Table()
        {

        }
        public string Name { get { return _name; } set { _name = value; } }
        public string CName { get { return _cname; } set { _cname = value; } }
        /// <summary>
        /// JsonIgnore keeps fileTable, IsFileExist, IsSqlExist and IsDifference out of saved files,
        /// so a file stores Name, CName and Fields.
        /// </summary>
        [JsonIgnore]
        public Table fileTable { get { return _fileTable; } set { _fileTable = value; } }
        [JsonIgnore]
        public bool IsFileExist { get { return !(fileTable == null); } }
        [JsonIgnore]
        public bool IsSqlExist { get { return _isSqlExist; } set { _isSqlExist = value; } }

        private static string _tableFilePath;
        public static string TableFilePath
        {
            get
            {
                return _tableFilePath;
            }
            set
            {
                _tableFilePath = value;
            }
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a T-SQL string literal, and null
        /// becomes empty: it's becomes it''s.
        /// </summary>
        private static string Escape(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        internal static List<Table> GetTables(string headString)
        {
            // Selects user tables (xtype 'u') with their table-level description; class 1 with
            // minor_id 0 is the table itself rather than a column. The outer join keeps tables
            // that have no description.
            string sql = @"select o.name,p.value 
from sysobjects o left outer join  sys.extended_properties p on o.id=p.major_id and p.class=1 and p.minor_id=0 and p.name='MS_Description' where xtype='u'";
            // A non-empty headString narrows the result through LIKE to names that start with it.
            if (headString != "")
            {
                sql += " and o.name like '" + Escape(headString) + "%'";
            }
            sql += " order by o.name";
            DataTable dt = common.SqlHelper.ExecuteDataset("", CommandType.Text, sql).Tables[0];
            List<Table> result = new List<Table>();
            foreach (DataRow row in dt.Rows)
            {
                Table t = new Table();
                t.Name = row["name"].ToString();
                t.CName =  row["value"].ToString();
                // A missing description comes back as DBNull, whose ToString is empty, so the name
                // stands in for it, which keeps filename and file pairing usable.
                if (t.CName == "") t.CName = t.Name;
                // One column query runs for each table.
                t.Fields = t.GetField();
                t.IsSqlExist = true;
                result.Add(t);
            }
            //file里面的TABLE
            string[] files = Directory.GetFiles(TableFilePath);
            // Every file in the folder is read, whatever its extension. A file pairs with a
            // database table through the CName stored in its JSON, not through the file name or
            // table name.
            foreach (string f in files)
            {
                Table t= GetFileTable(f);
                if (t != null)
                {
                    Table ta = result.Find(p => p.CName == t.CName);
                    if (ta != null)
                    {
                        // A paired table gets its file copy attached and compared; an unpaired
                        // file is listed on its own as a file-only table.
                        ta.fileTable = t;
                        ta.CompareFile();
                    }
                    else
                    {
                        t.IsSqlExist = false;
                        result.Add(t);
                    }
                }                
            }
            return result;
        }
        /// <summary>
        /// Returns null when the path does not exist; otherwise the file's UTF-8 text is
        /// deserialized as a Table, and JsonConvert throws on invalid JSON.
        /// </summary>
        public static Table GetFileTable(string filename)
        {           
            if (File.Exists(filename))
            {
                string value=File.ReadAllText(filename,Encoding.UTF8);
                Table t = (Table)JsonConvert.DeserializeObject(value, typeof(Table));
                return t;
            }
            return null;
        }

        public List<Field> GetField()
        {
            // Reads the columns in column order; descriptions come from column-level
            // MS_Description (minor_id equal to the column id) and default to an empty string.
            string sql=@"select c.name cname,o.name tname,t.name ctype 
,c.length,c.xscale,c.isnullable,c.domain,c.status ,c.colstat
,d.text as defa ,isnull(p.[value],'') as descript
from syscolumns c 
inner join sysobjects o on o.id=c.id 
inner join systypes t on c.xusertype=t.xusertype 
left outer join syscomments d on d.id=c.cdefault 
left outer join sys.extended_properties  p on p.major_id=c.id and p.minor_id=c.colid and p.name='MS_Description'
where o.xtype='u' and o.name='{0}' order by c.colid ";
            // {0} is the table name, escaped because it is placed inside quotes.
            DataTable dt = common.SqlHelper.ExecuteDataset("", CommandType.Text,string.Format(sql,Escape(Name))).Tables[0];
            List<Field> result=new List<Field>();
            foreach(DataRow row in dt.Rows)
            {
                Field f=new Field();
                f.Name=row["cname"].ToString();
                f.CName=row["descript"].ToString();
                f.SqlType=row["ctype"].ToString();
                f.Length = int.Parse(row["length"].ToString());
                f.DigLength = int.Parse(row["xscale"].ToString());
                // isnullable is cast directly while the other numbers are parsed from text; IsId
                // is true only when colstat is exactly 1.
                f.IsNullable = (int)row["isnullable"] == 1;     
                f.IsId=int.Parse(row["colstat"].ToString())==1;
                f.Sql2FileType();
                result.Add(f);
            }
            return result;
        }

        /// <summary>
        /// Set by CompareFile; a table that never goes through CompareFile keeps false.
        /// </summary>
        [JsonIgnore]
        public bool IsDifference = false;

        /// <summary>
        /// 比较一下datatype
        /// </summary>
        public void CompareFile()
        {
            // When called from GetTables the pair was matched on CName, so the table-level CName
            // check that follows can only fire for other callers.
            if (fileTable != null)
            {
                if (fileTable.CName != CName) IsDifference = true;
                foreach (Field f in Fields)
                {
                    // Fields are matched by exact, case-sensitive Name. The first of CName, DType,
                    // Length and DigLength that differs marks the field, and the later checks are
                    // skipped.
                    Field of = fileTable.Fields.Find(s => s.Name == f.Name );
                    if (of != null)
                    {
                        f.fileField = of;
                        f.IsExitFile = true;
                        if (of.CName != f.CName)
                        {
                            f.IsDifference = true;
                        }
                        else if (!(of.DType == f.DType))
                        {
                            f.IsDifference = true;
                        }
                        else if (!(of.Length == f.Length))
                        {
                            f.IsDifference = true;
                        }
                        else if(!(of.DigLength==f.DigLength))
                        {
                            f.IsDifference = true;
                        }
                        
                    }
                    else
                    {
                        f.IsExitFile = false;
                    }
                }
                
                //从file里面匹配Sql的Field
                foreach (Field f in fileTable.Fields)
                {
                    Field of = Fields.Find(s => s.Name == f.Name);
                    // File-only fields are appended to Fields with fileField pointing at
                    // themselves, so the window reads their file values through the same member as
                    // for paired fields.
                    if (of == null)
                    {
                        Fields.Add(f);
                        f.IsExitSql = false;
                        f.IsExitFile = true;
                        f.fileField = f;
                    }
                }
            }
            // The table counts as different if any field is missing from either side, or if it
            // differs from its file copy.
            foreach(Field f in Fields)
            {
                if (!(f.IsExitFile == true && f.IsExitSql == true&&!f.IsDifference))
                {
                    IsDifference = true;
                    break;
                }
            }
        }
        /// <summary>
        /// Serializes with Newtonsoft, leaving out JsonIgnore members, adds line breaks with
        /// JsonFormater, and overwrites the file named from CName. Fields that CompareFile appended
        /// from the file are written too.
        /// </summary>
        public void SaveFile()
        {
            JsonFormater jf = new JsonFormater();
            string s = JsonConvert.SerializeObject(this);
            File.WriteAllText(filename, jf.Format(s),Encoding.UTF8);
        }

        /// <summary>
        /// sp_addextendedproperty fails when the description already exists, and
        /// sp_updateextendedproperty fails when it does not, so both are tried and one error is
        /// ignored. When both fail, the update's error is thrown and CName stays as it was.
        /// </summary>
        public void SetTableCName(string name)
        {
            string AddSql = @"exec sp_addextendedproperty 
@name = N'MS_Description', @value = N'{0}',
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = N'{1}'";

            string updateSql = @"exec sp_updateextendedproperty 
@name = N'MS_Description', @value = N'{0}',
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = N'{1}'";
            bool added = false;
            try
            {
                // @level0name is fixed to dbo, so only tables in that schema are addressed.
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(AddSql, Escape(name), Escape(Name)));             
                added = true;
            }
            catch
            {

            }
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(updateSql, Escape(name), Escape(Name)));
            }
            catch
            {
                if (!added) throw;
            }
            // Reached only when at least one of the two calls succeeded, so CName in memory
            // matches the database.
            this.CName = name;
        }
        /// <summary>
        /// Same add-then-update pair as SetTableCName, at column level. field.CName is set only when
        /// one of them succeeds; else the update's error is thrown.
        /// </summary>
        public void SetFieldCName(Field field, string name)
        {
            string AddSql = @"exec sp_addextendedproperty 
@name = N'MS_Description', @value = N'{0}',
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = N'{1}',
@level2type = N'Column', @level2name = N'{2}'";

            string updateSql = @"exec sp_updateextendedproperty 
@name = N'MS_Description', @value = N'{0}',
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = N'{1}',
@level2type = N'Column', @level2name = N'{2}'";
            bool added = false;
            try
            {
                // The column is addressed by field.Name under this table's Name in the dbo schema.
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(AddSql, Escape(name), Escape(Name), Escape(field.Name)));
                added = true;
            }
            catch
            {

            }
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(updateSql, Escape(name), Escape(Name), Escape(field.Name)));
            }
            catch
            {
                if (!added) throw;
            }
            // For a field with a separate file copy only this object changes; the file keeps its
            // old text until SaveFile writes Fields again.
            field.CName = name;
        }

        /// <summary>
        /// Case-insensitive linear search of the cached list field rather than AllTables, so the
        /// list must already have been loaded through AllTables; an unknown name throws.
        /// </summary>
        public static Table FindTable(string name)
        {
            foreach (Table t in alltables)
            {
                if (t.Name.ToLower() == name.ToLower()) return t;
            }
            throw new Exception(string.Format("无法找到Table {0}", name));
        }
        /// <summary>
        /// Same case-insensitive search over Fields, which after CompareFile also holds file-only
        /// fields; an unknown name throws.
        /// </summary>
        public Field FindField(string name)
        {
            foreach (Field t in Fields)
            {
                if (t.Name.ToLower() == name.ToLower()) return t;
            }
            throw new Exception(string.Format("无法找到Field {0}", name));
        }
    }
}
