/*
 * Holds one column's metadata, shared between a configuration file and a database schema. Json.NET
 * serializes it, except the SQL-only and comparison members marked JsonIgnore. A caller sets
 * SqlType and Name, then calls Sql2FileType to derive DType. The IsExitFile, IsExitSql and
 * IsDifference flags are set from outside and combined by Differ into a one-character marker;
 * fileField links to the matching configuration-side field.
 */
using Newtonsoft.Json;
using System;
using common;

namespace WpfApplication1
{
    /// <summary>
    /// 文件和数据库共用字段信息
    /// </summary>
    public class Field
    {
        /// <summary>
        /// 字段名
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 中文名
        /// </summary>
        private string _cname;
        public string CName
        {
            get { return _cname; }
            set { _cname = value; }
        }


        /// <summary>
        /// ETL数据类型
        /// </summary>
        private DomainType _DType;
        public DomainType DType
        {
            get { return _DType; }
            set { _DType = value; }
        }

        /// <summary>
        /// 类型长度
        /// </summary>
        private int  _length;
        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }


        /// <summary>
        /// 小数点后的长度
        /// </summary>
        private int _digLength;
        public int DigLength
        {
            get { return _digLength; }
            set { _digLength = value; }
        }


        /// <summary>
        /// 是否为空
        /// </summary>
        private bool _isNullable;
        public bool IsNullable
        {
            get { return _isNullable; }
            set { _isNullable = value; }
        }


        /// <summary>
        /// 是否为主键
        /// </summary>
        private bool _isId;
        public bool IsId
        {
            get { return _isId; }
            set { _isId = value; }
        }


        /// <summary>
        /// SQL数据类型
        /// </summary>
        private string _sqlType = null;
        /// <summary>
        /// Json.NET skips this property both when writing and when reading, so the SQL type never
        /// appears in serialized configuration.
        /// </summary>
        [JsonIgnore]
        public string SqlType
        {
            get { return _sqlType; }
            set { _sqlType = value; }
        }
       
        /// <summary>
        /// With these defaults a new instance counts as present in SQL but absent from the file, so
        /// Differ returns "-" until IsExitFile is set to true.
        /// </summary>
        [JsonIgnore]
        public bool IsExitFile = false;
        [JsonIgnore]
        public bool IsExitSql = true;
        [JsonIgnore]
        public bool IsDifference = false;

        /// <summary>
        /// 配置文件相应字段
        /// </summary>
        Field _fileField = null;
        [JsonIgnore]
        public Field fileField
        {
            get { return _fileField; }
            set { _fileField = value; }
        }

        [JsonIgnore]
        public string Differ 
        {
            // The checks run in order, so absence from the file wins over absence from SQL. For
            // example, IsExitFile=true, IsExitSql=true and IsDifference=true gives "*";
            // IsExitFile=true and IsExitSql=false gives "+"; both present with no difference gives
            // "".
            get {
                if (!IsExitFile)
                    return "-";
                else if (!IsExitSql)
                    return "+";
                else
                {
                    if (IsExitFile)
                    {
                        if (IsDifference)
                            return "*";
                    }
                    return "";
                }
            }
        }

        /// <summary>
        ///  转换SQL数据类型为ETL定义的数据类型
        /// </summary>
        public void Sql2FileType()
        {
            // Matching is exact and case-sensitive. Any other value, including null, reaches
            // default and leaves DType unchanged; Length and DigLength are never set here.
            switch (SqlType)
            {
                case "nvarchar":
                case "varchar":
                    DType = DomainType.String;
                    break;
                case "int":
                    DType = DomainType.Int;
                    break;
                case "numeric":
                    DType = DomainType.Decimal;
                    break;
                case "datetime":
                    {
                        // Name must be non-null here. "CreateDate" lowercases to contain "date"
                        // and maps to Date; "UpdTime" does not, so it maps to Time.
                        if (Name.ToLower().IndexOf("date") > -1)
                            DType = DomainType.Date;
                        else
                            DType = DomainType.Time;
                        break;
                    }
                default:
                    break;
            }
        }
    }
}
