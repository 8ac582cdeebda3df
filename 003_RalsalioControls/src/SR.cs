/*
 * Holds the format texts of this library's debug trace for the row-height converter and fills them
 * in. Each text takes five placeholders, {0} to {4}, and Log renders them with the invariant
 * culture.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Ralsalio.Controls
{
    /// <summary>
    /// The texts of this library's debug trace.
    /// </summary>
    internal static class SR
    {
        internal static class DEBUG
        {
            internal const string TypeOfRowHeightConverter_NullType = "{0}: no Type given as the converter parameter (values {1}, target {2}, parameter {3}, culture {4})";
            internal const string TypeOfRowHeightConverter_NullValues = "{0}: a value is missing or unset (values {1}, target {2}, parameter {3}, culture {4})";
            internal const string TypeOfRowHeightConverter_SetToSize = "{0}: a height does not parse (values {1}, target {2}, parameter {3}, culture {4})";
            internal const string TypeOfRowHeightConverter_SetToSizeValue = "{0}: item matches the type, full height (values {1}, target {2}, parameter {3}, culture {4})";
            internal const string TypeOfRowHeightConverter_SetToMinSize = "{0}: item does not match the type, minimum height (values {1}, target {2}, parameter {3}, culture {4})";
        }

        /// <summary>
        /// Formats a trace text; an array argument is written as its items, e.g. "[a, b]".
        /// </summary>
        internal static string Log(string Format, object[] Args)
        {
            // Null Args counts as no arguments, so a text with placeholders then throws a
            // FormatException. A null argument prints as "null", and an object[] (or any
            // reference-type array, by covariance) prints as its items. For example, { "X", new
            // object[] { 1, null }, null } becomes "X", "[1, null]", "null".
            var args = (Args ?? new object[0]).Select(arg => arg is object[] ? (object)("[" + string.Join(", ", ((object[])arg).Select(item => item ?? "null")) + "]") : (arg ?? "null")).ToArray();
            return string.Format(CultureInfo.InvariantCulture, Format, args);
        }
    }
}
