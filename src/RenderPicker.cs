/*
 * Shows a borderless drop-down form whose tree lists the project's renderers as top-level nodes,
 * each with checkable template children, so that several renderer/template pairs can be chosen at
 * once. When it is activated, it parses the owning PopupBox's text into Render pairs and checks
 * the matching nodes. When it is deactivated, it writes the checked pairs back as
 * "Template<Renderer>" entries joined by '|'. Templates load lazily: each renderer node gets a
 * "Dummy" child, and BeforeExpand replaces that child with the real templates. The static parse
 * and format helpers work without a form instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using QuanoDor.Controls.Diags;

namespace QuanoDor.SoltaDor {
  public class RenderPicker : Form {
    /// <summary>
    /// Holds one renderer-name/template-name pair as stored in the popup text; the parameterless
    /// constructor leaves both null.
    /// </summary>
    public class Render {
      private string renderer = null;
      private string template = null;

      public string Renderer {
        get { return renderer; }
        set { renderer = value; }
      }

      public string Template {
        get { return template; }
        set { template = value; }
      }

      public Render() {
      }

      public Render(string renderer, string template) {
				this.renderer = renderer;
				this.template = template;
			}
		}

    #region Constructor, Dispose

		private System.ComponentModel.Container components = null;
    private TreeView treeView;

    private QuanoDor.Controls.PopupBox popupBox = null;

		/// <summary>
		/// Only a PopupBox is kept, so with any other control the form neither resizes nor reads or
		/// writes text.
		/// </summary>
		public RenderPicker(Control control) {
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
      this.treeView.CheckBoxes = true;
      this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.treeView.ImageIndex = -1;
      this.treeView.Location = new System.Drawing.Point(0, 0);
      this.treeView.Name = "treeView";
      this.treeView.SelectedImageIndex = -1;
      this.treeView.Size = new System.Drawing.Size(292, 266);
      this.treeView.TabIndex = 0;
      this.treeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeView_KeyDown);
      this.treeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterCheck);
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

    #region Render

    protected override void OnLoad(EventArgs e) {
      Tracer.Entering();

      AddRenderers();
      // Nothing is preselected here, because selecting a node raises AfterSelect, which expands
      // that node.
      treeView.SelectedNode = null;

      base.OnLoad(e);

      if(popupBox != null)
        Width = popupBox.Width;
      Tracer.Exiting();
    }

    private void AddRenderers() {
      Tracer.Entering();

      treeView.Nodes.Clear();

      Sony.Vegas.Renderer[] rs = VegasInfo.ProjectInfo.GetRenderers();

      TreeNode tn;

      foreach(Sony.Vegas.Renderer r in rs) {
        tn = new TreeNode(r.ToString());
        tn.Tag = r;
        treeView.Nodes.Add(tn);

        // The placeholder gives the node an expand button before its templates are fetched, and it
        // is the marker that BeforeExpand and AddTemplates check.
        tn.Nodes.Add(new TreeNode("Dummy"));
      }

      Tracer.Exiting();
    }

    /// <summary>
    /// Fetches the templates for the renderer stored in the node's Tag, swaps out the placeholder,
    /// and adds one child per template with the template object as its Tag.
    /// </summary>
    private void AddTemplates(TreeNode rendererNode) {
      object[] templates = VegasInfo.ProjectInfo.GetTemplates((Sony.Vegas.Renderer)rendererNode.Tag);
      treeView.BeginUpdate();

      if(rendererNode.Nodes.Count > 0 && rendererNode.Nodes[0].Text == "Dummy")
        rendererNode.Nodes.RemoveAt(0);

      TreeNode tn;

      foreach(VegasTemplate vt in templates) {
        tn = new TreeNode(vt.ToString());
        tn.Tag = vt;

        rendererNode.Nodes.Add(tn);
      }

      // This raises BeforeExpand again, but the placeholder is already gone, so the guard there
      // does not reload.
      rendererNode.Expand();
      treeView.EndUpdate();
    }

    private void treeView_AfterSelect(object sender, TreeViewEventArgs e) {
      e.Node.Expand();
    }

    private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e) {
      Tracer.Entering();

      // Template nodes carry a template Tag rather than a Renderer, so only unloaded renderer
      // nodes pass; the Tag check also keeps Nodes[0] from being read on a childless node.
      if(e.Node != null && e.Node.Tag is Sony.Vegas.Renderer && e.Node.Nodes[0].Text == "Dummy") {
        AddTemplates(e.Node);
      }

      Tracer.Exiting();
    }

    #endregion

    #region Check mechanism

    /// <summary>
    /// Setting Checked inside the handler raises AfterCheck again; this flag makes those nested
    /// calls return at once.
    /// </summary>
    private bool ignoreAfterCheck = false;

    /// <summary>
    /// A renderer's check mirrors its templates, so a renderer is checked exactly when at least one
    /// of its children is.
    /// </summary>
    private void treeView_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e) {
      if(ignoreAfterCheck)
        return;

      if(e.Node.Parent != null) {
        bool check = false;
        treeView.BeginUpdate();
        ignoreAfterCheck = true;

        foreach(TreeNode tn in e.Node.Parent.Nodes) {
          if(tn.Checked) {
            check = true;
            break;
          }
        }

        // For example, if templates A and B are checked and B is then unchecked, A still sets
        // check to true and the parent stays checked.
        e.Node.Parent.Checked = check;

        treeView.EndUpdate();
        ignoreAfterCheck = false;
      } else {
        if(!e.Node.Checked) {
          treeView.BeginUpdate();
          ignoreAfterCheck = true;

          foreach(TreeNode tn in e.Node.Nodes) {
            tn.Checked = false;
          }

          treeView.EndUpdate();
          ignoreAfterCheck = false;
        } else {
          // A renderer node cannot be checked directly; the tick is undone right away, so only
          // checking a template can check a renderer.
          ignoreAfterCheck = true;
          e.Node.Checked = false;
          ignoreAfterCheck = false;
        }
      }
    }

    #endregion

    #region Show/Hide

    /// <summary>
    /// Resets every node to collapsed and unchecked, then checks each template whose text and
    /// renderer text match an entry in selections.
    /// </summary>
    private void SelectNodes(ArrayList selections) {
      Tracer.Entering();

      Hashtable rendererToNodes = new Hashtable();
      TreeNode rendererNode;

      foreach(TreeNode tn in treeView.Nodes) { 
        // Renderer display texts must be unique, because Hashtable.Add throws on a repeated key.
        rendererToNodes.Add(tn.Text, tn); 

        tn.Collapse();

        tn.Checked = false;

        foreach(TreeNode ctn in tn.Nodes) {
          ctn.Checked = false;
        }
      }

      foreach(Render r in selections) { 
        if(rendererToNodes.ContainsKey(r.Renderer)) {
          rendererNode = (TreeNode)rendererToNodes[r.Renderer];
          
          if(rendererNode.Nodes.Count == 0)
            AddTemplates(rendererNode);
          else
            rendererNode.Expand();

          foreach(TreeNode ttn in rendererNode.Nodes) {
            if(ttn.Text == r.Template) { 
              ttn.Checked = true;
            }
          }
        }
      }

      Tracer.Exiting();
    }

    protected override void OnActivated(EventArgs e) {
      Tracer.Entering();

      base.OnActivated(e);

			if(popupBox != null) {
				// The height fits MaxDropDownItems rows plus 2 pixels; for example, 8 items of 16
				// pixels give 130.
				Height = (popupBox.MaxDropDownItems * treeView.ItemHeight) + 2;

				ArrayList templates = ParseText(popupBox.Text);
        SelectNodes(templates);
			}

      Tracer.Exiting();
    }

    protected override void OnDeactivate(EventArgs e) {
      Tracer.Entering();

			if(popupBox != null) {
				popupBox.Text = SelectedTemplates();
      }

      base.OnDeactivate(e);

      Visible = false;

      Tracer.Exiting();
    }
    #endregion

    #region Format

    /// <summary>
    /// Walks the renderers in tree order. With A under R1 and B under R2 checked, it builds
    /// "A&lt;R1&gt;|B&lt;R2&gt;|" and then drops the trailing '|'. It returns an empty string when
    /// nothing is checked.
    /// </summary>
    private string SelectedTemplates() {
      StringBuilder tb = new StringBuilder();

      foreach(TreeNode tn in treeView.Nodes) {
        foreach(TreeNode ttn in tn.Nodes) {
          if(ttn.Checked) {
            tb.Append(ttn.Text);
            tb.Append("<");
            tb.Append(tn.Text);
            tb.Append(">|");
          }
        }
      }

      if(tb.Length > 0) 
        tb.Remove(tb.Length - 1, 1);

      return tb.ToString();
    }
    #endregion

    private void treeView_KeyUp(object sender, KeyEventArgs e) {
      if(e.KeyCode == Keys.Return || e.KeyCode == Keys.Escape) {
        Visible = false;
      }
    }

    private void treeView_KeyDown(object sender, KeyEventArgs e) {
      if(e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
        if(e.Alt) {
          e.Handled = true;
          Visible = false;
        }
      }
    }

    private void treeView_DoubleClick(object sender, EventArgs e) {
      Visible = false;
    }

    #region Static

    /// <summary>
    /// Entries without a '&lt;' are skipped. For example, "A&lt;R1&gt;| B &lt;R2&gt; " splits into
    /// "A&lt;R1&gt;" and " B &lt;R2&gt; ". Trimming trailing '&gt;' and spaces, splitting on '&lt;'
    /// and trimming each part then yields Render("R1","A") and Render("R2","B").
    /// </summary>
    public static ArrayList ParseText(string text) {
      ArrayList templates = new ArrayList();

      if(text == null || text == String.Empty)
        return templates;

      string[] names = text.Split('|');
      string[] pn;

      string templateName, rendererName;
      foreach(string name in names) {
        pn = name.TrimEnd(new char[] {'>', ' '}).Split(new char[] {'<'});

        if(pn.Length < 2)
          continue;

        templateName = pn[0].Trim();
        rendererName = pn[1].Trim();

        templates.Add(new Render(rendererName, templateName));
      }

      return templates;
    }

    public static Render ParseFirstText(string text) {
      ArrayList templates = ParseText(text);

      if(templates.Count > 0) {
        return ((Render)templates[0]);
      }

      // When nothing parses, the pair is empty strings rather than null, so callers can compare
      // its fields without a null check.
      return new Render(String.Empty, String.Empty);
    }

    /// <summary>
    /// Builds one entry in the same "Template&lt;Renderer&gt;" form that SelectedTemplates writes
    /// and ParseText reads.
    /// </summary>
    public static string FormatRenderer(string renderer, string template) {
      return template + "<" + renderer + ">";
    }
    #endregion
  }
}
