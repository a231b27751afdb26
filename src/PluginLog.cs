/*
 * Exposes fixed text keys and one fixed timestamp as static read-only properties. Each text
 * property returns its own identifier as a string, so the value matches the name and changes with
 * it if renamed.
 */
using System;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription
{
    public static class PluginLog
    {
        public static string SystemName
        {
            get
            {
                // nameof yields the identifier's text as a constant, with no reflection.
                return nameof(SystemName);
            }
        }

        public static string SystemName2
        {
            get
            {
                return nameof(SystemName2);
            }
        }

        public static string SystemName2All
        {
            get
            {
                return nameof(SystemName2All);
            }
        }

        public static string SystemName3
        {
            get
            {
                return nameof(SystemName3);
            }
        }

        public static string Folder
        {
            get
            {
                return nameof(Folder);
            }
        }

        public static DateTime NopCommerceReleaseDate
        {
            get
            {
                // Builds a fresh value on every read, with Unspecified kind, so no time-zone
                // conversion is implied.
                return new(2025, 10, 20, 0, 0, 0, DateTimeKind.Unspecified)
                {
                };
            }
        }
    }
}
