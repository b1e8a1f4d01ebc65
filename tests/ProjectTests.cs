/*
 * Tests the editor helper classes through the scripting host that Script provides. It covers
 * project facts and defaults, selections, timeline edits, opening and saving projects, markers,
 * plug-ins, log and trace files, and relinking offline media. Info and Project read the VegasInfo
 * statics, so every test works through the same ProjectInfo and whatever project is open at that
 * moment. Place puts a clip on two new tracks, and Answer presses buttons on the message boxes
 * that a call raises.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using QuanoDor.Controls.Diags;
using QuanoDor.SoltaDor;
using Sony.Vegas;
using Xunit;

public class ProjectTests
{
    /// <summary>
    /// xUnit builds a new instance for each fact, so Script.Start runs before every test.
    /// </summary>
    public ProjectTests()
    {
        Script.Start();
    }

    static ProjectInfo Info
    {
        get { return VegasInfo.ProjectInfo; }
    }

    /// <summary>
    /// Read afresh on each access, so it follows the project that OpenProject or NewProject leaves
    /// open.
    /// </summary>
    static Sony.Vegas.Project Project
    {
        get { return VegasInfo.Vegas.Project; }
    }

    /// <summary>A video and an audio event of the media on new tracks</summary>
    static TrackEvent Place(Media media, double start, double length)
    {
        // Video goes in at index 0 and audio at index 1, which is why tests later reach them as
        // Project.Tracks[0] and Project.Tracks[1]; start and length are milliseconds converted by
        // Script.Ms.
        VideoTrack video = (VideoTrack)Info.NewTrack(0, MediaType.Video, "V");
        AudioTrack audio = (AudioTrack)Info.NewTrack(1, MediaType.Audio, "A");
        // Tests treat the returned event as the audio one, and
        // TimelineEditsAddTracksEventsAndFindThem asserts that it is an AudioEvent.
        return Info.AddToTimeline(video, audio, media, Script.Ms(start), Script.Ms(length));
    }

    [Fact]
    public void ScriptSetUpReachesEditorScriptAndProjectInfo()
    {
        Vegas vegas = Script.Editor;
        // The constructor stores the editor and the script path in statics, which the asserts read
        // back; the new object itself is discarded.
        new VegasInfo(vegas, "/scripts/render.cs");
        Assert.Same(vegas, VegasInfo.Vegas);
        Assert.Equal("/scripts/render.cs", VegasInfo.ScriptFile);
        Assert.Same(VegasInfo.ProjectInfo, VegasInfo.ProjectInfo);
    }

    [Fact]
    public void LogAndTraceFilesSitBesideTheScript()
    {
        new VegasLog(Script.File).WriteLine("rendered");
        Assert.Contains("rendered", File.ReadAllText(Script.File + ".log"));

        // Saves the listener count so that CloseListenersFrom drops only the listeners added here,
        // which flushes their files before they are read.
        int listeners = Trace.Listeners.Count;
        VegasTrace.VegasFileListener(Script.File);
        Tracer.Entering();
        // A failed assertion writes "Assertion failed:" with its message, and a passing one writes
        // nothing, as the checks below show.
        Tracer.Assert(false, "no media");
        Tracer.Assert(true, "fine");
        CloseListenersFrom(listeners);
        string trace = File.ReadAllText(Script.File + ".trace");
        Assert.Contains("Entering ProjectTests.LogAndTraceFilesSitBesideTheScript", trace);
        Assert.Contains("Assertion failed: no media", trace);
        Assert.DoesNotContain("fine", trace);

        string delayed = Path.Combine(Script.Folder, "delayed.cs");
        // The delayed listener writes no file until it is closed: the .trace file is absent after
        // Warn and present after CloseListenersFrom.
        VegasTrace.VegasDelayedFileListener(delayed);
        Tracer.Warn("late");
        Assert.False(File.Exists(delayed + ".trace"));
        CloseListenersFrom(listeners);
        Assert.Contains("Warning: late", File.ReadAllText(delayed + ".trace"));
    }

    /// <summary>
    /// Each listener is closed before it is removed, so its file is flushed and released; removing
    /// at the same index takes each later listener in turn until the count is back to index.
    /// </summary>
    static void CloseListenersFrom(int index)
    {
        while (Trace.Listeners.Count > index)
        {
            Trace.Listeners[index].Close();
            Trace.Listeners.RemoveAt(index);
        }
    }

    [Fact]
    public void OfflineMediaIsFoundAndRelinked()
    {
        // The clip sits two folders below library, so the relink has to search beneath the root it
        // is given.
        string found = Script.Touch("library", "deep", "clip.avi");
        Script.Editor.OpenProject(Script.Touch("show.veg"));
        Media offline = new Media("/gone/media/clip.avi");
        TrackEvent tev = Place(offline, 0, 1000);
        // This offline media is used by no event; after the relink it is gone from the pool as
        // well.
        new Media("/gone/unused.avi");
        Assert.True(OfflineRelink.HasOfflineMedia);

        // Returns true here, and afterwards no media is offline.
        Assert.True(new OfflineRelink().ResolveAllOfflineMedia(new string[] { Path.Combine(Script.Folder, "library") }, true));

        Assert.False(OfflineRelink.HasOfflineMedia);
        // The event ends up with a single take, the relinked one, rather than gaining a second
        // take.
        Assert.Same(Assert.Single(tev.Takes), tev.ActiveTake);
        Assert.Equal(found, tev.ActiveTake.MediaPath);
        Assert.Null(Project.MediaPool.Find("/gone/media/clip.avi"));
        Assert.Null(Project.MediaPool.Find("/gone/unused.avi"));
        // The pool and the takes changed, yet the project is not marked modified.
        Assert.False(Project.IsModified);
    }

    [Fact]
    public void SearchTriesTheReRootedPathThenTheCachedFolderThenEveryFolder()
    {
        string root = Path.Combine(Script.Folder, "drive");
        // a.avi sits at root/media, the relative path joined onto a root; /nowhere comes first and
        // yields nothing.
        string reRooted = Script.Touch("drive", "media", "a.avi");
        string deep = Script.Touch("drive", "x", "y", "b.avi");
        string cached = Script.Touch("drive", "x", "y", "c.avi");
        OfflineRelink relink = new OfflineRelink();

        Assert.Equal(reRooted, relink.SearchForFile(Path.Combine("media", "a.avi"), new string[] { "/nowhere", root }));
        // With no roots and nothing cached yet, the search finds nothing.
        Assert.Null(relink.SearchForFile(Path.Combine("media", "c.avi"), new string[0]));
        // b.avi is not under root/media, so a deeper search of root finds it in x/y, and that
        // folder is then remembered.
        Assert.Equal(deep, relink.SearchForFile(Path.Combine("media", "b.avi"), new string[] { "/nowhere", root }));
        // c.avi is found with no roots at all, only through the folder remembered by the previous
        // call, so the order of these calls matters.
        Assert.Equal(cached, relink.SearchForFile(Path.Combine("media", "c.avi"), new string[0]));
        Assert.Null(relink.SearchForFile("missing.avi", new string[] { root }));
    }

    [Fact]
    public void StopEndsTheRelink()
    {
        Script.Touch("library", "clip.avi");
        Place(new Media("/gone/clip.avi"), 0, 1000);
        OfflineRelink relink = new OfflineRelink();
        // After Stop, the relink returns false and leaves the media offline, even though the clip
        // exists under the searched folder.
        relink.Stop();
        Assert.False(relink.ResolveAllOfflineMedia(new string[] { Script.Folder }, false));
        Assert.True(OfflineRelink.HasOfflineMedia);
    }

    [Fact]
    public void ProjectFactsListRenderersTemplatesTracksAndMedia()
    {
        Media media = new Media(Script.Touch("clip.avi"));
        TrackEvent audio = Place(media, 0, 1000);
        audio.Selected = true;
        Project.Tracks[0].Name = "Titles";

        // The host offers two renderers, and FindRenderer matches their ToString text.
        Assert.Equal(2, Info.GetRenderers().Length);
        Assert.Equal(Script.Wav, Info.FindRenderer(Script.Wav).ToString());
        Assert.Null(Info.FindRenderer("none"));
        Assert.Equal(new string[] { "NTSC DV", "PAL DV" }, Array.ConvertAll(Info.GetTemplates(Info.FindRenderer(Script.Avi)), Convert.ToString));
        // A null renderer yields an empty list, not an exception.
        Assert.Empty(Info.GetTemplates(null));
        Assert.Null(Info.FindTemplate(Info.FindRenderer(Script.Avi), "HD"));
        // Track names come in track order and include the renamed first track; the GetTracks
        // arguments used here keep only the audio track.
        Assert.Equal(new string[] { "Titles", "A" }, Array.ConvertAll(Info.Tracks, Convert.ToString));
        Assert.Equal(new string[] { "A" }, Array.ConvertAll(Info.GetTracks(false, true), Convert.ToString));
        Assert.Same(Project.Tracks[1], Info.GetTrack("A"));
        Assert.Same(media, ((VegasMedia)Assert.Single(Info.GetMedia())).Media);
        Assert.Equal(new TrackEvent[] { audio }, Info.GetSelectedEvents());
        Assert.True(Info.IsGroupingSupported);
        // Each of : * ? / and \ becomes an underscore.
        Assert.Equal("a_b_c_d_e_f", ProjectInfo.ReplaceInvalidFileChars("a:b*c?d/e\\f"));
        // 20 dB gives a level of 10, compared to six decimal places.
        Assert.Equal(10, ProjectInfo.DbToLevel(20), 6);
    }

    [Fact]
    public void DefaultsFollowFrameRateAndFallBackToAudio()
    {
        Media media = new Media(Script.Touch("clip.avi"));
        VideoTrack video = (VideoTrack)Info.NewTrack(0, MediaType.Video, "V");
        AudioTrack audio = (AudioTrack)Info.NewTrack(1, MediaType.Audio, "A");
        Info.AddToTimeline(video, audio, media, Script.Ms(0), Script.Ms(1000));

        // At 25 fps the defaults are the AVI renderer with PAL DV, and at 29.97 fps the template
        // switches to NTSC DV.
        Project.Video.FrameRate = 25;
        Info.RefreshDefaults();
        Assert.Equal(Script.Avi, Info.DefaultRenderer.ToString());
        Assert.Equal("PAL DV", Info.DefaultTemplate.ToString());
        Assert.Same(video, Info.FirstTrackWithEvents);

        Project.Video.FrameRate = 29.97;
        Info.RefreshDefaults();
        Assert.Equal("NTSC DV", Info.DefaultTemplate.ToString());

        // With the video track muted, the audio track becomes the first track with events, and the
        // defaults fall back to the WAV renderer and its PCM template.
        video.Mute = true;
        Info.RefreshDefaults();
        Assert.Same(audio, Info.FirstTrackWithEvents);
        Assert.Equal(Script.Wav, Info.DefaultRenderer.ToString());
        Assert.Equal("48,000 Hz, 16 Bit, Stereo, PCM", Info.DefaultTemplate.ToString());
        Renderer wav = Info.FindRenderer(Script.Wav);
        // Without the WAV renderer there is no default template; the finally block puts the
        // renderer back at index 1 even if the assert fails.
        Script.Editor.Renderers.Remove(wav);
        try
        {
            Info.RefreshDefaults();
            Assert.Null(Info.DefaultTemplate);
        }
        finally
        {
            Script.Editor.Renderers.Insert(1, wav);
        }

        video.Mute = false;
        // 15 fps matches neither 25 nor 29.97, and NTSC DV is chosen.
        Project.Video.FrameRate = 15;
        Info.RefreshDefaults();
        Assert.Equal("NTSC DV", Info.DefaultTemplate.ToString());
    }

    [Fact]
    public void SelectionsCoverEveryKindOfRange()
    {
        Media media = new Media(Script.Touch("clip.avi"));
        // The event runs from 1000 ms for 4000 ms, so the project ends at 5000 ms, as the Entire
        // Project range shows.
        Place(media, 1000, 4000);
        Script.Editor.SelectionStart = Script.Ms(500);
        Script.Editor.SelectionLength = Script.Ms(1500);
        Project.Regions.Add(new Region(Script.Ms(2000), Script.Ms(1000), "Intro"));
        // A zero-length region, which is left out of the selections below.
        Project.Regions.Add(new Region(Script.Ms(0), Script.Ms(0), "Empty"));
        foreach (int s in new int[] { 3, 1, 2 })
            Project.Markers.Add(new Marker(Script.Ms(s * 1000), "M" + s));
        Project.CDTracks.Add(new CDRegion(Script.Ms(0), Script.Ms(3000), "Track 1"));
        Project.CDIndices.Add(new CDMarker(Script.Ms(0), "I1"));
        Project.CDIndices.Add(new CDMarker(Script.Ms(1000), "I2"));
        Project.CommandMarkers.Add(new CommandMarker(Script.Ms(0), new MarkerCommandType("URL"), "C1"));
        Project.CommandMarkers.Add(new CommandMarker(Script.Ms(2000), new MarkerCommandType("URL"), "C2"));

        string[] names = Array.ConvertAll(Info.Selections, s => ((VegasSelection)s).Name);

        // After the whole project and the time selection come the first region, first marker,
        // event, CD track, CD index and command marker; only one entry of each marker kind
        // appears.
        Assert.Equal(new string[] { "Entire Project", "Time Selection", "Intro", "M1", "clip", "Track 1", "I1", "C1" }, names);
        Assert.Equal("Entire Project [00:00:00.000 + 00:00:05.000]", Info.Selections[0].ToString());
        // M2 is still found by name and spans from 2000 ms to the next marker at 3000 ms.
        Assert.Equal("M2 [00:00:02.000 + 00:00:01.000]", Info.FindSelectionByName("M2").ToString());
        Assert.Equal("Intro", Info.FindSelectionByToString("Intro [00:00:02.000 + 00:00:01.000]").Name);
        // M3 is the last marker, with none after it, and is not found.
        Assert.Null(Info.FindSelectionByName("M3"));
    }

    [Fact]
    public void TimelineEditsAddTracksEventsAndFindThem()
    {
        Media media = new Media(Script.Touch("clip.avi"));
        Media sound = new Media(Script.Touch("song.wav"));
        TrackEvent audio = Place(media, 1000, 2000);
        VideoTrack video = (VideoTrack)Project.Tracks[0];
        // An unknown media type gives no track.
        Assert.Null(Info.NewTrack(2, MediaType.Unknown, null));

        // The last argument, 250 ms, becomes the take offset checked below.
        TrackEvent last = Info.AddToTimeline(video, (AudioTrack)Project.Tracks[1], sound, Script.Ms(0), Script.Ms(500), Script.Ms(250));

        Assert.True(audio is AudioEvent);
        Assert.Equal("clip", video.Events[0].ActiveTake.Name);
        // The video track still holds one event, so the WAV media added nothing to it.
        Assert.Equal(1, video.Events.Count);
        Assert.Equal(250, last.ActiveTake.Offset.ToMilliseconds());
        // The media has two events, the video one and the audio one from Place.
        Assert.Equal(2, Info.FindEvents(media).Count);
        Assert.Equal(new object[] { last }, Info.FindEvents(sound).ToArray());
        Assert.Empty(Info.FindEvents(video, sound.FilePath));
        Assert.Empty(Info.FindEvents(video, "/no/such.avi"));

        Subclip part = new Subclip("clip part.avi", media);
        TrackEvent partEvent = Info.AddToTimeline(video, null, part, Script.Ms(5000), Script.Ms(1000));
        // A subclip counts under its parent media's path, so the original event and the subclip
        // event both match.
        Assert.Equal(new object[] { video.Events[0], partEvent }, Info.FindEvents(video, media.FilePath).ToArray());
    }

    [Fact]
    public void EventsAreSplitAtTheRange()
    {
        Media media = new Media(Script.Touch("clip.avi"));
        TrackEvent inside = Place(media, 0, 10000);
        Track track = Project.Tracks[1];
        TrackEvent after = Info.AddToTimeline(null, (AudioTrack)track, media, Script.Ms(6000), Script.Ms(1000));
        inside.Selected = true;

        // With true, the event over the range is cut: one 5000 ms piece is returned, starting at
        // 2000 ms with a take offset of 2000 ms, the original keeps 0 to 2000 ms, and the track
        // grows to four events.
        ArrayList found = Info.FindEvents(track, Script.Ms(2000), Script.Ms(5000), true);

        TrackEvent piece = (TrackEvent)found[0];
        Assert.Equal(1, found.Count);
        Assert.Equal(new double[] { 2000, 5000, 2000 },
            new double[] { piece.Start.ToMilliseconds(), piece.Length.ToMilliseconds(), piece.ActiveTake.Offset.ToMilliseconds() });
        Assert.Equal(4, track.Events.Count);
        Assert.Equal(2000, inside.Length.ToMilliseconds());

        // From 6500 ms with false, three events are found, and the later event is trimmed to 500
        // ms, ending at 6500 ms.
        Assert.Equal(3, Info.FindEvents(track, Script.Ms(6500), Script.Ms(5000), false).Count);
        Assert.Equal(500, after.Length.ToMilliseconds());
    }

    [Fact]
    public void ProjectsAreMadeOpenedAndKept()
    {
        string veg = Script.Touch("show.veg");
        // A null path returns true, while a missing file returns false.
        Assert.True(Info.OpenProject(null));
        Assert.False(Info.OpenProject(Path.Combine(Script.Folder, "none.veg")));
        Assert.True(Info.OpenProject(veg));
        Sony.Vegas.Project opened = Project;
        Assert.Equal(veg, opened.FilePath);
        // Opening the path that is already open keeps the same Project object.
        Assert.True(Info.OpenProject(veg));
        Assert.Same(opened, Project);
        // An empty path with true leaves a project that has no file path.
        Assert.True(Info.OpenProject("", true));
        Assert.Null(Project.FilePath);

        string clip = Script.Touch("clip.avi");
        new Media(clip);
        // After the clip path is opened the pool holds one media, and NewProject empties it.
        Assert.True(Info.OpenProject(clip));
        Assert.Single(Project.MediaPool);
        Info.NewProject();
        Assert.Empty(Project.MediaPool);
    }

    [Fact]
    public void EditorPopupsAreSuppressedWhileOpening()
    {
        string veg = Script.Touch("show.veg");
        int suppressed = 0;
        // Counts each time DialogSuppressed is raised.
        Info.DialogSuppressed += delegate { suppressed++; };
        using (Form popup = new Form())
        {
            // A fixed-dialog form with the editor's title, shown while OpenProject runs with a
            // third argument of true, is counted once.
            popup.Text = "Sony Vegas 5.0";
            popup.FormBorderStyle = FormBorderStyle.FixedDialog;
            popup.Show();
            Assert.True(Info.OpenProject(veg, false, true));
        }
        Assert.Equal(1, suppressed);
        Info.NewProject();
        // With no such form open, a second open raises nothing more.
        Assert.True(Info.OpenProject(veg, false, true));
        Assert.Equal(1, suppressed);
    }

    [Fact]
    public void SaveModifiedProjectAsksFirst()
    {
        Script.Editor.OpenProject(Script.Touch("show.veg"));
        // An unmodified project returns true without asking.
        Assert.True(Info.SaveModifiedProject());
        Project.Markers.Add(new Marker(Script.Ms(0), "m"));

        // Cancel returns false; No returns true and leaves the project modified; Yes saves it and
        // clears IsModified.
        Assert.False(Answer("Cancel", Info.SaveModifiedProject));
        Assert.True(Answer("No", Info.SaveModifiedProject));
        Assert.True(Project.IsModified);
        Assert.True(Answer("Yes", Info.SaveModifiedProject));
        Assert.False(Project.IsModified);
    }

    /// <summary>Runs the call while a timer clicks the button of that text on each message box</summary>
    static bool Answer(string button, Func<bool> call)
    {
        // A Windows Forms timer ticks through the message loop that the modal message box runs, so
        // its clicks land while call is blocked.
        using (Timer timer = new Timer())
        {
            timer.Interval = 50;
            timer.Tick += delegate
            {
                // OpenForms is copied first because a click can close a form while the loop runs;
                // OK is pressed as well.
                foreach (Form form in new ArrayList(Application.OpenForms))
                    foreach (Control control in form.Controls)
                        if (control is Button && (control.Text == button || control.Text == "OK"))
                            ((Button)control).PerformClick();
            };
            timer.Start();
            // Leaving the using block disposes the timer, so clicking stops once call returns.
            return call();
        }
    }

    [Fact]
    public void MarkersAreCreatedFoundAndDeleted()
    {
        // One marker of each MarkerType at 1000 ms labelled L, then two normal markers, which
        // gives three normal markers and one of every other kind.
        foreach (MarkerType type in Enum.GetValues(typeof(MarkerType)))
            VegasMarkers.CreateMarker(type, Script.Ms(1000), "L");
        VegasMarkers.CreateMarker(MarkerType.Normal, Script.Ms(2000), "Two");
        VegasMarkers.CreateMarker(MarkerType.Normal, Script.Ms(3000), "Three");

        Assert.Equal(new int[] { 1, 1, 1, 3, 1 }, new int[] { Project.CDIndices.Count, Project.CDTracks.Count,
            Project.CommandMarkers.Count, Project.Markers.Count, Project.Regions.Count });
        // The CD track made from a point gets a length of 1000 ms.
        Assert.Equal(1000, ((Region)Project.CDTracks[0]).Length.ToMilliseconds());
        Assert.Same(Project.CommandMarkers[0], VegasMarkers.FindMarker(MarkerType.Command, "L"));
        Assert.Equal("Two", VegasMarkers.FindMarker(MarkerType.Normal, Script.Ms(2000)).Label);
        Assert.Null(VegasMarkers.FindMarker(MarkerType.Region, Script.Ms(2000)));

        VegasMarkers.DeleteMarker(MarkerType.Normal, Script.Ms(2000));
        VegasMarkers.DeleteMarker(MarkerType.Normal, "Three");
        VegasMarkers.DeleteMarker(MarkerType.Region, Project.Regions[0]);
        // Deleting a marker that is not in the region list does not throw.
        VegasMarkers.DeleteMarker(MarkerType.Region, new Marker(Script.Ms(0), "stray"));
        // Only the normal marker labelled L remains.
        Assert.Equal("L", Project.Markers[0].Label);
        Assert.Equal(1, Project.Markers.Count);
        Assert.Equal(0, Project.Regions.Count);

        VegasMarkers.RemoveAllMarkers(MarkerType.CDIndex);
        Assert.Equal(0, Project.CDIndices.Count);
    }

    [Fact]
    public void PlugInsAreListedFoundAndTheirPresetsRead()
    {
        PlugInNode root = Script.Editor.Transitions;

        // GetPlugIns lists only Cross here, while FindPlugIn still reaches Iris.
        VegasPlugInNode[] plugIns = VegasPlugInNode.GetPlugIns(root);

        Assert.Equal(new string[] { "Cross" }, Array.ConvertAll(plugIns, Convert.ToString));
        Assert.Equal(new string[] { "Soft", "Hard" }, plugIns[0].GetPresets());
        Assert.Equal("Iris", VegasPlugInNode.FindPlugIn("Iris", root).Name);
        Assert.Null(VegasPlugInNode.FindPlugIn("Wipe", root));
    }
}
