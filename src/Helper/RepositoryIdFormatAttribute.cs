using System;
using System.ComponentModel.DataAnnotations;
using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Validates that a string member is a valid repository item id
    /// (<see cref="RepositoryItem.IsValidItemId(string)"/>). A null value is valid; combine with
    /// [Required] where a value is needed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class RepositoryIdFormatAttribute : ValidationAttribute
    {
        public RepositoryIdFormatAttribute()
            : base("The field {0} must be a valid repository item id.")
        {
        }

        public override bool IsValid(object value)
        {
            return value == null || (value is string text && RepositoryItem.IsValidItemId(text));
        }
    }
}
