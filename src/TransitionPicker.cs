/*
 * Shows a borderless drop-down form whose tree lists a "Fade" entry followed by the transition
 * plug-ins, each of which expands to its preset names. Only a single selection is kept. Activation
 * parses the owning PopupBox's text into a Transition and selects the matching node. Deactivation
 * writes back "Fade" or "PlugIn<Preset>", but only when a valid node is selected. Presets load
 * lazily, replacing a "Dummy" child on the first expand.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using QuanoDor.Controls.Diags;

namespace QuanoDor.SoltaDor
{
  public class TransitionPicker : System.Windows.Forms.Form
  {
    /// <summary>
    /// This is both the text of the first tree node and the popup value meaning the default
    /// transition; that node has no Tag and no children.
    /// </summary>
    private const string FADE = "Fade";

    /// <summary>
    /// Holds a plug-in name and a preset name; both default to empty strings, never null.
    /// </summary>
    public class Transition
    {
      public bool IsDefault {
        // It is true for "Fade" and for an empty plug-in, which is what ParseText returns for
        // empty or malformed text.
        get { return (plugIn == FADE || plugIn == string.Empty); }
      }

      public string PlugIn {
        get { return plugIn; }
				set { plugIn = value; }
			}

      public string Preset {
        get { return preset; }
				set { preset = value; }
			}

			private string plugIn = string.Empty;
			private string preset = string.Empty;

      public Transition() {
      }

      public Transition(string plugIn, string preset) {
        this.plugIn = plugIn;
        this.preset = preset;
      }
		}

    #region Constructor, Dispose

		private System.ComponentModel.Container components = null;
    private TreeView treeView;

    private QuanoDor.Controls.PopupBox popupBox = null;

		public TransitionPicker(Control control) {
			InitializeComponent();
			
			if(control is QuanoDor.Controls.PopupBox) {
				popupBox = (QuanoDor.Controls.PopupBox)control;
      }
    }

    public TreeView PopupTree {
      get { return treeView; }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }

      base.Dispose(disposing);
    }
    #endregion

    #region Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      this.treeView = new System.Windows.Forms.TreeView();
      this.SuspendLayout();
      // 
      // treeView
      // 
      this.treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeView.ImageIndex = -1;
      this.treeView.Location = new System.Drawing.Point(0, 0);
      this.treeView.Name = "treeView";
      this.treeView.SelectedImageIndex = -1;
      this.treeView.Size = new System.Drawing.Size(292, 266);
      this.treeView.TabIndex = 0;
      this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
      this.treeView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyUp);
      this.treeView.DoubleClick += new System.EventHandler(this.treeView_DoubleClick);
      this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
      this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
      // 
      // RenderPicker
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(292, 266);
      this.Controls.Add(this.treeView);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "RenderPicker";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "PopupBoxList";
      this.ResumeLayout(false);

    }
    #endregion

    #region Transitions

    protected override void OnLoad(EventArgs e) {
      Tracer.Entering();

      AddTransitions();
      treeView.SelectedNode = null;

      base.OnLoad(e);

      if(popupBox != null)
        Width = popupBox.Width;
      Tracer.Exiting();
    }

    private void AddTransitions() {
      Tracer.Entering();

      treeView.Nodes.Clear();

      VegasPlugInNode[] plugInNodes = VegasPlugInNode.GetPlugIns(VegasInfo.Vegas.Transitions);

      // Fade is added before the plug-ins, so it is always the first root node.
      treeView.Nodes.Add(FADE);

      TreeNode tn;

      foreach(VegasPlugInNode node in plugInNodes) {
        tn = new TreeNode(node.ToString());
        tn.Tag = node;
        treeView.Nodes.Add(tn);

        tn.Nodes.Add(new TreeNode("Dummy"));
      }

      Tracer.Exiting();
    }

    /// <summary>
    /// Reads the preset names from the plug-in in the node's Tag and replaces the placeholder with
    /// one untagged child per name.
    /// </summary>
    private void AddPresets(TreeNode transitionNode) {
      if(transitionNode.Text == FADE) return;

      string[] presetNames = ((VegasPlugInNode)transitionNode.Tag).GetPresets();
      treeView.BeginUpdate();

      // Nodes[0] is read here without a count check; BeforeExpand only calls this method when a
      // first child exists.
      if(transitionNode.Nodes[0].Text == "Dummy")
        transitionNode.Nodes.RemoveAt(0);

      TreeNode tn;

      foreach(string n in presetNames) { 
        tn = new TreeNode(n);

        transitionNode.Nodes.Add(tn);
      }

      transitionNode.Expand();
      treeView.EndUpdate();
    }

    private void treeView_AfterSelect(object sender, TreeViewEventArgs e) {
      e.Node.Expand();
    }

    private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
      Tracer.Entering();

      // The Fade node and the preset nodes have no VegasPlugInNode Tag, so only plug-in nodes
      // whose presets have not been loaded yet pass.
      if(e.Node != null && e.Node.Tag is VegasPlugInNode && e.Node.Nodes[0].Text == "Dummy") {
        AddPresets(e.Node);
      }

      Tracer.Exiting();
    }

    #endregion

    #region Show/Hide

    /// <summary>
    /// Selects the Fade node or the matching preset and collapses every other root. If the preset
    /// is not found, the selection is left unchanged.
    /// </summary>
    private void SelectNode(Transition transition) {
      Tracer.Entering();

      foreach(TreeNode tn in treeView.Nodes) {
        if(tn.Text == transition.PlugIn) {
          if(tn.Text == FADE) {
            treeView.SelectedNode = tn;
            continue;
          }

          // Expanding this node loads its presets through BeforeExpand, so the loop below can find
          // the preset.
          tn.Expand();

          foreach(TreeNode ttn in tn.Nodes) {
            if(ttn.Text == transition.Preset) {
              treeView.SelectedNode = ttn;
              break;
            }
          }
        } else {
          tn.Collapse();
        }
      }

      Tracer.Exiting();
    }

    protected override void OnActivated(EventArgs e) {
      Tracer.Entering();

      base.OnActivated(e);

			if(popupBox != null) {
				Height = (popupBox.MaxDropDownItems * treeView.ItemHeight) + 2;

				Transition transition = ParseText(popupBox.Text);
        SelectNode(transition);
			}

      Tracer.Exiting();
    }

    protected override void OnDeactivate(EventArgs e) {
      Tracer.Entering();

			if(popupBox != null) {
        string value = SelectedTransition();
        // A null result means no usable node is selected, so the existing popup text is kept
        // unchanged.
        if(value != null)
				  popupBox.Text = value;
      }

      base.OnDeactivate(e);

      Visible = false;

      Tracer.Exiting();
    }
    #endregion

    #region Format

    /// <summary>
    /// A selected preset gives "PlugIn&lt;Preset&gt;" built from its parent's text. A selected
    /// plug-in node has no parent and returns null, as does an empty selection.
    /// </summary>
    private string SelectedTransition() {
      if(treeView.SelectedNode == null) return null;

      string plugInValue = treeView.SelectedNode.Text;

      if(plugInValue == FADE) return plugInValue;

      if(treeView.SelectedNode.Parent != null) {
        return FormatTransition(treeView.SelectedNode.Parent.Text, plugInValue);
      }

      return null;
    }
    #endregion

    private void treeView_KeyUp(object sender, KeyEventArgs e) {
      if(e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape) {
        Visible = false;
      }
    }

    private void treeView_KeyDown(object sender, KeyEventArgs e) {
      // With Alt held, Up or Down closes the form, and Handled stops the tree from also moving the
      // selection.
      if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
        if(e.Alt) {
          e.Handled = true;
          Visible = false;
        }
      }
    }

    private void treeView_DoubleClick(object sender, EventArgs e) {
      if(treeView.SelectedNode == null) return;

      // A double-click closes the form only on Fade or on a preset; on a plug-in node it leaves
      // the form open.
      if(treeView.SelectedNode.Text == FADE || treeView.SelectedNode.Parent != null) {
        Visible = false;
      }
    }

    #region Static

    /// <summary>
    /// "Wipe&lt;Soft&gt;" becomes "Wipe&lt;Soft" after trimming and splits into ("Wipe","Soft").
    /// Any count of parts other than two, such as "a&lt;b&lt;c&gt;" or "Wipe", gives an empty
    /// Transition.
    /// </summary>
    public static Transition ParseText(string text) {
      if(text == null || text == string.Empty)
        return new Transition();

      if(text == FADE)
        return new Transition(FADE, string.Empty);

      string[] names = text.TrimEnd(new char[] {'>', ' '}).Split(new char[] {'<'});

      if(names.Length != 2) 
        return new Transition();

      return new Transition(names[0].Trim(), names[1].Trim());
    }

    /// <summary>
    /// The order here is plug-in then preset, which is the reverse of FormatRenderer's
    /// template-then-renderer order.
    /// </summary>
    public static string FormatTransition(string plugIn, string preset) {
      return plugIn + "<" + preset + ">";
    }
    #endregion
  }
}
