/*
 * Holds the display settings of an RSS ticker for one playlist item: feed URL, text size and
 * colors, scroll speed and direction, age limit, title and content flags, clock options, vertical
 * position and an optional file. Equality is by value over these settings, and GetHashCode derives
 * from ToString.
 */
using Zenlelin.Domain.Core.Common.Attributes;
using Zenlelin.Domain.Core.Enumerations;
using RssEnums = Zenlelin.Domain.Core.Enumerations.RssEnums;

namespace Zenlelin.Domain.Core.Entities
{
    public class RssTickerSettings
    {
        public int Id { get; set; }

        public int PlaylistItemId { get; set; }

        public string Url { get; set; }

        public int TextSize { get; set; }

        public int ScrollSpeed { get; set; }

        public string TextColor { get; set; }

        public string BackgroundColor { get; set; }

        public RssEnums.MaxAge MaxAge { get; set; }

        public bool IncludeTitle { get; set; }

        public bool IncludeContent { get; set; }

        public RssEnums.ScrollDirection ScrollDirection { get; set; }

        public bool ShowClock { get; set; }

        public bool ShowSeconds { get; set; }

        public RssEnums.ClockFormat ClockFormat { get; set; }

        public RssEnums.ClockPosition ClockPosition { get; set; }

        public int? PositionY { get; set; }

        public string FileId { get; set; }

        [DatabaseIgnore]
        public virtual File File { get; set; }

        /// <summary>
        /// Compares every display setting plus the attached file's FileName, but not Id,
        /// PlaylistItemId or FileId, so two tickers on different items with the same settings
        /// compare equal. File?.FileName makes a missing File read as null, so two tickers without
        /// a File match, and a null File equals a File whose FileName is null; PositionY compares
        /// as nullable ints, where null equals only null.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Returns false for null or any object that is not RssTickerSettings, so the cast
            // below cannot throw.
            if (obj == null || (obj != null && !(obj is RssTickerSettings)))
                return false;

            RssTickerSettings source = (RssTickerSettings)obj;

            if (Url == source.Url
                && File?.FileName == source.File?.FileName
                && TextSize == source.TextSize
                && ScrollSpeed == source.ScrollSpeed
                && TextColor == source.TextColor
                && BackgroundColor == source.BackgroundColor
                && MaxAge == source.MaxAge
                && IncludeTitle == source.IncludeTitle
                && IncludeContent == source.IncludeContent
                && ScrollDirection == source.ScrollDirection
                && ShowClock == source.ShowClock
                && ShowSeconds == source.ShowSeconds
                && ClockFormat == source.ClockFormat
                && ClockPosition == source.ClockPosition
                && PositionY == source.PositionY)
                return true;

            return false;
        }

        /// <summary>
        /// This class does not override ToString, so it returns the type name and every instance
        /// hashes to the same value; equal instances therefore always share a hash, whatever Equals
        /// compares.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ToString().GetHashCode();
        }
    }
}
