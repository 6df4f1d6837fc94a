using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TalriZa.Portable.Extensions;

namespace TalriZa.Extensions
{
    /// <summary>
    /// The text shown for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Property)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public static class EnumExtensions
    {
        public static TAttribute GetAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<TAttribute>();
        }

        /// <summary>
        /// The text of the resource the member's Description names (the member's name when it has
        /// none); a name with no resource is shown as it is.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return (GetAttribute<DescriptionAttribute>(value)?.Description ?? value.ToString()).Translate();
        }

        /// <summary>
        /// How many flags are set.
        /// </summary>
        public static int FlagCount(this Enum value)
        {
            var bits = Convert.ToUInt64(value);
            var count = 0;
            for (; bits != 0; bits &= bits - 1)
            {
                count++;
            }
            return count;
        }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Substring that clips the start and length to the string instead of throwing.
        /// </summary>
        public static string SafeSubstring(this string text, int startIndex, int length)
        {
            if (text == null)
            {
                return null;
            }
            startIndex = Math.Max(0, Math.Min(startIndex, text.Length));
            return text.Substring(startIndex, Math.Max(0, Math.Min(length, text.Length - startIndex)));
        }

        public static string SafeSubstring(this string text, int startIndex)
        {
            return text?.SafeSubstring(startIndex, text.Length);
        }
    }

    public static class EnumerableExtensions
    {
        public static void Iterate<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }
    }

    public static class TimeSpanExtensions
    {
        /// <summary>
        /// The time in its largest whole unit, e.g. "3 minutes" or "45 seconds"; a time already past
        /// reads as no seconds.
        /// </summary>
        public static string TimeSpanInWords(this TimeSpan time)
        {
            if (time.TotalMinutes >= 1)
            {
                return string.Format(Portable.AppResources.XMinutes, (int)time.TotalMinutes);
            }
            return string.Format(Portable.AppResources.XSeconds, Math.Max(0, (int)time.TotalSeconds));
        }
    }

    /// <summary>
    /// Objects kept as text in the index and cloud databases. The text names the object's own type,
    /// so that a base type reads back as the type that was written.
    /// </summary>
    public static class SerialisationExtensions
    {
        private static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            Culture = System.Globalization.CultureInfo.InvariantCulture
        };

        public static string SerializeObject(this object value)
        {
            return JsonConvert.SerializeObject(value, _settings);
        }

        public static T DeserializeObject<T>(this string text)
        {
            return JsonConvert.DeserializeObject<T>(text, _settings);
        }
    }
}
