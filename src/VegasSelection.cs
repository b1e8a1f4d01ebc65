namespace QuanoDor.SoltaDor
{
    using Sony.Vegas;

    /// <summary>
    /// One range of the project to render, named after what it came from
    /// </summary>
    public class VegasSelection
    {
        private string name;
        private Timecode start;
        private Timecode length;

        private VegasSelection( string name, Timecode start, Timecode length )
        {
            this.name = name;
            this.start = start;
            this.length = length;
        }

        /// <summary>
        /// The entire project, from 0 to the end of its last event
        /// </summary>
        public VegasSelection( Vegas vegas ) : this( "Entire Project", new Timecode( 0 ), ProjectEnd( vegas ) )
        {
        }

        /// <summary>
        /// The time selection
        /// </summary>
        public VegasSelection( Timecode start, Timecode length ) : this( "Time Selection", start, length )
        {
        }

        /// <summary>
        /// A region or CD region
        /// </summary>
        public VegasSelection( Region region ) : this( region.Label, region.Position, region.Length )
        {
        }

        /// <summary>
        /// From one marker to the next, named after the first
        /// </summary>
        public VegasSelection( Marker startMarker, Marker endMarker )
            : this( startMarker.Label, startMarker.Position, endMarker.Position - startMarker.Position )
        {
        }

        /// <summary>
        /// An event, named after its active take
        /// </summary>
        public VegasSelection( TrackEvent trackEvent )
            : this( trackEvent.ActiveTake == null ? "" : trackEvent.ActiveTake.Name, trackEvent.Start, trackEvent.Length )
        {
        }

        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return name + " [" + start + " + " + length + "]";
        }

        private static Timecode ProjectEnd( Vegas vegas )
        {
            Timecode end = new Timecode( 0 );
            foreach ( Track track in vegas.Project.Tracks )
            {
                foreach ( TrackEvent tev in track.Events )
                {
                    if ( tev.Start + tev.Length >= end )
                    {
                        end = tev.Start + tev.Length;
                    }
                }
            }
            return end;
        }
    }
}
