/*
 * Wraps the host editing application's current project: saving and opening projects, finding
 * renderers and templates, listing time selections, tracks, media and events, and adding or
 * splitting events on the timeline. RefreshDefaults picks a default renderer and template from the
 * project's frame rate and finds the first unmuted track with events. The instance caches those
 * results until RefreshDefaults runs again. NewProject, OpenProject and GetSelections with the
 * Events option all rerun it. OpenProject can also watch for a popup window while the project
 * loads, answer it with keystrokes, and then raise DialogSuppressed.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using System.Text;
using QuanoDor.Controls.Diags;
using QuanoDor.Controls.Win32;

using Sony.Vegas;

namespace QuanoDor.SoltaDor
{
 public class ProjectInfo
 {
  /// <summary>
  /// Renderer and template names are compared exactly, case included, with the host's own names, so
  /// they must match the host's text character for character.
  /// </summary>
  private const string CODEC_AVI = "Video for Windows (*.avi)";
  private const string CODEC_WAV = "Wave (Microsoft) (*.wav)";
  private const string TEMPLATE_NTSC_24p = "NTSC DV 24p (inserting 2-3-3-2 pulldown)";
  private const string TEMPLATE_NTSC = "NTSC DV";
  private const string TEMPLATE_PAL = "PAL DV";
  private const string TEMPLATE_WAV = "48,000 Hz, 16 Bit, Stereo, PCM";
  /// <summary>
  /// Set by RefreshDefaults and read through the DefaultRenderer and DefaultTemplate properties.
  /// </summary>
  private Renderer defaultRenderer;
  private VegasTemplate defaultTemplate;
  /// <summary>
  /// Null when no unmuted video or audio track in the project has any events.
  /// </summary>
  private Track firstTrackWithEvents;
  /// <summary>
  /// Static, so the renderer list copied on the first GetRenderers call is shared by every instance
  /// and is never refreshed afterwards.
  /// </summary>
  private static Renderer[] renderers;
  /// <summary>
  /// Set by the popup handler when it dismisses a dialog, and read by OpenProject once the open has
  /// succeeded.
  /// </summary>
  private bool dismissed;
  /// <summary>
  /// Created on the first suppressed open and reused after that, so its WindowChange handler is
  /// attached only once.
  /// </summary>
  private DetectPopupWindow detectPopupWindow;
  public Renderer DefaultRenderer
  {
   get
   {
    if(defaultRenderer==null)
    {
     RefreshDefaults();
    }
    return defaultRenderer;
   }
  }

  public VegasTemplate DefaultTemplate
  {
   get
   {
    if(defaultRenderer==null)
    {
     RefreshDefaults();
    }
    return defaultTemplate;
   }
  }

  public object[] Selections
  {
   get
   {
    return GetSelections(SelectionOptions.Project | 
     SelectionOptions.Selection | SelectionOptions.Regions | 
     SelectionOptions.Markers | SelectionOptions.MarkerPairs |
     SelectionOptions.Events | SelectionOptions.CDMarkers |
     SelectionOptions.CDRegions | SelectionOptions.CommandMarkers);
   }
  }

  public object[] Tracks
  {
   get
   {
    return GetTracks(true, true);
   }
  }

  public Track FirstTrackWithEvents
  {
   get
   {
    return firstTrackWithEvents;
   }
  }

  /// <summary>
  /// Reading Project.Groups is the probe: if the read throws any exception, grouping counts as
  /// unsupported.
  /// </summary>
  public bool IsGroupingSupported
  {
   get
   {
    try
    {
     object groups = VegasInfo.Vegas.Project.Groups;
    }
    catch (Exception)
    {
     return false;
    }
    return true;
   }
  }



  public ProjectInfo()
  {
  }

  /// <summary>
  /// Returns true if the project is unmodified, if the user chooses No, or if the save succeeds.
  /// Returns false if the user cancels or the save fails.
  /// </summary>
  public bool SaveModifiedProject()
  {
   if(VegasInfo.Vegas.Project.IsModified)
   {
    DialogResult result = MessageBox.Show("Do you want to save the changes to your " +
     "current project?\r\n\r\n"+VegasInfo.Vegas.Project.FilePath, "Save Current Project", MessageBoxButtons.YesNoCancel);
    if(result!=DialogResult.Cancel)
    {
     if(result==DialogResult.Yes)
     {
      if(VegasInfo.Vegas.SaveProject())
      {
       MessageBox.Show("Current Project Saved", "Save Project");
      }
      else
      {
       return false;
      }
     }
    }
    else
    {
     return false;
    }
   }
   return true;
  }

  public void NewProject()
  {
   // The selection is reset to zero, and the UI is refreshed and its messages pumped, before the
   // defaults are recomputed from the new empty project.
   VegasInfo.Vegas.NewProject(false, false);
   VegasInfo.Vegas.SelectionStart = new Timecode(0);
   VegasInfo.Vegas.SelectionLength = new Timecode(0);
   VegasInfo.Vegas.UpdateUI();
   Application.DoEvents();
   RefreshDefaults();
  }

   public bool OpenProject(string projectFile)
   {
    return OpenProject(projectFile, false);
   }

  public bool OpenProject(string projectFile, bool discardCurrent)
  {
   return OpenProject(projectFile, discardCurrent, false);
  }

  /// <summary>
  /// Returns true without reopening when both paths are empty, or when the exact same path is
  /// already open and unmodified.
  /// </summary>
  public bool OpenProject(string projectFile, bool discardCurrent, bool suppressVegasDialogs)
  {
   string currentProject = (VegasInfo.Vegas.Project.FilePath==null?
    string.Empty:VegasInfo.Vegas.Project.FilePath);
   projectFile = (projectFile == null?string.Empty:projectFile);
   if(projectFile.Equals(string.Empty) && currentProject.Equals(string.Empty))
   {
    return true;
   }
   if(projectFile.Equals(currentProject) && !VegasInfo.Vegas.Project.IsModified)
   {
    return true;
   }
   // For a non-.veg file, an untitled project whose media pool holds only that file counts as
   // already open. For example, opening clip.avi when the untitled pool contains just clip.avi
   // returns true at once.
   if(String.Compare(Path.GetExtension(projectFile), ".veg", true) != 0)
   {
    if(currentProject.Equals(string.Empty))
    {
     Media media = VegasInfo.Vegas.Project.MediaPool.Find(projectFile);
     if(media!=null)
     {
      if(VegasInfo.Vegas.Project.MediaPool.Count==1)
      {
       return true;
      }
     }
    }
   }


   bool openResult = false;
   // With discardCurrent, a new project replaces the current one first. An empty projectFile then
   // counts as a successful open of that blank project.
   if(discardCurrent)
   {
    NewProject();
   }
   if(projectFile.Equals(string.Empty))
   {
    openResult = true;
   }
   else if(File.Exists(projectFile))
   {
    if(suppressVegasDialogs)
    {
     if(this.detectPopupWindow==null)
     {
      detectPopupWindow = new DetectPopupWindow("Sony Vegas ", WindowEvent.Show);
      detectPopupWindow.WindowChange += new WindowChangeEventHandler(detectPopupWindow_WindowChange);
     }
     // Reset before each watched open, so DialogSuppressed reports only on a dismissal that
     // happens during this call.
     dismissed = false;
     detectPopupWindow.StartWatching();
    }
    // With suppression on, the watcher is stopped even if the open throws.
    try
    {
     openResult = VegasInfo.Vegas.OpenProject(projectFile);
    }
    finally
    {
     if(suppressVegasDialogs)
     {
      detectPopupWindow.StopWatching();
     }
    }
   }
   
   if(openResult)
   {
    // After a successful open, pending UI messages are pumped before and after a one-second pause,
    // and only then are the defaults recomputed from the loaded project.
    VegasInfo.Vegas.UpdateUI();
    Application.DoEvents();
    System.Threading.Thread.Sleep(1000);
    Application.DoEvents();
    Tracer.WriteLine("Opened project: " + projectFile);
    RefreshDefaults();

    // The event is raised only when suppression was requested and the handler actually dismissed a
    // dialog.
    if(dismissed)
    {
     if(suppressVegasDialogs)
     {
      OnDialogSuppressed(EventArgs.Empty);
     }
    }
   }
   return openResult;
  }

  private void detectPopupWindow_WindowChange(object sender, WindowChangeEventArgs e)
  {
   Tracer.WriteLine(e.Title + " was " + e.Type.ToString());
   // Only a dialog window whose title matches the literal exactly gets the keystrokes. Any other
   // window change is just logged.
   if(e.Title.Equals("Sony Vegas 5.0") && e.IsDialog)
   {
    Win32Api.SendKey(Keys.A);
    Win32Api.SendKey(Keys.Enter);
    Tracer.WriteLine("Sent keys to dismiss popup");
    // Cleared when the next suppressed open starts watching.
    dismissed = true;
    if(this.detectPopupWindow!=null)
    {
     // Watching stops after the first dismissal, so later dialogs in the same open are not
     // answered.
     this.detectPopupWindow.StopWatching();
    }
   }
  }
  public event EventHandler DialogSuppressed;

  protected virtual void OnDialogSuppressed(EventArgs e)
  {
   if (DialogSuppressed != null)
   {
    DialogSuppressed(this, e);
   }
  }


  public void RefreshDefaults()
  {
   Tracer.Entering();
   //set default params
   defaultRenderer = this.FindRenderer(CODEC_AVI);
   if(defaultRenderer==null)
   {
    defaultRenderer = GetRenderers()[0];
   }
   double framerate = VegasInfo.Vegas.Project.Video.FrameRate;
   Tracer.WriteLine("Framerate: " + framerate);
   defaultTemplate = null;
   // Frame rate picks the template. For example, 23.976 gives the 24p template, 29.97 gives NTSC,
   // and exactly 25 gives PAL. Any other rate, or a missing template name, falls back to the
   // renderer's first template.
   if(framerate > 23 && framerate <= 24)
   {
    defaultTemplate = this.FindTemplate(defaultRenderer, TEMPLATE_NTSC_24p);
   }
   if(framerate > 29 && framerate <= 30)
   {
    defaultTemplate = this.FindTemplate(defaultRenderer, TEMPLATE_NTSC);
   }
   if(framerate == 25)
   {
    defaultTemplate = this.FindTemplate(defaultRenderer, TEMPLATE_PAL);
   }
   if(defaultTemplate == null)
   {
    defaultTemplate = (VegasTemplate) GetTemplates(defaultRenderer)[0];
   }
      
   //find first unmuted video track with events
   firstTrackWithEvents = null;
   // Tracks are scanned in collection order. A muted video track is skipped even if it has events.
   foreach(Track track in VegasInfo.Vegas.Project.Tracks)
   {
    Tracer.WriteLine("Search Index: " + track.Index + " Name: " + track.Name + " Type: " + track.MediaType);
    if(track.MediaType==MediaType.Video && track.Events.Count > 0)
    {
     if(!track.Mute)
     {
      firstTrackWithEvents = track;
      break;
     }
    }
   }

   //if none found, try audio
   if(firstTrackWithEvents == null)
   {
    foreach(Track track in VegasInfo.Vegas.Project.Tracks)
    {
     if(track.MediaType==MediaType.Audio && track.Events.Count > 0)
     {
      if(!track.Mute)
      {
       firstTrackWithEvents = track;
       //set audio default params
       defaultRenderer = this.FindRenderer(CODEC_WAV);
       defaultTemplate = FindTemplate(defaultRenderer, TEMPLATE_WAV);
       Tracer.WriteLine("Audio defaults set");
       break;
      }
     }
    }
   }
   Tracer.Exiting();
  }

  /// <summary>
  /// Each flag adds its kind of selection in a fixed order: project, time selection, regions,
  /// markers, events, CD regions, CD markers, command markers. Spans of zero length are left out.
  /// </summary>
  public VegasSelection[] GetSelections(SelectionOptions options)
  {
   ArrayList list = new ArrayList();
   if((options & SelectionOptions.Project) > 0)
   {
    list.Add(new VegasSelection(VegasInfo.Vegas));
   }
   if((options & SelectionOptions.Selection) > 0)
   {
    if(VegasInfo.Vegas.SelectionLength.ToMilliseconds() > 0)
    {
     list.Add(new VegasSelection(VegasInfo.Vegas.SelectionStart, VegasInfo.Vegas.SelectionLength));
    }
   }
   if((options & SelectionOptions.Regions) > 0)
   {
    foreach(Region region in VegasInfo.Vegas.Project.Regions)
    {
     if(region.Length.ToMilliseconds() > 0)
     {
      list.Add(new VegasSelection(region));
     }
    }
   }
   if((options & SelectionOptions.Markers) > 0)
   {
    // Consecutive markers form spans. Without MarkerPairs, markers A, B, C give A–B and B–C. With
    // MarkerPairs, i skips ahead, so markers 0–3 give 0–1 and 2–3, and an odd last marker is
    // dropped.
    for(int i=0;i < VegasInfo.Vegas.Project.Markers.Count;i++)
    {
     if(i+1 < VegasInfo.Vegas.Project.Markers.Count)
     {
      list.Add(new VegasSelection(VegasInfo.Vegas.Project.Markers[i], VegasInfo.Vegas.Project.Markers[i+1]));
      if((options & SelectionOptions.MarkerPairs) > 0)
      {
       i++;
      }
     }
    }
   }
   if((options & SelectionOptions.Events) > 0)
   {
    // Recomputes the defaults as a side effect, so that firstTrackWithEvents reflects the
    // project's current state. Only that one track's events are listed.
    RefreshDefaults();
    if(firstTrackWithEvents!=null)
    {
     foreach(TrackEvent tev in firstTrackWithEvents.Events)
     {
      if(tev.Length.ToMilliseconds() >0)
      {
       list.Add(new VegasSelection(tev));
      }
     }
    }
   }
   if((options & SelectionOptions.CDRegions) > 0)
   {
    foreach(CDRegion region in VegasInfo.Vegas.Project.CDTracks)
    {
     if(region.Length.ToMilliseconds() > 0)
     {
      list.Add(new VegasSelection(region));
     }
    }
   }
   if((options & SelectionOptions.CDMarkers) > 0)
   {
    // CD indices and command markers pair up by the same consecutive rule as ordinary markers,
    // MarkerPairs included.
    for(int i=0;i < VegasInfo.Vegas.Project.CDIndices.Count;i++)
    {
     if(i+1 < VegasInfo.Vegas.Project.CDIndices.Count)
     {
      list.Add(new VegasSelection(VegasInfo.Vegas.Project.CDIndices[i], VegasInfo.Vegas.Project.CDIndices[i+1]));
      if((options & SelectionOptions.MarkerPairs) > 0)
      {
       i++;
      }
     }
    }
   }
   if((options & SelectionOptions.CommandMarkers) > 0)
   {
    for(int i=0;i < VegasInfo.Vegas.Project.CommandMarkers.Count;i++)
    {
     if(i+1 < VegasInfo.Vegas.Project.CommandMarkers.Count)
     {
      list.Add(new VegasSelection(VegasInfo.Vegas.Project.CommandMarkers[i], VegasInfo.Vegas.Project.CommandMarkers[i+1]));
      if((options & SelectionOptions.MarkerPairs) > 0)
      {
       i++;
      }
     }
    }
   }
   return (VegasSelection[])list.ToArray(typeof(VegasSelection));
  }
 
  public object[] GetTemplates(Renderer renderer)
  {
   Tracer.Entering();
   if(renderer==null)
   {
    return new object[0];
   }
   Tracer.WriteLine("Getting templates for Renderer: " + renderer.ToString());
   ArrayList list = new ArrayList();
   // A template whose name read or wrapping throws NullReferenceException is skipped rather than
   // failing the whole list.
   foreach(RenderTemplate template in renderer.Templates)
   {
    try
    {
     Tracer.WriteLine("Adding template " + template.Name);
     list.Add(new VegasTemplate(template));
    }
    catch(NullReferenceException)
    {
    }
   }
   Tracer.Exiting();
   return list.ToArray();
  }

  /// <summary>
  /// Returns the first template whose name matches exactly. It returns null for a null renderer or
  /// when no template matches.
  /// </summary>
  public VegasTemplate FindTemplate(Renderer renderer, string templateName)
  {
   if(renderer==null)
   {
    return null;
   }
   foreach(RenderTemplate template in renderer.Templates)
   {
    try
    {
     if(template.Name.Equals(templateName))
     {
      return new VegasTemplate(template);
     }
    }
    catch(NullReferenceException)
    {
    }
   }
   return null;
  }

  public Sony.Vegas.Renderer[] GetRenderers()
  {
   Tracer.Entering();
   if(renderers==null)
   {
    renderers = new Sony.Vegas.Renderer[VegasInfo.Vegas.Renderers.Count];
    VegasInfo.Vegas.Renderers.CopyTo(renderers, 0);
   }
   Tracer.Exiting();
   return renderers;
  }

  /// <summary>
  /// Unlike GetRenderers, this searches the live renderer collection on every call and matches on
  /// ToString, returning the first match or null.
  /// </summary>
  public Sony.Vegas.Renderer FindRenderer(string name)
  {
   if(name==null)
   {
    return null;
   }
   Renderer renderer = null;
   foreach(Renderer r in VegasInfo.Vegas.Renderers)
   {
    if(r.ToString().Equals(name))
    {
     renderer = r;
     Tracer.WriteLine("Found Renderer: " + name);
     break;
    }
   }
   return renderer;
  }

  /// <summary>
  /// Rebuilds every selection on each call and returns the first one whose Name matches exactly, or
  /// null if none does.
  /// </summary>
  public VegasSelection FindSelectionByName(string name)
  {
   foreach(VegasSelection selection in GetSelections(SelectionOptions.All))
   {
    if(selection.Name.Equals(name))
    {
     Tracer.WriteLine("Found selection: " + name);
     return selection;
    }
   }
   return null;
  }

  public VegasSelection FindSelectionByToString(string name)
  {
   foreach(VegasSelection selection in GetSelections(SelectionOptions.All))
   {
    if(selection.ToString().Equals(name))
    {
     Tracer.WriteLine("Found selection: " + name);
     return selection;
    }
   }
   return null;
  }

  /// <summary>
  /// Invalid tracks are skipped. Each kept track is wrapped in a new VegasTrack, in the project's
  /// track order.
  /// </summary>
  public object[] GetTracks(bool video, bool audio)
  {
   ArrayList list = new ArrayList();
   foreach(Track track in VegasInfo.Vegas.Project.Tracks)
   {
    if(track.IsValid())
    {
     if(video && track.IsVideo())
     {
      list.Add(new VegasTrack(track));
     }
     if(audio && track.IsAudio())
     {
      list.Add(new VegasTrack(track));
     }
    }
   }
   return list.ToArray();
  }

  /// <summary>
  /// Matches the name exactly and returns the first such track, or null if none matches.
  /// </summary>
  public Track GetTrack(string name)
  {
   Tracer.Assert(name!=null, "Must pass a name");
   foreach(Track track in VegasInfo.Vegas.Project.Tracks)
   {
    if(name.Equals(track.Name))
    {
     return track;
    }
   }
   return null;
  }

  public object[] GetMedia()
  {
   ArrayList list = new ArrayList();
   foreach(Media media in VegasInfo.Vegas.Project.MediaPool)
   {
    if(media.IsValid())
    {
     list.Add(new VegasMedia(media));
    }
   } 
   return list.ToArray();
  }

  /// <summary>
  /// Returns an empty list when the path is not in the media pool. For a subclip, the parent
  /// media's path is compared instead of the take's own path.
  /// </summary>
  public ArrayList FindEvents(Track track, string mediaPath)
  {
   ArrayList list = new ArrayList();

   Media media = VegasInfo.Vegas.Project.MediaPool.Find(mediaPath);
   if(media==null)
   {
    return list;
   }

   foreach(TrackEvent tev in track.Events)
   {
    foreach(Take t in tev.Takes)
    {
     if(t.Media.IsSubclip())
     {
      if(((Subclip)t.Media).ParentMedia.FilePath.Equals(mediaPath))
      {
       // The Contains check keeps an event from being listed once per matching take when it has
       // several takes of the same media.
       if(!list.Contains(tev))
       {
        list.Add(tev);
       }
      }
     }
     else
     {
      if(t.MediaPath.Equals(mediaPath))
      {
       if(!list.Contains(tev))
       {
        list.Add(tev);
       }
      }
     }
    }
   }
   return list;
  }
  
  public ArrayList FindEvents(Media media)
  {
   ArrayList list = new ArrayList();
   if(media==null)
   {
    return list;
   }

   foreach(Track track in VegasInfo.Vegas.Project.Tracks)
   {
    // Skips video tracks when the media has no video, and audio tracks when it has no audio,
    // before searching each remaining track by path.
    if(!track.IsVideo() || media.HasVideo())
    {
     if(!track.IsAudio() || media.HasAudio())
     {
      list.AddRange(FindEvents(track, media.FilePath));
     }
    }
   }
   return list;
  }

  /// <summary>
  /// Events come grouped by track, in track order and then in each track's event order.
  /// </summary>
  public TrackEvent[] GetSelectedEvents()
  {
   ArrayList list = new ArrayList();
   foreach(Track track in VegasInfo.Vegas.Project.Tracks)
   {
    list.AddRange(GetSelectedEvents(track));
   }

   return (TrackEvent[])list.ToArray(typeof(TrackEvent));
  }
  
  public TrackEvent[] GetSelectedEvents(Track track)
  {
   ArrayList list = new ArrayList();
    foreach(TrackEvent tev in track.Events)
    {
     if(tev.Selected)
     {
      list.Add(tev);
     }
    }
   return (TrackEvent[])list.ToArray(typeof(TrackEvent));
  }

  public TrackEvent AddToTimeline(VideoTrack videoTrack, AudioTrack audioTrack, 
   Media media, Timecode start, Timecode length)
  {
   return AddToTimeline(videoTrack, audioTrack, media, start, length, new Timecode(0));
  }

  /// <summary>
  /// The video track is handled before the audio track. With both present, the return value is the
  /// audio event, and the video event is not returned.
  /// </summary>
  public TrackEvent AddToTimeline(VideoTrack videoTrack, AudioTrack audioTrack, 
   Media media, Timecode start, Timecode length, Timecode offset)
  {
   Tracer.Assert(media!=null, "Media can not be null");
   Tracer.Assert(start!=null, "Start can not be null");
   Tracer.Assert(length!=null, "Length can not be null");
   Tracer.Assert(offset!=null, "Offset can not be null");
   if(!media.IsValid())
   {
    Tracer.Warn("Error reading media file");
    return null;
   }
   ArrayList trackList = new ArrayList();
   if(videoTrack != null)
   {
    trackList.Add(videoTrack);
   }
   if(audioTrack != null)
   {
    trackList.Add(audioTrack);
   }                   

   TrackEvent currentEvent = null;
   foreach(Sony.Vegas.Track track in trackList)
   {
    if(track == null)
    {
     continue;
    }
    MediaStream stream = null;
    try
    {
     if(track.IsVideo())
     {
      // A track whose media type the media lacks is skipped, so a video-only file given both
      // tracks gets just one event.
      if(!media.HasVideo())
      {
       continue;
      }
      currentEvent = new VideoEvent(start, length);
      // Always uses the first stream of the matching type.
      stream = media.Streams.GetItemByMediaType(MediaType.Video, 0);
     }
     if(track.IsAudio())
     {
      if(!media.HasAudio())
      {
       continue;
      }
      currentEvent = new AudioEvent(start, length);
      stream = media.Streams.GetItemByMediaType(MediaType.Audio, 0);
     }
    }
    catch(Exception)
    {
     Tracer.Warn("Error reading media file");
     // Returns null on a stream read failure, but an event already added to the video track in an
     // earlier pass stays on the timeline.
     return null;
    }
    Tracer.Assert(currentEvent!=null, "Video track event should not be null");
    // The event is added to the track before its take is attached, and the offset is set only
    // after the take is on the event.
    track.Events.Add(currentEvent);
    Take take = new Take(
     stream, 
     true, 
     Path.GetFileNameWithoutExtension(media.FilePath)
     );
    currentEvent.Takes.Add(take);
    take.Offset = offset;
    Tracer.WriteLine("Added event: " + currentEvent.ActiveTake.Name);
    Tracer.WriteLine("To track: " + track.Name);
    Tracer.WriteLine("Start: " + start);
    Tracer.WriteLine("Length: " + length);
    Tracer.WriteLine("Offset: " + (offset==null?"null":offset.ToString()));
   }
   return currentEvent;
  }

  public Track NewTrack(int index, MediaType type, string name)
  {
   if(name==null)
   {
    name = "";
   }
   Track track=null;
   // Any type other than video or audio creates no track, adds nothing to the project, and returns
   // null.
   switch (type)
   {
    case MediaType.Video:
     track = new VideoTrack(index, name);
     break;
    case MediaType.Audio:
     track = new AudioTrack(index, name);
     break;
   }
   if(track != null)
   {
    VegasInfo.Vegas.Project.Tracks.Add(track);
   }
   return track;
  }

  public ArrayList FindEvents(Track track, Timecode start, Timecode length, bool selectedOnly)
  {
   Tracer.Entering();
   ArrayList arrayList = new ArrayList();
   Tracer.WriteLine("Time Range Start: " + start + " End: " + (start+length));
   foreach(TrackEvent tev in track.Events)
   {
    if(tev.Selected  || !selectedOnly)
    {
     //if not before and not after the range...
     if(!(tev.Start+tev.Length <= start) &&
      !(tev.Start >= start+length))
     {
      arrayList.Add(tev);
      Tracer.WriteLine("Adding eligible event: " +
       (tev.ActiveTake==null?"(none)":tev.ActiveTake.Name) +
       " Start: " + tev.Start + " End: " + (tev.Start+tev.Length)); 
     } 
    }
   }
   // Candidates are gathered first, so the splits below do not change track.Events while it is
   // being enumerated.
   ArrayList eventClips = new ArrayList();
   TrackEvent endEvent;
   foreach(TrackEvent tmpTev in arrayList)
   {
    // The split offset is relative to the event's start. For an event at 5–25 with a range of
    // 10–20, Split(5) returns a tail at 10–25, and Split(10) on that tail leaves a 10–20 piece to
    // return.
    endEvent = tmpTev.Split(start-tmpTev.Start);
    // When the split at the range start returns null, the original event is trimmed at the range
    // end instead and returned itself.
    if(endEvent == null)
    {
     //could not split at the start, just use the first one
     tmpTev.Split(((start+length) - tmpTev.Start));
     endEvent = tmpTev;
    }
    else
    {
     endEvent.Split(length);
    }
    eventClips.Add(endEvent);
    Tracer.WriteLine("Adding final event: " + 
     (endEvent.ActiveTake==null?"(none)":endEvent.ActiveTake.Name) +
     " Start: " + endEvent.Start + 
     " End: " + (endEvent.Start+endEvent.Length)); 
   }
   Tracer.Exiting();
   return eventClips;
  }
  
  public static string ReplaceInvalidFileChars(string fileName)
  {
   return ReplaceInvalidFileChars(fileName,'_');
  }
  
  /// <summary>
  /// Each character in a fixed list plus Path.InvalidPathChars is replaced. For example, "a:b?.avi"
  /// becomes "a_b_.avi". A character that appears in both lists is simply replaced twice with no
  /// further effect.
  /// </summary>
  public static string ReplaceInvalidFileChars(string fileName, char replacementChar)
  {
   char[] invalidFileNames = new char[]{':','*','?','/','\\'};
   char[] allInvalidChars = new char[invalidFileNames.Length + Path.InvalidPathChars.Length];
   invalidFileNames.CopyTo(allInvalidChars, 0);
   Path.InvalidPathChars.CopyTo(allInvalidChars, invalidFileNames.Length);
   StringBuilder sb = new StringBuilder(fileName);
   foreach(char c in allInvalidChars)
   {
    sb.Replace(c, replacementChar);
   }
   return sb.ToString();
  }
  /// <summary>
  /// Converts decibels to a linear amplitude ratio as 10^(dB/20). So 0 dB gives 1, 20 dB gives 10,
  /// and −6 dB gives about 0.501.
  /// </summary>
  public static double DbToLevel(double dB)
  {
   return Math.Pow(10, dB / 20);
  }
 }
}
