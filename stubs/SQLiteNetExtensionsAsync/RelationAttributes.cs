// Stand-in for the relationship attributes of the SQLiteNetExtensions package, which is not served
// here: only [OneToMany] and [ForeignKey], the two that the core's RecordSession/RecordedData use.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a list property that holds the rows of another table whose [ForeignKey] points back at
    /// this class. It derives from sqlite-net's IgnoreAttribute, so the list itself is no column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
    }

    /// <summary>
    /// Marks the column of a child row that holds the primary key of its parent of ForeignType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; private set; }
    }
}
