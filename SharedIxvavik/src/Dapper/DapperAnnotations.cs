using System;

namespace Dapper
{
    /// <summary>
     /// Specify what database table name a class should be mapped to.  Any properties that do not
     /// have a matching table column will be ignored by the insert and update methods.
    /// </summary>
     [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
         /// <summary>
         /// Specify what database table name a class should be mapped to.  Any properties that do not
         /// have a matching table column will be ignored by the insert and update methods.
         /// </summary>
        /// <param name="tableName"></param>
        public TableAttribute(string tableName)
        {
            // The name is stored as given, with no quoting or schema prefix; Schema is set
            // separately through the property.
            Name = tableName;
        }

         /// <summary>
         /// Get the name for the table.
         /// </summary>
         public string Name { get; private set; }

         /// <summary>
         /// Get or set the schema for the table.
         /// </summary>
         public string Schema { get; set; }
     }

    /// <summary>
    /// Specify what database column name a property is mapped to.
    /// </summary>
     [AttributeUsage(AttributeTargets.Property)]
     public class ColumnAttribute : Attribute
     {
        /// <summary>
        /// Specify what database column name a property is mapped to.
        /// </summary>
        /// <param name="columnName"></param>
        public ColumnAttribute(string columnName)
        {
            // The name is stored as given; it replaces the property name when columns are matched.
            Name = columnName;
        }
         /// <summary>
         /// Get the column name.
         /// </summary>
         public string Name { get; private set; }
     }
    /// <summary>
    /// Specify whether a property of a class is primary key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
        /// <summary>
        /// Specify whether a property of a class is primary key.
        /// </summary>
        public KeyAttribute()
        {

        }
    }

     /// <summary>
     /// Specifies that this property is not mapped to the database.
     /// </summary>
     [AttributeUsage(AttributeTargets.Property)]
     public class NotMappedAttribute : Attribute
     {
        /// <summary>
        /// Specifies that this property is not mapped to the database.
        /// </summary>
         public NotMappedAttribute()
        {
        }
     }
    /// <summary>
    /// Forces a property to be non nullable,this is checked in the DataAnnotations Validator component
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
        /// <summary>
        /// Forces a property to be non nullable, this is checked in the DataAnnotations Validator component
        /// </summary>
        public RequiredAttribute()
        {
        }
    }
    /// <summary>
    /// Allows you to specify whether a specific database table column should be included in
    /// editable operations (eg updates/insert).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EditableAttribute : Attribute
    {
        /// <summary>
        /// Allows you to specify whether a specific database table column should be included in
        /// editable operations (eg updates/insert).
        /// </summary>
        /// <param name="iseditable"></param>
        public EditableAttribute(bool iseditable)
        {
            // False keeps the column out of inserts and updates while it can still be read.
            AllowEdit = iseditable;
        }
        /// <summary>
        /// True if this field should be editable in the database.
        /// </summary>
        public bool AllowEdit { get; private set; }
    }
    /// <summary>
    /// Allows you to specify whether a specific database table column should be included in
    /// all operations (eg updates/insert).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute
    {
        /// <summary>
        /// Allows you to specify whether a specific database table column should be included in
        /// all operations (eg updates/insert).
        /// </summary>
        /// <param name="isReadOnly"></param>
        public ReadOnlyAttribute(bool isReadOnly)
        {
            // True keeps the column out of every write operation; the flag is only stored here.
            IsReadOnly = isReadOnly;
        }
        /// <summary>
        /// True if this field is read only in the database.
        /// </summary>
        public bool IsReadOnly { get; private set; }
    }
    /// <summary>
    /// Specifies that the select operations should ignore this property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreSelectAttribute : Attribute
    {
        /// <summary>
        /// Specifies that the select operations should ignore this property
        /// </summary>
        public IgnoreSelectAttribute()
        {
        }
    }

    /// <summary>
    /// Specifies that the insert operations should ignore this property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreInsertAttribute : Attribute
    {
        /// <summary>
        /// Specifies that the insert operations should ignore this property
        /// </summary>
        public IgnoreInsertAttribute()
        {
        }
    }
    /// <summary>
    /// Specifies that the update operations should ignore this property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreUpdateAttribute : Attribute
    {
        /// <summary>
        /// Specifies that the update operations should ignore this property
        /// </summary>
        public IgnoreUpdateAttribute()
        {
        }
    }
}
