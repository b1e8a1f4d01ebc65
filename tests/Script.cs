using System;
using System.IO;
using System.Reflection;
using QuanoDor.SoltaDor;
using Sony.Vegas;
using Xunit;

// Windows Forms tests share one display
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the editor's part: one installed editor for the whole run (ProjectInfo keeps its
/// renderers), a new project and a script in a fresh folder for each test.
/// </summary>
static class Script
{
    public const string Avi = "Video for Windows (*.avi)";
    public const string Wav = "Wave (Microsoft) (*.wav)";
    public static readonly Vegas Editor = Install();
    public static string Folder;
    public static string File;

    static Vegas Install()
    {
        Vegas vegas = new Vegas();
        Renderer avi = new Renderer(Avi);
        avi.Templates.Add(new RenderTemplate("NTSC DV"));
        avi.Templates.Add(new RenderTemplate("PAL DV"));
        Renderer wav = new Renderer(Wav);
        wav.Templates.Add(new RenderTemplate("48,000 Hz, 16 Bit, Stereo, PCM"));
        vegas.Renderers.Add(avi);
        vegas.Renderers.Add(wav);
        PlugInNode cross = new PlugInNode("Cross", false);
        cross.Presets.Add(new EffectPreset("Soft"));
        cross.Presets.Add(new EffectPreset("Hard"));
        PlugInNode folder = new PlugInNode("More", true);
        folder.Add(new PlugInNode("Iris", false));
        vegas.Transitions.Add(cross);
        vegas.Transitions.Add(folder);
        return vegas;
    }

    /// <summary>What a script does first: a VegasInfo on the editor, with its own path</summary>
    public static void Start()
    {
        Editor.NewProject(false, false);
        Editor.SelectionStart = new Timecode(0);
        Editor.SelectionLength = new Timecode(0);
        Folder = Path.Combine(Path.GetTempPath(), "soltador-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Folder);
        File = Path.Combine(Folder, "script.cs");
        new VegasInfo(Editor, File);
    }

    public static string Touch(params string[] parts)
    {
        string path = Path.Combine(Folder, Path.Combine(parts));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        System.IO.File.WriteAllText(path, "x");
        return path;
    }

    /// <summary>Raises a control's own event through its protected On... method</summary>
    public static void Raise(object target, string method, EventArgs e)
    {
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
            null, new Type[] { e.GetType() }, null).Invoke(target, new object[] { e });
    }

    public static Timecode Ms(double milliseconds)
    {
        return new Timecode(milliseconds);
    }
}
