namespace QuanoDor.SoltaDor
{
    using Sony.Vegas;

    /// <summary>
    /// Wraps a render template for lists, where it shows its name
    /// </summary>
    public class VegasTemplate
    {
        private RenderTemplate template;

        public VegasTemplate( RenderTemplate template )
        {
            this.template = template;
        }

        public override string ToString()
        {
            return template.Name;
        }
    }

    /// <summary>
    /// Wraps a track for lists, where it shows its name
    /// </summary>
    public class VegasTrack
    {
        private Track track;

        public VegasTrack( Track track )
        {
            this.track = track;
        }

        public override string ToString()
        {
            return track.Name;
        }
    }
}
