// Stand-in for the Sony Vegas editor's scripting API: media files in the project's pool. The
// files are not read; their streams follow the file name's extension.
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Sony.Vegas
{
    public enum MediaType
    {
        Unknown,
        Video,
        Audio
    }

    public class Media : ProjectItem
    {
        static readonly string[] AudioOnly = { ".wav", ".mp3", ".wma", ".aif", ".aiff", ".ogg", ".flac" };
        static readonly string[] StillImages = { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

        /// <summary>The new media joins the current project's pool.</summary>
        public Media(string path)
        {
            FilePath = path;
            Streams = new MediaStreams();
            string extension = Path.GetExtension(path).ToLowerInvariant();
            if (Array.IndexOf(AudioOnly, extension) < 0)
                Streams.Add(new MediaStream(this, MediaType.Video));
            if (Array.IndexOf(StillImages, extension) < 0)
                Streams.Add(new MediaStream(this, MediaType.Audio));
            Vegas.Current.Project.MediaPool.Add(this);
        }

        public string FilePath { get; private set; }
        public MediaStreams Streams { get; private set; }

        public string KeyString
        {
            get { return FilePath; }
        }

        public bool IsOffline()
        {
            return !File.Exists(FilePath);
        }

        public bool IsSubclip()
        {
            return this is Subclip;
        }

        public bool HasVideo()
        {
            return Streams.GetItemByMediaType(MediaType.Video, 0) != null;
        }

        public bool HasAudio()
        {
            return Streams.GetItemByMediaType(MediaType.Audio, 0) != null;
        }
    }

    /// <summary>A named part of another media file.</summary>
    public class Subclip : Media
    {
        public Subclip(string name, Media parentMedia) : base(name)
        {
            ParentMedia = parentMedia;
        }

        public Media ParentMedia { get; private set; }
    }

    public class MediaStream
    {
        internal MediaStream(Media media, MediaType mediaType)
        {
            Media = media;
            MediaType = mediaType;
        }

        public Media Media { get; private set; }
        public MediaType MediaType { get; private set; }
    }

    public class MediaStreams : Collection<MediaStream>
    {
        /// <summary>The index-th stream of that type, or null.</summary>
        public MediaStream GetItemByMediaType(MediaType type, int index)
        {
            foreach (MediaStream stream in this)
                if (stream.MediaType == type && index-- == 0)
                    return stream;
            return null;
        }
    }

    public class MediaPool : ProjectList<Media>
    {
        public Media Find(string path)
        {
            foreach (Media media in this)
                if (media.FilePath == path)
                    return media;
            return null;
        }

        public void Remove(string keyString)
        {
            for (int i = 0; i < Count; i++)
                if (this[i].KeyString == keyString)
                {
                    RemoveAt(i);
                    return;
                }
        }
    }
}
