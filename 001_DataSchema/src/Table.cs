/*
 * Builds the list of user tables and their columns from SQL Server catalog views through
 * SqlHelper, then pairs each table with a JSON table file in TableFilePath by CName and flags what
 * differs. GetTables does the loading, calling GetField per table, GetFileTable per file and
 * CompareFile per pair; AllTables caches that result in a static field until Reset clears it.
 * Save2File writes a table back to its file, while SaveTableInfo and SaveFieldInfo write CName and
 * Remark into the MS_Description and Remark extended properties. TableFilePath is static and must
 * be set before loading for any files to be read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using common;
using System.Data;
using Newtonsoft.Json;
using System.IO;

namespace DataSchema
{
    public class Table
    {
        public string Name { get; set; }
        public string CName { get; set; }
        public string Remark { get; set; }

        /// <summary>
        /// True when any field has a non-empty CName; Fields must be set before this is read.
        /// </summary>
        [JsonIgnore]
        public bool HasDescript { get => Fields.Find(s => s.CName != "") != null; }

        /// <summary>
        /// Public field, so Json.NET saves and restores it along with the properties; after
        /// CompareFile it also holds fields found only in the file.
        /// </summary>
        public List<Field> Fields;

        [JsonIgnore]
        public bool IsDifference = false;


        /// <summary>
        /// The table deserialized from the file with the same CName; null for tables without a file
        /// and for tables read only from a file.
        /// </summary>
        [JsonIgnore]
        public Table fileTable { get; set; }

        [JsonIgnore]
        public bool IsFileExist { get => fileTable != null; }

        [JsonIgnore]
        public bool IsSqlExist { get; set; }

        /// <summary>
        /// IsSqlExist is tested first because a file-only table has no fileTable of its own, so it
        /// yields "+" rather than "-". The difference mark carries a leading space.
        /// </summary>
        [JsonIgnore]
        public string DifferenceType
        {
            get
            {
                if (!IsSqlExist) return "+";
                else if (!IsFileExist) return "-";
                else if (IsDifference) return " *";
                else return "";
            }
        }

        /// <summary>
        /// Cache behind AllTables; FindTable reads it directly.
        /// </summary>
        private static List<Table> alltables = null;

        /// <summary>
        /// The path comes from CName, so a table with CName Orders saves to Orders.txt in
        /// TableFilePath; GetTables pairs files by the same CName.
        /// </summary>
        string filename { get => Path.Combine(TableFilePath, CName + ".txt"); }

        public static string TableFilePath { get; set; }
        public static List<Table> AllTables
        {
            get
            {
                // Loads every table once, with no name filter; later reads reuse the list until
                // Reset sets it back to null.
                if (alltables == null) alltables = Table.GetTables("");
                return alltables;
            }
        }
        internal static void Reset()
        {
            alltables = null;
        }
        /// <summary>
        /// Builds an N'...' literal with single quotes doubled, so O'Brien becomes N'O''Brien' and
        /// null becomes N''.
        /// </summary>
        private static string SqlText(string value)
        {
            return "N'" + (value ?? "").Replace("'", "''") + "'";
        }
        /// <summary>
        /// headString is a table-name prefix; an empty string skips the filter. A null also passes
        /// the check, and the interpolation then gives like '%', which matches every name.
        /// </summary>
        internal static List<Table> GetTables(string headString)
        {
            // Reads user tables (xtype u) with their MS_Description and Remark extended
            // properties, each empty when absent.
            string sql = @"select o.name,isnull(p.value,'') as value ,isnull(p1.value,'')  as remark from sysobjects o 
left outer join  sys.extended_properties p on o.id=p.major_id and p.class=1 and p.minor_id=0 and p.name='MS_Description'
left outer join  sys.extended_properties p1 on o.id=p1.major_id and p1.class=1 and p1.minor_id=0 and p1.name='Remark'
where xtype='u'";
            if (headString != "")
            {
                sql = sql + $" and o.name like '{headString?.Replace("'", "''")}%'";
            }
            sql = sql + " order by o.name";

            DataTable dt = SqlHelper.ExecuteDataset("", System.Data.CommandType.Text, sql).Tables[0];
            List<Table> Tables = new List<Table>();
            foreach (DataRow dr in dt.Rows)
            {
                Table t = new Table();
                t.Name = dr["name"].ToString();
                t.CName = dr["value"].ToString();
                t.Remark = dr["remark"].ToString();
                // Without a description, CName falls back to Name, so the file name and the
                // pairing then use the table name.
                if (t.CName =="") t.CName = t.Name;

                // Runs one column query per table.
                t.Fields = t.GetField();
                t.IsSqlExist = true;
                Tables.Add(t);
            }
            // A missing directory skips the file step and leaves every table unpaired.
            if (System.IO.Directory.Exists(TableFilePath))
            {
                foreach (var sqlfile in System.IO.Directory.GetFiles(TableFilePath, "*.txt"))
                {
                    Table fileTable = Table.GetFileTable(sqlfile);
                    // Unreadable or unparsable files come back null and are skipped.
                    if (fileTable != null)
                    {
                        // Pairing takes the first table with that CName; a file whose CName
                        // matches no table is added as a file-only table.
                        Table find = Tables.Find(p => p.CName == fileTable.CName);
                        if (find != null)
                        {
                            find.fileTable = fileTable;
                            find.CompareFile();
                        }
                        else
                        {
                            fileTable.IsSqlExist = false;
                            Tables.Add(fileTable);
                        }
                    }
                }
            }
            return Tables;
        }
        /// <summary>
        /// Returns null when the file is missing or when reading or parsing throws; errors are not
        /// passed on.
        /// </summary>
        public static Table GetFileTable(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
                try
                {
                    var s = System.IO.File.ReadAllText(filename, System.Text.Encoding.UTF8);
                    return (Table)JsonConvert.DeserializeObject(s, typeof(Table));
                }
                catch { }
            }
            return null;
        }

        public List<Field> GetField()
        {
            // Lists the table's columns in column-id order with type name, length, scale,
            // nullability, colstat, default text and both extended properties.
            string sql = @"select c.name cname,o.name tname,t.name ctype 
,c.length,c.xscale,c.isnullable,c.domain,c.status ,c.colstat
,d.text as defa ,isnull(p.[value],'') as descript,isnull(p1.[value],'') as remark
from syscolumns c 
inner join sysobjects o on o.id=c.id 
inner join systypes t on c.xusertype=t.xusertype 
left outer join syscomments d on d.id=c.cdefault 
left outer join sys.extended_properties  p on p.major_id=c.id and p.minor_id=c.colid and p.name='MS_Description'
left outer join sys.extended_properties  p1 on p1.major_id=c.id and p1.minor_id=c.colid and p1.name='Remark'
where o.xtype='u' and o.name='{0}' order by c.colid ";

            // Name has its single quotes doubled before it is placed in the name='{0}' filter.
            DataTable dt = SqlHelper.ExecuteDataset("", System.Data.CommandType.Text, string.Format(sql, Name?.Replace("'", "''"))).Tables[0];
            List<Field> Fields = new List<Field>();
            foreach (DataRow dr in dt.Rows)
            {
                Field f = new Field();
                f.Name = dr["cname"].ToString();
                f.CName = dr["descript"].ToString();
                f.Remark = dr["remark"].ToString();
                f.SqlType = dr["ctype"].ToString();
                f.Length = int.Parse(dr["length"].ToString());
                f.DigLength = int.Parse(dr["xscale"].ToString());
                f.IsNullable = (int)dr["isnullable"] == 1;
                // Only a colstat of exactly 1 sets IsId.
                f.IsId = int.Parse(dr["colstat"].ToString()) == 1;
                // Must come after SqlType and Name are set, since the mapping reads both.
                f.Sql2FileType();
                Fields.Add(f);
            }          
            return Fields;

        }
        /// <summary>
        /// Fields are matched by Name. File-only fields are appended with IsExitSql false, as their
        /// own file field. Any unmatched or differing field marks the table as different.
        /// </summary>
        public void CompareFile()
        {
            

            if (fileTable != null)
            {
                // The table-level difference comes from CName or Remark alone; the field checks
                // follow.
                if (fileTable.CName != CName) IsDifference = true;
                if (fileTable.Remark != Remark) IsDifference = true;

                foreach (var item in Fields)
                {
                   
                    // Field names are matched exactly and case-sensitively.
                    Field f = fileTable.Fields.Find(s => s.Name == item.Name);
                    if (f != null)
                    {
                        item.fileField = f;
                        item.IsExitFile = true;
                        // The first differing property sets the flag; IsNullable and IsId are not
                        // compared.
                        if (f.CName != item.CName) { item.IsDifference = true; }
                        else if (f.DType != item.DType) { item.IsDifference = true; }
                        else if (f.Length != item.Length) { item.IsDifference = true; }
                        else if (f.DigLength != item.DigLength) { item.IsDifference = true; }
                        else if (f.Remark != item.Remark) { item.IsDifference = true; }

                    }
                    else
                    {
                        item.IsExitFile = false;
                    }
                }

                foreach (var item in fileTable.Fields)
                {
                    Field f = Fields.Find(s => s.Name == item.Name);
                    if (f == null)
                    {
                        // A file-only field becomes its own fileField.
                        Fields.Add(item); item.IsExitSql = false; item.IsExitFile = true; item.fileField = item;
                    }

                }

            }
            // This runs even without a file; fields then keep IsExitFile false, so any field marks
            // the table different.
            foreach (var item in Fields)
            {
                if (!item.IsExitFile || !item.IsExitSql || item.IsDifference)
                {
                    IsDifference = true; break;
                }
            }
          
        }
        /// <summary>
        /// Json.NET writes only members not marked JsonIgnore, and JsonFormater then reflows the
        /// text. Any existing file at the path is replaced, and GetFileTable reads the same UTF-8
        /// text back.
        /// </summary>
        public  void Save2File()
        {
            JsonFormater j = new JsonFormater();
            string jsontext = JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(filename, j.Format(jsontext), System.Text.Encoding.UTF8);


        }
        public void SaveTableInfo()
        {
            // level0name is passed as a bare dbo, while the table name goes through SqlText.
            string add = @"exec sp_addextendedproperty 
@name = N'MS_Description', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1}";

            string update = @"exec sp_updateextendedproperty 
@name = N'MS_Description', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1}";

            string addremark = @"exec sp_addextendedproperty 
@name = N'Remark', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1}";

            string updateremark = @"exec sp_updateextendedproperty 
@name = N'Remark', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1}";

            // Add fails if the property already exists, and update fails if it does not; both are
            // run and one error is ignored. When the description's add fails, an error in the
            // updates is thrown.
            bool added = false;
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(add, SqlText(CName), SqlText(Name)));
                added = true;
            }
            catch { }
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(addremark, SqlText(Remark), SqlText(Name)));
            }
            catch { }
            // Both updates share one try, so a failing description update also skips the remark
            // update.
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(update, SqlText(CName), SqlText(Name)));
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(updateremark, SqlText(Remark), SqlText(Name)));
            }
            catch { if (!added) throw; }


          
        }
        /// <summary>
        /// Column-level counterpart of SaveTableInfo: the table and column names go into the level1
        /// and level2 arguments as N'' literals.
        /// </summary>
        public void SaveFieldInfo(Field field)
        {

            string add = @"exec sp_addextendedproperty 
@name = N'MS_Description', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1},
@level2type = N'Column', @level2name = {2}";

            string update = @"exec sp_updateextendedproperty 
@name = N'MS_Description', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1},
@level2type = N'Column', @level2name = {2}";

            string addremark = @"exec sp_addextendedproperty 
@name = N'Remark', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1},
@level2type = N'Column', @level2name = {2}";
            string updateremark = @"exec sp_updateextendedproperty 
@name = N'Remark', @value = {0},
@level0type = N'Schema', @level0name = dbo,
@level1type = N'Table',  @level1name = {1},
@level2type = N'Column', @level2name = {2}";
            // Each statement has its own try, so a failing add does not stop the remark or the
            // updates. When the description's add and update both fail, the update's error is thrown.
            bool added = false;
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(add, SqlText(field.CName), SqlText(Name), SqlText(field.Name)));
                added = true;
            }
            catch { }
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(addremark, SqlText(field.Remark), SqlText(Name), SqlText(field.Name)));
            }
            catch { }
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(update, SqlText(field.CName), SqlText(Name), SqlText(field.Name)));
            }
            catch { if (!added) throw; }
            // A failing remark update is always swallowed.
            try
            {
                SqlHelper.ExecuteNonQuery(CommandType.Text, string.Format(updateremark, SqlText(field.Remark), SqlText(Name), SqlText(field.Name)));
            }
            catch { }
        }
        public static Table FindTable(string name)
        {
            // Iterates the cached list without loading it, so AllTables must have been read since
            // the last Reset. Names are compared case-insensitively, and when none matches, an
            // exception naming the table is thrown.
            foreach (var item in alltables)
            {
                if (item.Name.ToLower() == name.ToLower()) return item;
            }
            throw new Exception(string.Format("无法找到Table {0}", name));
        }
        public Field FindField(string name)
        {
            // Searches the paired file table's fields, not Fields, so fileTable must be set; it
            // uses the same case-insensitive match and throw as FindTable.
            foreach (var item in fileTable.Fields)
            {
                if (item.Name.ToLower() == name.ToLower()) return item;
            }
            throw new Exception(string.Format("无法找到Field {0}", name));
        }
    }
}
