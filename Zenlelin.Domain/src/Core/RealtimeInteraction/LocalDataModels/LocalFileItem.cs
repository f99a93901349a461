/*
 * Plain holder for one local file: its display title, path and playback duration.
 */
using System;

namespace Zenlelin.Domain.Core.RealtimeInteraction.LocalDataModels
{
    public class LocalFileItem
    {
        public string Title { get; set; }
        public string Path { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
