/*
 * Defines an empty marker attribute; with no AttributeUsage it may go on any target, once each, so
 * composite keys mark several properties.
 */
using System;

namespace LicenseModel
{
    public class PrimaryKeyAttribute : Attribute
    {

    }
}
