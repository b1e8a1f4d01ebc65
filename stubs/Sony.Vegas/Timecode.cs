// Stand-in for the Sony Vegas editor's scripting API: a time in milliseconds, written and read in
// a few ruler formats. Frame counts use the current project's frame rate.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Sony.Vegas
{
    public enum RulerFormat
    {
        Unknown,
        Samples,
        Time,
        Seconds,
        AbsoluteFrames
    }

    /// <summary>No == operator: two Timecode objects compare by reference.</summary>
    public class Timecode
    {
        /// <summary>Samples a second, for RulerFormat.Samples.</summary>
        const double SampleRate = 48000;
        static readonly Regex TimeText = new Regex(@"^(-?)(?:(?:(\d+):)?(\d+):)?(\d+(?:\.\d+)?)$");

        double milliseconds;

        public Timecode()
        {
        }

        public Timecode(double milliseconds)
        {
            this.milliseconds = milliseconds;
        }

        static double FrameRate
        {
            get { return Vegas.Current == null ? 29.97 : Vegas.Current.Project.Video.FrameRate; }
        }

        public long FrameCount
        {
            get { return (long)Math.Round(milliseconds * FrameRate / 1000); }
            set { milliseconds = value * 1000 / FrameRate; }
        }

        public double ToMilliseconds()
        {
            return milliseconds;
        }

        public override string ToString()
        {
            return ToString(RulerFormat.Time);
        }

        public string ToString(RulerFormat format)
        {
            string sign = milliseconds < 0 ? "-" : "";
            double ms = Math.Abs(milliseconds);
            switch (format)
            {
                case RulerFormat.Samples:
                    return sign + Math.Round(ms * SampleRate / 1000).ToString(CultureInfo.InvariantCulture);
                case RulerFormat.Seconds:
                    return sign + (ms / 1000).ToString("0.000", CultureInfo.InvariantCulture);
                case RulerFormat.AbsoluteFrames:
                    return FrameCount.ToString(CultureInfo.InvariantCulture);
                case RulerFormat.Time:
                    TimeSpan t = TimeSpan.FromMilliseconds(Math.Round(ms));
                    return String.Format("{0}{1:00}:{2:00}:{3:00}.{4:000}", sign, (int)t.TotalHours, t.Minutes, t.Seconds, t.Milliseconds);
                default:
                    throw new FormatException("No text form for ruler format " + format);
            }
        }

        /// <summary>Reads text written by ToString(format); throws FormatException on other text.</summary>
        public static Timecode FromString(string text, RulerFormat format)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            text = text.Trim();
            switch (format)
            {
                case RulerFormat.Samples:
                    return new Timecode(long.Parse(text, NumberStyles.AllowLeadingSign, invariant) * 1000 / SampleRate);
                case RulerFormat.Seconds:
                    return new Timecode(double.Parse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, invariant) * 1000);
                case RulerFormat.AbsoluteFrames:
                    Timecode frames = new Timecode();
                    frames.FrameCount = long.Parse(text, NumberStyles.AllowLeadingSign, invariant);
                    return frames;
                case RulerFormat.Time:
                    Match m = TimeText.Match(text);
                    if (!m.Success)
                        throw new FormatException("Not a time: " + text);
                    double value = double.Parse(m.Groups[4].Value, invariant) * 1000;
                    if (m.Groups[3].Success)
                        value += int.Parse(m.Groups[3].Value, invariant) * 60000.0;
                    if (m.Groups[2].Success)
                        value += int.Parse(m.Groups[2].Value, invariant) * 3600000.0;
                    return new Timecode(m.Groups[1].Value == "-" ? -value : value);
                default:
                    throw new FormatException("No text form for ruler format " + format);
            }
        }

        public static Timecode operator +(Timecode a, Timecode b)
        {
            return new Timecode(a.milliseconds + b.milliseconds);
        }

        public static Timecode operator -(Timecode a, Timecode b)
        {
            return new Timecode(a.milliseconds - b.milliseconds);
        }

        public static bool operator <=(Timecode a, Timecode b)
        {
            return a.milliseconds <= b.milliseconds;
        }

        public static bool operator >=(Timecode a, Timecode b)
        {
            return a.milliseconds >= b.milliseconds;
        }
    }
}
