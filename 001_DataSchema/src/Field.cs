/*
 * Describes one column as read from the database or from a saved table file, maps SQL type names
 * to DomainType values, and carries the comparison flags that Table.CompareFile sets. Only the
 * schema properties are serialized; the SQL type, the paired file field and the flags are marked
 * JsonIgnore and stay out of saved files.
 */
using System;
using common;
using Newtonsoft.Json;

namespace DataSchema
{
    public class Field
    {
        public string Name { get; set; }
        public string CName { get; set; }
        public string Remark { get; set; }
        public DomainType DType { get; set; }
        public int Length { get; set; }
        public int DigLength { get; set; }
        public bool IsNullable { get; set; }
        public bool IsId { get; set; }

        [JsonIgnore]
        public string SqlType { get; set; }
        [JsonIgnore]
        public Field fileField { get; set; }

        [JsonIgnore]
        public bool IsExitFile = false;
        [JsonIgnore]
        public bool IsExitSql = true;
        [JsonIgnore]
        public bool IsDifference { get; set; } = false;

        /// <summary>
        /// The flags are checked in order: "-" when the field is not in the file, "+" when it is
        /// not in the database, "*" when both hold it but it differs, else empty. With the defaults
        /// (IsExitFile false), a field that was never compared shows "-".
        /// </summary>
        [JsonIgnore]
        public string Differ
        {
            get
            {
                if (!IsExitFile) return "-";
                else if (!IsExitSql) return "+";
                else
                {
                    if (IsExitFile)
                    {
                        if (IsDifference) return "*";
                    }
                }
                return "";
            }
        }

        public void Sql2FileType()
        {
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
                    // A datetime column becomes Date when its name contains "date" in any case,
                    // else Time; for example, CreateDate gives Date and UpdatedAt gives Time.
                    if (Name.ToLower().IndexOf("date") > -1)
                        DType = DomainType.Date;
                    else
                        DType = DomainType.Time;
                    break;
                case "timestamp":
                    DType = DomainType.Stamp;
                    break;
                case "money":
                    DType = DomainType.Money;
                    break;
                // Any other type name leaves DType unchanged.
                default:
                    break;
            }
        }
    }
}
