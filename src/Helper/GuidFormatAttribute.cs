using System;
using System.ComponentModel.DataAnnotations;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Validates that a string member holds a GUID (with or without braces). A null value is
    /// valid; combine with [Required] where a value is needed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class GuidFormatAttribute : ValidationAttribute
    {
        public GuidFormatAttribute()
            : base("The field {0} must be a GUID.")
        {
        }

        public override bool IsValid(object value)
        {
            return value == null || (value is string text && Guid.TryParse(text, out _));
        }
    }
}
