using System;
using System.ComponentModel.DataAnnotations;

namespace CyteTor.VALROVAN.LORRILIA.Filters
{
    /// <summary>
    /// Rejects a date before the minimum the database can store (1753-01-01).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class MinDateValidationAttribute : ValidationAttribute
    {
        public static readonly DateTime MinDate = new DateTime(1753, 1, 1);

        public override bool IsValid(object value)
        {
            return !(value is DateTime) || (DateTime)value >= MinDate;
        }
    }
}
