using System;

namespace ZALLAFEN.PrivacyFence.Models
{
    /// <summary>
    /// A table as it should be in the database, for SQLiteBase.VerifyDatabaseStructure.
    /// </summary>
    public class TableInfo
    {
        public string Name { get; set; }
        public ColumnInfo[] Columns { get; set; }
    }

    public class ColumnInfo
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool PrimaryKey { get; set; }
        public string DefaultValue { get; set; }
        public ForeignKeyInfo ForeignKey { get; set; }
    }

    /// <summary>
    /// A struct, so a column without a foreign key holds an empty one whose HasValue is false.
    /// </summary>
    public struct ForeignKeyInfo
    {
        public string ForeignTable { get; set; }
        public string ForeignField { get; set; }

        public bool HasValue()
        {
            return !String.IsNullOrEmpty(ForeignTable);
        }
    }
}
