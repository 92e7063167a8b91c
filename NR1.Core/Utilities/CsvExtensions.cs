using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NR1.Core.Utilities
{
    public static class CsvExtensions
    {
        /// <summary>
        /// One comma-separated line an item: the values of T's public properties in the order
        /// typeof(T).GetProperties() gives them, in the invariant culture.
        /// </summary>
        public static IEnumerable<string> ToCsv<T>(this IEnumerable<T> items)
        {
            var properties = typeof(T).GetProperties();
            return items.Select(item =>
                string.Join(",", properties.Select(p => Convert.ToString(p.GetValue(item), CultureInfo.InvariantCulture))));
        }
    }
}
