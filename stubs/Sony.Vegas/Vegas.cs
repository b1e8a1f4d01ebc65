// Stand-in for the Sony Vegas editor's scripting API (namespace Sony.Vegas), written from what
// src/ calls. The editor cannot run here: this keeps one project in memory so the scripts' code
// can run. It reads no .veg content and renders nothing.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;

namespace Sony.Vegas
{
    /// <summary>
    /// The host object handed to a script. The last one made is the editor that new Media and
    /// Timecode frame counts refer to.
    /// </summary>
    public class Vegas
    {
        internal static Vegas Current;

        public Vegas()
        {
            Project = new Project();
            Renderers = new Collection<Renderer>();
            Transitions = new PlugInNode("Transitions", true);
            SelectionStart = new Timecode();
            SelectionLength = new Timecode();
            Current = this;
        }

        public Project Project { get; private set; }
        /// <summary>Filled by the caller, as an installation would be.</summary>
        public Collection<Renderer> Renderers { get; private set; }
        /// <summary>Root of the transition plug-ins the caller installs.</summary>
        public PlugInNode Transitions { get; private set; }
        public Timecode SelectionStart { get; set; }
        public Timecode SelectionLength { get; set; }

        public void NewProject(bool promptSave, bool showDialogs)
        {
            Project = new Project();
        }

        /// <summary>The project becomes an empty one named after the file; its content is not read.</summary>
        public bool OpenProject(string path)
        {
            if (!File.Exists(path))
                return false;
            Project = new Project();
            Project.FilePath = path;
            return true;
        }

        public bool SaveProject()
        {
            if (Project.FilePath == null)
                return false;
            File.WriteAllText(Project.FilePath, String.Empty);
            Project.IsModified = false;
            return true;
        }

        public void UpdateUI()
        {
        }
    }

    public class Project
    {
        internal Project()
        {
            MediaPool = new MediaPool();
            Tracks = new Tracks();
            Markers = new Markers();
            Regions = new Markers();
            CDIndices = new Markers();
            CDTracks = new Markers();
            CommandMarkers = new Markers();
            Groups = new ArrayList();
            Video = new ProjectVideo();
            Ruler = new ProjectRuler();
        }

        public string FilePath { get; internal set; }
        public bool IsModified { get; internal set; }
        public MediaPool MediaPool { get; private set; }
        public Tracks Tracks { get; private set; }
        public Markers Markers { get; private set; }
        public Markers Regions { get; private set; }
        public Markers CDIndices { get; private set; }
        public Markers CDTracks { get; private set; }
        public Markers CommandMarkers { get; private set; }
        public ArrayList Groups { get; private set; }
        public ProjectVideo Video { get; private set; }
        public ProjectRuler Ruler { get; private set; }
    }

    public class ProjectVideo
    {
        public ProjectVideo()
        {
            FrameRate = 29.97;
        }

        public double FrameRate { get; set; }
    }

    public class ProjectRuler
    {
        public ProjectRuler()
        {
            Format = RulerFormat.Time;
        }

        public RulerFormat Format { get; set; }
    }

    /// <summary>Something a project holds: valid while it is in one of the project's lists.</summary>
    public abstract class ProjectItem
    {
        internal bool InProject;

        public bool IsValid()
        {
            return InProject;
        }
    }

    /// <summary>A list of the current project: adding or removing marks the project modified.</summary>
    public class ProjectList<T> : Collection<T>
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Changed(item, true);
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            Changed(item, false);
        }

        void Changed(T item, bool added)
        {
            ProjectItem member = item as ProjectItem;
            if (member != null)
                member.InProject = added;
            if (Vegas.Current != null)
                Vegas.Current.Project.IsModified = true;
        }
    }

    public class Renderer
    {
        readonly string name;

        public Renderer(string name)
        {
            this.name = name;
            Templates = new Collection<RenderTemplate>();
        }

        public Collection<RenderTemplate> Templates { get; private set; }

        public override string ToString()
        {
            return name;
        }
    }

    public class RenderTemplate
    {
        public RenderTemplate(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>A plug-in, or a folder of them; enumerates its children.</summary>
    public class PlugInNode : Collection<PlugInNode>
    {
        public PlugInNode(string name, bool isContainer)
        {
            Name = name;
            IsContainer = isContainer;
            Presets = new Collection<EffectPreset>();
        }

        public string Name { get; private set; }
        public bool IsContainer { get; private set; }
        public Collection<EffectPreset> Presets { get; private set; }

        public PlugInNode GetChildByName(string name)
        {
            foreach (PlugInNode child in this)
                if (child.Name == name)
                    return child;
            return null;
        }
    }

    public class EffectPreset
    {
        public EffectPreset(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
