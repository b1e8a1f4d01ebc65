/*
 * Checks the picker controls against the editor that Script.Start sets up. RenderPicker and
 * TransitionPicker read a box's Template<Renderer> or PlugIn<Preset> text into a tree when
 * activated, and write the chosen nodes back when deactivated. TimecodePicker shows, steps, parses
 * and scrubs a Timecode in the selected ruler format. Script.Raise calls the controls' protected
 * On... handlers by name, so no real input is needed. The static parse and format helpers are
 * tested apart from the forms.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using QuanoDor.Controls;
using QuanoDor.SoltaDor;
using Sony.Vegas;
using Xunit;

public class PickerTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so Script.Start runs before every one of them.
    /// </summary>
    public PickerTests()
    {
        Script.Start();
    }

    /// <summary>
    /// Collects the captions of one tree level in order, so a whole level can be checked with one
    /// Assert.Equal.
    /// </summary>
    static string[] Texts(TreeNodeCollection nodes)
    {
        string[] texts = new string[nodes.Count];
        for (int i = 0; i < texts.Length; i++)
            texts[i] = nodes[i].Text;
        return texts;
    }

    [Fact]
    public void RenderPickerChecksTheBoxTemplatesAndWritesTheChoiceBack()
    {
        PopupBox box = new PopupBox();
        // Two renders in Template<Renderer> form; the second names a renderer the tree does not
        // list, and it is dropped when the choice is written back.
        box.Text = "PAL DV<" + Script.Avi + ">|HD<Gone>";
        using (RenderPicker picker = new RenderPicker(box))
        {
            picker.Show();
            // Activation builds the tree from the box text: Avi and its second template come up
            // checked, its first template does not.
            Script.Raise(picker, "OnActivated", EventArgs.Empty);
            TreeNode avi = picker.PopupTree.Nodes[0];
            Assert.Equal(new string[] { Script.Avi, Script.Wav }, Texts(picker.PopupTree.Nodes));
            Assert.Equal(new bool[] { true, false, true }, new bool[] { avi.Checked, avi.Nodes[0].Checked, avi.Nodes[1].Checked });

            avi.Nodes[0].Checked = true;
            Script.Raise(picker, "OnDeactivate", EventArgs.Empty);

            // The written text follows tree order, not the old text: the newly checked NTSC DV
            // comes ahead of PAL DV, and HD<Gone> is gone.
            Assert.Equal("NTSC DV<" + Script.Avi + ">|PAL DV<" + Script.Avi + ">", box.Text);

            Collection<RenderTemplate> wav = Script.Editor.Renderers[1].Templates;
            RenderTemplate pcm = wav[0];
            // With Wav's templates emptied, a box naming its PCM template must leave that renderer
            // with no child nodes, even after a second activation rebuilds the tree.
            wav.Clear();
            box.Text = "PCM<" + Script.Wav + ">";
            try
            {
                Script.Raise(picker, "OnActivated", EventArgs.Empty);
                Script.Raise(picker, "OnActivated", EventArgs.Empty);
                Assert.Empty(picker.PopupTree.Nodes[1].Nodes);
            }
            finally
            {
                // Puts the template back even when an assertion fails, so later code reading
                // Script.Editor finds it again.
                wav.Add(pcm);
            }
        }
        // A plain TextBox in place of a PopupBox: showing and activating the picker must still
        // work.
        using (RenderPicker bare = new RenderPicker(new TextBox()))
        {
            bare.Show();
            Assert.True(bare.Visible);
            Script.Raise(bare, "OnActivated", EventArgs.Empty);
        }
    }

    [Fact]
    public void RendererIsCheckedExactlyWhileOneOfItsTemplatesIs()
    {
        PopupBox box = new PopupBox();
        using (RenderPicker picker = new RenderPicker(box))
        {
            picker.Show();
            TreeNode avi = picker.PopupTree.Nodes[0];
            TreeNode wav = picker.PopupTree.Nodes[1];
            // Before it is expanded, a renderer holds a single Dummy child; Expand puts its real
            // templates in its place.
            Assert.Equal(new string[] { "Dummy" }, Texts(wav.Nodes));
            wav.Expand();
            Assert.Equal(new string[] { "48,000 Hz, 16 Bit, Stereo, PCM" }, Texts(wav.Nodes));

            // A renderer's check box follows its templates only: checking Wav by hand does not
            // stick while none of its templates is checked.
            wav.Checked = true;
            Assert.False(wav.Checked);

            avi.Expand();
            avi.Nodes[0].Checked = true;
            avi.Nodes[1].Checked = true;
            // Avi stays checked while its second template is; unchecking Avi then clears both
            // templates, and unchecking its only checked template unchecks Avi.
            avi.Nodes[0].Checked = false;
            Assert.True(avi.Checked);
            avi.Nodes[0].Checked = true;
            avi.Checked = false;
            Assert.False(avi.Nodes[0].Checked || avi.Nodes[1].Checked);
            avi.Nodes[1].Checked = true;
            avi.Nodes[1].Checked = false;
            Assert.False(avi.Checked);
        }
    }

    [Fact]
    public void RenderTextIsParsedLeniently()
    {
        Assert.Empty(RenderPicker.ParseText(null));
        // " bad " has no <...> part and is skipped; spaces around the parts are trimmed, so " HD
        // <MP4> " gives template HD and renderer MP4.
        ArrayList renders = RenderPicker.ParseText("a<b>| bad | HD <MP4> ");
        Assert.Equal(2, renders.Count);
        RenderPicker.Render hd = (RenderPicker.Render)renders[1];
        Assert.Equal(new string[] { "HD", "MP4" }, new string[] { hd.Template, hd.Renderer });
        Assert.Equal("b", RenderPicker.ParseFirstText("a<b>|c<d>").Renderer);
        // Even for empty text, ParseFirstText returns a Render rather than null.
        Assert.Equal("", RenderPicker.ParseFirstText("").Template);
        // FormatRenderer takes the renderer first but writes the template first.
        Assert.Equal("HD<MP4>", RenderPicker.FormatRenderer("MP4", "HD"));
    }

    [Fact]
    public void TransitionPickerSelectsFromAndWritesTheBoxText()
    {
        PopupBox box = new PopupBox();
        // Plug-in Cross with preset Hard: activation selects the Hard node under Cross.
        box.Text = "Cross<Hard>";
        using (TransitionPicker picker = new TransitionPicker(box))
        {
            picker.Show();
            Script.Raise(picker, "OnActivated", EventArgs.Empty);
            TreeView tree = picker.PopupTree;
            Assert.Equal(new string[] { "Fade", "Cross" }, Texts(tree.Nodes));
            Assert.Equal("Hard", tree.SelectedNode.Text);

            tree.SelectedNode = tree.Nodes[1].Nodes[0];
            Script.Raise(picker, "OnDeactivate", EventArgs.Empty);
            Assert.Equal("Cross<Soft>", box.Text);

            // A plug-in that has presets, selected without one, leaves the text as it was; Fade,
            // selected next, is written as its bare name.
            tree.SelectedNode = tree.Nodes[1];
            Script.Raise(picker, "OnDeactivate", EventArgs.Empty);
            Assert.Equal("Cross<Soft>", box.Text);

            tree.SelectedNode = tree.Nodes[0];
            Script.Raise(picker, "OnDeactivate", EventArgs.Empty);
            Assert.Equal("Fade", box.Text);
        }
        using (TransitionPicker bare = new TransitionPicker(new TextBox()))
        {
            bare.Show();
            Assert.True(bare.Visible);
            Script.Raise(bare, "OnActivated", EventArgs.Empty);
        }
    }

    [Fact]
    public void TransitionTextFallsBackToTheDefault()
    {
        Assert.True(TransitionPicker.ParseText("Fade").IsDefault);
        // A second "<" makes the text unreadable, so it falls back to the default, as plain "Fade"
        // does.
        Assert.True(TransitionPicker.ParseText("a<b<c>").IsDefault);
        TransitionPicker.Transition blur = TransitionPicker.ParseText(" Blur <Soft> ");
        Assert.Equal(new string[] { "Blur", "Soft" }, new string[] { blur.PlugIn, blur.Preset });
        Assert.False(blur.IsDefault);
        Assert.Equal("Blur<Soft>", TransitionPicker.FormatTransition("Blur", "Soft"));
    }

    [Fact]
    public void TimecodePickerShowsTheTimecodeInTheChosenFormat()
    {
        // The picker starts in the project's ruler format, Seconds here.
        VegasInfo.Vegas.Project.Ruler.Format = RulerFormat.Seconds;
        using (Form form = new Form())
        {
            TimecodePicker picker = new TimecodePicker();
            form.Controls.Add(picker);
            form.Show();
            int changes = 0;
            picker.TimecodeChanged += delegate { changes++; };

            // The list holds every RulerFormat except Unknown, in enum order.
            Assert.Equal(new object[] { "Samples", "Time", "Seconds", "AbsoluteFrames" }, new ArrayList(picker.Items).ToArray());
            Assert.Equal("Seconds", picker.SelectedItem);
            picker.Timecode = new Timecode(1500);
            Assert.Equal("1.500", picker.Text);
            picker.SelectedRulerFormat = RulerFormat.Time;
            Assert.Equal("00:00:01.500", picker.Text);

            PopupBox box = (PopupBox)picker.Controls[0];
            // Alt+Down on the box's inner control opens the format list as a new form, the last
            // one in Application.OpenForms.
            Script.Raise(box.Controls[0], "OnKeyDown", new KeyEventArgs(Keys.Down | Keys.Alt));
            Form list = Application.OpenForms[Application.OpenForms.Count - 1];
            ListBox formats = (ListBox)list.Controls[0];
            Assert.True(list.Visible);
            formats.SelectedIndex = 3;
            Script.Raise(formats, "OnClick", EventArgs.Empty);

            Assert.False(list.Visible);
            Assert.Equal(RulerFormat.AbsoluteFrames, picker.SelectedRulerFormat);
            // 1500 ms is 45 frames: 1.5 × 29.97 = 44.955 rounds to 45, and 1.5 × 30 also gives 45.
            Assert.Equal("45", picker.Text);
            Assert.Equal(2, changes);
            // Picking the same format again leaves the text at 45.
            Script.Raise(box.Controls[0], "OnKeyDown", new KeyEventArgs(Keys.Down | Keys.Alt));
            Script.Raise(formats, "OnClick", EventArgs.Empty);
            Assert.Equal("45", picker.Text);
        }
    }

    [Fact]
    public void TimecodePickerStepsAndClampsWithKeys()
    {
        TimecodePicker picker = new TimecodePicker();
        PopupBox box = (PopupBox)picker.Controls[0];
        // Up adds 1 frame, Shift+Up adds 10, Control+Up adds 30 and Down takes 1 away, so the
        // count goes 0, 1, 11, 41, 40.
        Keys[] steps = { Keys.Up, Keys.Up | Keys.Shift, Keys.Up | Keys.Control, Keys.Down };
        long[] frames = { 1, 11, 41, 40 };
        for (int i = 0; i < steps.Length; i++)
        {
            Script.Raise(box, "OnKeyDown", new KeyEventArgs(steps[i]));
            Assert.Equal(frames[i], picker.Timecode.FrameCount);
        }

        // Without AllowNegativeValue, a negative time is clamped to 0 frames, and Down at 0 stays
        // at 0.
        picker.Timecode = new Timecode(-100);
        Assert.Equal(0, picker.Timecode.FrameCount);
        Script.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Down));
        Assert.Equal(0, picker.Timecode.FrameCount);
        picker.AllowNegativeValue = true;
        Script.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Down));
        Assert.Equal(-1, picker.Timecode.FrameCount);

        // A read-only picker ignores the step keys.
        picker.ReadOnly = true;
        Script.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Up));
        Assert.Equal(-1, picker.Timecode.FrameCount);
    }

    [Fact]
    public void TypedTimecodeIsFilteredAndParsedOnValidation()
    {
        using (Form form = new Form())
        {
            TimecodePicker picker = new TimecodePicker();
            form.Controls.Add(picker);
            PopupBox box = (PopupBox)picker.Controls[0];
            int changes = 0;
            picker.TimecodeChanged += delegate { changes++; };

            KeyPressEventArgs letter = new KeyPressEventArgs('x');
            KeyPressEventArgs colon = new KeyPressEventArgs(':');
            // A letter is refused by marking the key press handled; ":" passes in the starting
            // format but is refused in Samples.
            Script.Raise(box, "OnKeyPress", letter);
            Script.Raise(box, "OnKeyPress", colon);
            Assert.Equal(new bool[] { true, false }, new bool[] { letter.Handled, colon.Handled });
            picker.SelectedRulerFormat = RulerFormat.Samples;
            colon = new KeyPressEventArgs(':');
            Script.Raise(box, "OnKeyPress", colon);
            Assert.True(colon.Handled);

            picker.SelectedRulerFormat = RulerFormat.Time;
            // Validation reads the typed text: 1 minute and 2.5 seconds give 60000 + 2500 = 62500
            // ms, and a second validation of the same text raises no further TimecodeChanged.
            Type(picker, "00:01:02.500");
            Assert.True(picker.ValidateChildren());
            Assert.Equal(62500, picker.Timecode.ToMilliseconds());
            Assert.True(picker.ValidateChildren());
            Assert.Equal(1, changes);

            // Four colon-separated parts are more than hours:minutes:seconds, so validation fails
            // and the last good time stays.
            Type(picker, "1:2:3:4");
            Assert.False(picker.ValidateChildren());
            Assert.Equal(62500, picker.Timecode.ToMilliseconds());
        }
    }

    static void Type(TimecodePicker picker, string text)
    {
        // Selects the whole text and replaces it, as typing over a selection would.
        picker.SelectionStart = 0;
        picker.SelectionLength = picker.Text.Length;
        picker.SelectedText = text;
    }

    [Fact]
    public void ScrubLabelDragsTheTimecode()
    {
        TimecodePicker picker = new TimecodePicker();
        Label label = new Label();
        picker.ScrubLabel = label;

        // Pressed at x 10 and dragged to 15, the time moves by the 5 pixels to 5 frames; a move
        // with no button held changes nothing.
        Script.Raise(label, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 0, 0));
        Script.Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 15, 0, 0));
        Script.Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 40, 0, 0));
        Assert.Equal(5, picker.Timecode.FrameCount);

        // A disabled picker ignores the drag; once re-enabled, a new press at 60 and a move to 62
        // add 2 frames to the 5.
        picker.Enabled = false;
        Script.Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, 0, 0));
        Assert.Equal(5, picker.Timecode.FrameCount);
        picker.Enabled = true;
        Script.Raise(label, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 60, 0, 0));
        Script.Raise(label, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 62, 0, 0));
        Assert.Equal(7, picker.Timecode.FrameCount);
    }
}
