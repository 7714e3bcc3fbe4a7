using System;

namespace Model
{
    /// <summary>
    /// Key column; several on one class make a composite key.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    /// <summary>
    /// Column that refers to the key of another table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute { }

    /// <summary>
    /// Computed or child value that is never stored as a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }

    /// <summary>
    /// Key of the owning (master) row in a detail table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ParentKeyAttribute : Attribute { }

    /// <summary>
    /// Business key kept beside a surrogate row id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NaturalKeyAttribute : Attribute { }

    /// <summary>
    /// Left out of UPDATE statements; the value is set only when the row is inserted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UpdateIgnoreAttribute : Attribute { }
}
