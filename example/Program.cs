// Example host: plays the editor's part on the Sony.Vegas stand-in, then does what a script would:
// pick render templates, a leader transition and its length, and queue render jobs.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using QuanoDor.Controls;
using QuanoDor.SoltaDor;
using Sony.Vegas;

static class Program
{
    /// <summary>
    /// Windows Forms needs a single-threaded apartment for the clipboard, drag and drop and common
    /// dialogs.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        // A jobs file and at least one source are required.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Example.exe JOBS_FILE SOURCE...   (sources may hold * and ?)");
            return;
        }

        // What an installed editor holds
        Vegas vegas = new Vegas();
        Renderer avi = new Renderer("Video for Windows (*.avi)");
        avi.Templates.Add(new RenderTemplate("NTSC DV"));
        avi.Templates.Add(new RenderTemplate("PAL DV"));
        Renderer wav = new Renderer("Wave (Microsoft) (*.wav)");
        wav.Templates.Add(new RenderTemplate("48,000 Hz, 16 Bit, Stereo, PCM"));
        vegas.Renderers.Add(avi);
        vegas.Renderers.Add(wav);
        foreach (string name in new string[] { "Cross Dissolve", "Iris", "Push" })
        {
            PlugInNode plugIn = new PlugInNode(name, false);
            plugIn.Presets.Add(new EffectPreset("Default"));
            plugIn.Presets.Add(new EffectPreset("Slow"));
            vegas.Transitions.Add(plugIn);
        }

        // What a script does first
        string scriptFile = Application.ExecutablePath;
        new VegasInfo(vegas, scriptFile);
        VegasTrace.VegasFileListener(scriptFile);
        VegasLog log = new VegasLog(scriptFile);
        JobQueue queue = new JobQueue(Path.GetFullPath(args[0]));
        // All sources travel as one string, e.g. args "jobs.xml", "a.avi", "b*.avi" give
        // "a.avi|b*.avi".
        string sources = String.Join("|", args, 1, args.Length - 1);

        Form form = new Form();
        form.Text = "Render queue";
        form.ClientSize = new Size(430, 320);
        Label scrub = AddLabel(form, "Leader (drag)", 10);
        TimecodePicker leader = new TimecodePicker();
        leader.Bounds = new Rectangle(110, 10, 150, 20);
        leader.ScrubLabel = scrub;
        PopupBox transitionBox = new PopupBox();
        transitionBox.Bounds = new Rectangle(110, 40, 310, 20);
        TransitionPicker transitionPicker = new TransitionPicker(transitionBox);
        // The box holds no Items, so PopupBox only raises DropDown, and this handler shows the
        // picker in place of a list.
        transitionBox.DropDown += delegate { ShowUnder(transitionPicker, transitionBox); };
        AddLabel(form, "Transition", 40);
        PopupBox renderBox = new PopupBox();
        renderBox.Bounds = new Rectangle(110, 70, 310, 20);
        RenderPicker renderPicker = new RenderPicker(renderBox);
        renderBox.DropDown += delegate { ShowUnder(renderPicker, renderBox); };
        AddLabel(form, "Templates", 70);
        Button add = new Button();
        add.Text = "Queue";
        add.Location = new Point(10, 100);
        ListBox jobs = new ListBox();
        jobs.Bounds = new Rectangle(10, 130, 410, 180);
        form.Controls.AddRange(new Control[] { leader, transitionBox, renderBox, add, jobs });

        // The list is rebuilt from the whole table on every change, so it always shows the queue
        // in table order.
        queue.QueueChanged += delegate
        {
            jobs.Items.Clear();
            foreach (JobsDataSet.JobsRow job in queue.JobsDataSet.Jobs.Rows)
                jobs.Items.Add(Path.GetFileName(job.Source) + "   " + RenderPicker.FormatRenderer(job.Renderer, job.Template) + "   " + job.Leader);
        };
        add.Click += delegate
        {
            // The leader is the transition name and the length in seconds, e.g. "Iris | 2.000".
            string leaderText = transitionBox.Text + " | " + leader.Timecode.ToString(RulerFormat.Seconds);
            queue.AddJobPresetToQueue(sources, false, "", "Replace", renderBox.Text, "", leaderText, "", "", false, false);
            log.WriteLine("Queue holds " + queue.QueueLength + " jobs");
        };
        Application.Run(form);
    }

    static Label AddLabel(Form form, string text, int top)
    {
        Label label = new Label();
        label.Text = text;
        label.Bounds = new Rectangle(10, top + 3, 95, 17);
        form.Controls.Add(label);
        return label;
    }

    static void ShowUnder(Form picker, Control box)
    {
        // Puts the picker's top-left corner at the box's bottom-left corner in screen coordinates,
        // as PopupBox places its own list.
        picker.Location = box.PointToScreen(new Point(0, box.Height));
        picker.Show();
        picker.Activate();
    }
}
