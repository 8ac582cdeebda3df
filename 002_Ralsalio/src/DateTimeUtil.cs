/*
 * Extension methods that convert DateTime values to and from whole-second counts since 1970-01-01,
 * and between UTC and local time. ToEpoch converts to UTC before subtracting. EpochToDateTime adds
 * the seconds to the 1970 base with no time-zone conversion.
 */
#region

using System;
using NLog;

#endregion

namespace Ralsalio {
    public static class DateTimeUtil {
        public static int ToEpoch(this DateTime Value) {
            // The fractional part is cut off by the int cast. For example, 1970-01-02 00:00:00.9
            // UTC gives 86400.
            return (int)Value.ToUniversalTime().Subtract(DateTime.Parse("1970-01-01")).TotalSeconds;
        }

        public static int? ToEpoch(this DateTime? Value) {
            if (Value == null) {
                return null;
            }
            return (int)Value.Value.ToUniversalTime().Subtract(DateTime.Parse("1970-01-01")).TotalSeconds;
        }

        public static DateTime EpochToDateTime(this int Seconds) {
            // The result keeps the unspecified kind of the parsed base date. For example, 86400
            // gives 1970-01-02 00:00, with no conversion to local time.
            return DateTime.Parse("1970-01-01").Add(new TimeSpan(0, 0, Seconds));
        }

        public static DateTime? EpochToDateTime(this int? Seconds) {
            if (Seconds == null) {
                return null;
            }
            return DateTime.Parse("1970-01-01").Add(new TimeSpan(0, 0, Seconds.Value));
        }

        /// <summary>
        /// The parsed text is taken as UTC (unless it carries an offset) and returned as local time.
        /// Unparsable text throws InvalidCastException.
        /// </summary>
        public static DateTime UtcStringToDateTime(this string UtcString) {
            DateTime utc;
            // With AdjustToUniversal, text that carries an offset is shifted to UTC before the
            // kind is set below.
            if (DateTime.TryParse(UtcString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out utc)) {
                return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
            }
            throw new InvalidCastException($"Cannot convert {UtcString} to UTC DateTime");
        }

        public static DateTime UtcToDateTime(this DateTime Utc) {
            return DateTime.SpecifyKind(Utc, DateTimeKind.Utc).ToLocalTime();
        }

        public static string ToIsoString(this DateTime DateTime) {
            // The kind is forced to Local, so the "o" format adds the machine's current offset
            // even to values created as UTC.
            return DateTime.SpecifyKind(DateTime, DateTimeKind.Local).ToString("o");
        }

        private static Logger Log = LogManager.GetCurrentClassLogger();
    }
}
