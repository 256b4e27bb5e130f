using System;
using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Common.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }

        /// <summary>
        /// Keeps the first item met for each key.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in items)
            {
                if (seen.Add(key(item)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Copies every readable property of the source onto the target's writable property of
        /// the same name and type, and gives the target back.
        /// </summary>
        public static T CloneTo<T>(this object source, T target)
        {
            foreach (var property in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var targetProperty = typeof(T).GetProperty(property.Name, property.PropertyType);
                if (targetProperty != null && targetProperty.CanWrite)
                {
                    targetProperty.SetValue(target, property.GetValue(source));
                }
            }
            return target;
        }

        /// <summary>
        /// The CRC-32 (IEEE) checksum of the bytes.
        /// </summary>
        public static uint CountCrc(this byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
