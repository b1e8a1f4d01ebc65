// Stand-in for the Sony Vegas editor's scripting API: tracks, events, takes and markers, kept in
// memory. Nothing is played or rendered.
using System;
using System.Collections.ObjectModel;

namespace Sony.Vegas
{
    public abstract class Track : ProjectItem
    {
        protected Track(int index, string name, MediaType mediaType)
        {
            Index = index;
            Name = name;
            MediaType = mediaType;
            Events = new TrackEvents(this);
        }

        public int Index { get; internal set; }
        public string Name { get; set; }
        public MediaType MediaType { get; private set; }
        public TrackEvents Events { get; private set; }
        public bool Mute { get; set; }

        public bool IsVideo()
        {
            return MediaType == MediaType.Video;
        }

        public bool IsAudio()
        {
            return MediaType == MediaType.Audio;
        }
    }

    public class VideoTrack : Track
    {
        public VideoTrack(int index, string name) : base(index, name, MediaType.Video)
        {
        }
    }

    public class AudioTrack : Track
    {
        public AudioTrack(int index, string name) : base(index, name, MediaType.Audio)
        {
        }
    }

    /// <summary>A track goes in at its Index; the tracks are then numbered in order.</summary>
    public class Tracks : ProjectList<Track>
    {
        protected override void InsertItem(int index, Track item)
        {
            base.InsertItem(Math.Max(0, Math.Min(item.Index, Count)), item);
            for (int i = 0; i < Count; i++)
                this[i].Index = i;
        }
    }

    public class TrackEvents : ProjectList<TrackEvent>
    {
        readonly Track track;

        internal TrackEvents(Track track)
        {
            this.track = track;
        }

        protected override void InsertItem(int index, TrackEvent item)
        {
            item.Track = track;
            base.InsertItem(index, item);
        }
    }

    public abstract class TrackEvent
    {
        internal Track Track;

        protected TrackEvent(Timecode start, Timecode length)
        {
            Start = start;
            Length = length;
            Takes = new Takes(this);
        }

        public Timecode Start { get; set; }
        public Timecode Length { get; set; }
        public bool Selected { get; set; }
        public Takes Takes { get; private set; }
        public Take ActiveTake { get; internal set; }

        /// <summary>
        /// Keeps the part before offset and returns a new event of the same kind, on the same
        /// track, for the rest; null when offset is not inside the event.
        /// </summary>
        public TrackEvent Split(Timecode offset)
        {
            if (offset.ToMilliseconds() <= 0 || offset.ToMilliseconds() >= Length.ToMilliseconds())
                return null;
            TrackEvent rest = this is VideoEvent
                ? (TrackEvent)new VideoEvent(Start + offset, Length - offset)
                : new AudioEvent(Start + offset, Length - offset);
            rest.Selected = Selected;
            foreach (Take take in Takes)
            {
                Take restTake = new Take(take.Stream, take == ActiveTake, take.Name);
                restTake.Offset = take.Offset + offset;
                rest.Takes.Add(restTake);
            }
            Length = offset;
            if (Track != null)
                Track.Events.Insert(Track.Events.IndexOf(this) + 1, rest);
            return rest;
        }
    }

    public class VideoEvent : TrackEvent
    {
        public VideoEvent(Timecode start, Timecode length) : base(start, length)
        {
        }
    }

    public class AudioEvent : TrackEvent
    {
        public AudioEvent(Timecode start, Timecode length) : base(start, length)
        {
        }
    }

    public class Take
    {
        internal readonly MediaStream Stream;
        internal readonly bool Active;

        public Take(MediaStream stream, bool active, string name)
        {
            Stream = stream;
            Active = active;
            Name = name;
            Offset = new Timecode();
        }

        public string Name { get; set; }
        public Timecode Offset { get; set; }

        public Media Media
        {
            get { return Stream.Media; }
        }

        public string MediaPath
        {
            get { return Media.FilePath; }
        }
    }

    /// <summary>An active take, or the first one added, becomes the event's ActiveTake.</summary>
    public class Takes : Collection<Take>
    {
        readonly TrackEvent trackEvent;

        internal Takes(TrackEvent trackEvent)
        {
            this.trackEvent = trackEvent;
        }

        protected override void InsertItem(int index, Take item)
        {
            base.InsertItem(index, item);
            if (item.Active || trackEvent.ActiveTake == null)
                trackEvent.ActiveTake = item;
        }

        protected override void RemoveItem(int index)
        {
            if (this[index] == trackEvent.ActiveTake)
                trackEvent.ActiveTake = null;
            base.RemoveItem(index);
        }
    }

    public enum MarkerType
    {
        CDIndex,
        CDTrack,
        Command,
        Normal,
        Region
    }

    /// <summary>Markers are kept in position order.</summary>
    public class Markers : ProjectList<Marker>
    {
        protected override void InsertItem(int index, Marker item)
        {
            index = 0;
            while (index < Count && this[index].Position <= item.Position)
                index++;
            base.InsertItem(index, item);
        }
    }

    public class Marker : ProjectItem
    {
        public Marker(Timecode position, string label)
        {
            Position = position;
            Label = label;
        }

        public Timecode Position { get; private set; }
        public string Label { get; private set; }
    }

    public class Region : Marker
    {
        public Region(Timecode position, Timecode length, string label) : base(position, label)
        {
            Length = length;
        }

        public Timecode Length { get; private set; }
    }

    public class CDMarker : Marker
    {
        public CDMarker(Timecode position, string label) : base(position, label)
        {
        }
    }

    public class CDRegion : Region
    {
        public CDRegion(Timecode position, Timecode length, string label) : base(position, length, label)
        {
        }
    }

    /// <summary>Its comment is its label.</summary>
    public class CommandMarker : Marker
    {
        public CommandMarker(Timecode position, MarkerCommandType commandType, string comment) : base(position, comment)
        {
            CommandType = commandType;
        }

        public MarkerCommandType CommandType { get; private set; }
    }

    public class MarkerCommandType
    {
        readonly string name;

        public MarkerCommandType(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
