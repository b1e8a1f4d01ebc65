/*
 * Gives Timecode value equality: each == and != overload passes both sides to SameTime, which
 * compares their millisecond counts, so two separate objects holding the same time compare equal.
 */
namespace QuanoDor.SoltaDor
{
    using Sony.Vegas;

    /// <summary>
    /// A Timecode whose == and != compare the time, with a Timecode on either side
    /// </summary>
    public class VegasTimecode : Timecode
    {
        public VegasTimecode()
        {
        }

        /// <summary>
        /// Takes the given time's milliseconds as its own value.
        /// </summary>
        public VegasTimecode( Timecode timecode ) : base( timecode.ToMilliseconds() )
        {
        }

        public static bool operator ==( VegasTimecode a, Timecode b )
        {
            return SameTime( a, b );
        }

        public static bool operator !=( VegasTimecode a, Timecode b )
        {
            return !SameTime( a, b );
        }

        public static bool operator ==( Timecode a, VegasTimecode b )
        {
            return SameTime( a, b );
        }

        public static bool operator !=( Timecode a, VegasTimecode b )
        {
            return !SameTime( a, b );
        }

        private static bool SameTime( Timecode a, Timecode b )
        {
            // Null equals only null; the casts to object keep this check from calling these same
            // == overloads again.
            if ( (object)a == null || (object)b == null )
            {
                return (object)a == (object)b;
            }
            // Compares the doubles exactly, so 1000.0 and 1000.0000001 count as different times.
            return a.ToMilliseconds() == b.ToMilliseconds();
        }
    }
}
