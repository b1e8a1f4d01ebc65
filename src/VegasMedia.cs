namespace QuanoDor.SoltaDor
{
    using System.Collections;

    using Sony.Vegas;

    /// <summary>
    /// Wraps a media of the project's pool so it can sit in a list, and works on the pool
    /// </summary>
    public class VegasMedia
    {
        private Media media;

        public VegasMedia( Media media )
        {
            this.media = media;
        }

        public Media Media
        {
            get { return media; }
        }

        /// <summary>
        /// Gets the pool's valid media
        /// </summary>
        /// <param name="offlineOnly">only those whose file is missing</param>
        public static Media[] GetMediaFiles( bool offlineOnly )
        {
            ArrayList list = new ArrayList();
            foreach ( Media m in VegasInfo.Vegas.Project.MediaPool )
            {
                if ( m.IsValid() && ( !offlineOnly || m.IsOffline() ) )
                {
                    list.Add( m );
                }
            }
            return (Media[])list.ToArray( typeof( Media ) );
        }

        /// <summary>
        /// Removes the media that no take uses from the pool; a used subclip keeps its parent
        /// </summary>
        public static void RemoveUnusedMedia()
        {
            ArrayList used = new ArrayList();
            foreach ( Track track in VegasInfo.Vegas.Project.Tracks )
            {
                foreach ( TrackEvent tev in track.Events )
                {
                    foreach ( Take take in tev.Takes )
                    {
                        used.Add( take.Media );
                        if ( take.Media.IsSubclip() )
                        {
                            used.Add( ( (Subclip)take.Media ).ParentMedia );
                        }
                    }
                }
            }
            foreach ( Media m in GetMediaFiles( false ) )
            {
                if ( !used.Contains( m ) )
                {
                    VegasInfo.Vegas.Project.MediaPool.Remove( m.KeyString );
                }
            }
        }

        /// <summary>
        /// Every take of this media gets a take of the new media's stream of the same type in its
        /// place, with the same name, offset and activity
        /// </summary>
        public void ReplaceWith( Media newMedia )
        {
            foreach ( Track track in VegasInfo.Vegas.Project.Tracks )
            {
                foreach ( TrackEvent tev in track.Events )
                {
                    Take[] takes = new Take[tev.Takes.Count];
                    tev.Takes.CopyTo( takes, 0 );
                    foreach ( Take take in takes )
                    {
                        if ( take.Media == media )
                        {
                            Take newTake = new Take( newMedia.Streams.GetItemByMediaType( track.MediaType, 0 ), take == tev.ActiveTake, take.Name );
                            newTake.Offset = take.Offset;
                            tev.Takes.Add( newTake );
                            tev.Takes.Remove( take );
                        }
                    }
                }
            }
        }
    }
}
