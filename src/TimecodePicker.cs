/*
 * A user control that wraps a PopupBox so a user can view and edit one timecode as text in a
 * chosen ruler format. The user picks that format from the box's list and can nudge the value with
 * arrow keys or by dragging a linked label. The timecode and selectedRulerFormat fields hold the
 * state. The Timecode setter clamps the value, rewrites the box text and raises TimecodeChanged,
 * and the Text setter and the validation, drop-down, key and scrub handlers all route through it.
 * Most other members forward to the inner box or re-raise its events with this control as sender.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace QuanoDor.SoltaDor
{
	public class TimecodePicker : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Inner box that holds both the editable text and the list of ruler format names.
		/// </summary>
		private Controls.PopupBox popupBox;

		private bool allowNegativeValue = false;

		private System.Windows.Forms.Label scrubLabel = null;

		/// <summary>
		/// Current value; each change made through the Timecode setter is clamped and mirrored into
		/// the box text.
		/// </summary>
		private Sony.Vegas.Timecode timecode;
		/// <summary>
		/// Format used to print and parse the text; when it is Unknown the Text setter writes raw
		/// text and the drop-down and validation handlers return without parsing.
		/// </summary>
		private Sony.Vegas.RulerFormat selectedRulerFormat;

		public TimecodePicker()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Only with a non-null VegasInfo.Vegas are the format, value and list set up;
			// otherwise timecode stays null and the list is left as InitializeComponent made it.
			if (VegasInfo.Vegas != null) {
				selectedRulerFormat = VegasInfo.Vegas.Project.Ruler.Format;
				timecode = new VegasTimecode();

				popupBox.Items.Clear();
				// Every RulerFormat name goes into the list, so popupBox_SelectedIndexChanged can
				// turn the selected string back into the enum with Enum.Parse.
				popupBox.Items.AddRange(Enum.GetNames(typeof(Sony.Vegas.RulerFormat)));
				// Remove Unknown
				popupBox.Items.RemoveAt(popupBox.FindStringExact(Sony.Vegas.RulerFormat.Unknown.ToString()));
				// timecode is assigned above first: if the box raises SelectedIndexChanged here,
				// the handler reaches the SelectedRulerFormat setter, which formats timecode.
				popupBox.SelectedIndex = popupBox.FindStringExact(selectedRulerFormat.ToString());
				// Lets the drop-down show every format without scrolling.
				popupBox.MaxDropDownItems = popupBox.Items.Count;
			}
		}

		[DefaultValue(typeof(Controls.PopupBoxBorderStyle), "Dropdown")]
		[Description("The border style for the control.")]
		[Category("Appearance")]
		public Controls.PopupBoxBorderStyle BorderStyle {
			get {
				return popupBox.BorderStyle;
			}
			set {
				popupBox.BorderStyle = value;
			}
		}

		[DefaultValue(false)]
		[Description("If true, allow the timecode to have negative values.")]
		[Category("Behaviour")]
		public bool AllowNegativeValue {
			get {
				return allowNegativeValue;
			}
			set {
				allowNegativeValue = value;
			}
		}

		[RefreshProperties(RefreshProperties.All)]
		[Category("Behavior")]
		[Description("True if the timecode is editable.")]
		[DefaultValue(false)]
		public virtual bool ReadOnly {
			get {
				return popupBox.ReadOnly;
			}
			set {
				popupBox.ReadOnly = value;
				// Only the cursor is reset; the mouse handlers stay attached and instead return
				// early while ReadOnly is true.
				if (value && scrubLabel != null)
					scrubLabel.Cursor = Cursors.Default;
			}
		}

		[DefaultValue(null)]
		[Category("Behaviour")]
		[Description("A Windows Forms Label to use for a scrub control. The time code will be adjusted when the user scrubs the label with the mouse.")]
		public Label ScrubLabel {
			get {
				return scrubLabel;
			}
			// Handlers are taken off the old label before the new one is wired, so a replaced
			// label stops scrubbing and no label gets them twice; a new label is wired only if the
			// control is not read-only at that moment.
			set {
				if (scrubLabel != null) {
					scrubLabel.MouseMove -= new MouseEventHandler(ScrubLabelMouseMove);
					scrubLabel.MouseDown -= new MouseEventHandler(ScrubLabelMouseDown);
					scrubLabel.Cursor = Cursors.Default;
				}

				scrubLabel = value;

				if (scrubLabel != null && ReadOnly == false) {
					scrubLabel.MouseMove += new MouseEventHandler(ScrubLabelMouseMove);
					scrubLabel.MouseDown += new MouseEventHandler(ScrubLabelMouseDown);
					scrubLabel.Cursor = Cursors.SizeWE;
				}
			}
		}

		/// <summary>
		/// Keeps the scrub label while the control is disabled so OnEnabledChanged can reattach it.
		/// </summary>
		private Label disabledLabel = null;

		public override String Text {

			get {
				return popupBox.Text;
			}
			set {
				if (this.DesignMode)
					popupBox.Text = value;
				else {
					// The text is parsed in the current format and stored through the Timecode
					// setter, which then writes the formatted string back into the box; an
					// exception from FromString is not caught here.
					if (selectedRulerFormat != Sony.Vegas.RulerFormat.Unknown)
						Timecode = Sony.Vegas.Timecode.FromString(value, selectedRulerFormat);
					else
						popupBox.Text = value;
				}
			}
		}

		[Browsable(false)]
		public Sony.Vegas.Timecode Timecode {
			get {
				return timecode;
			}
			// Ignored in design mode. The caller's instance is stored as is, so the clamp below
			// sets FrameCount on that same object. TimecodeChanged is raised on every assignment,
			// even when the value is unchanged.
			set {
				if (this.DesignMode)
					return;

				if (value != null)
					timecode = value;
				else
					timecode = new Sony.Vegas.Timecode(0.0);

				// Any value at or below zero is clamped unless negatives are allowed, e.g. a value
				// of -5 frames becomes 0 frames.
				if (! allowNegativeValue && timecode <= new Sony.Vegas.Timecode(0.0))
					timecode.FrameCount = 0;

				if (selectedRulerFormat != Sony.Vegas.RulerFormat.Unknown)
					popupBox.Text = timecode.ToString(selectedRulerFormat);

				OnTimecodeChanged(EventArgs.Empty);
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Sony.Vegas.RulerFormat SelectedRulerFormat {
			get {
				return selectedRulerFormat;
			}
			// Reformats the current timecode in the new format and selects the matching list
			// entry; this dereferences timecode, so it needs the value the constructor creates.
			set {
				if (this.DesignMode)
					return;

				selectedRulerFormat = value;
				if (selectedRulerFormat != Sony.Vegas.RulerFormat.Unknown) {
					popupBox.Text = timecode.ToString(selectedRulerFormat);
					popupBox.SelectedIndex = popupBox.FindStringExact(value.ToString());
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int SelectedIndex {
			get {
				return popupBox.SelectedIndex;
			}
			set {
				popupBox.SelectedIndex = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public object SelectedItem {
			get {
				return popupBox.SelectedItem;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public ListBox.ObjectCollection Items {
			get {
				return popupBox.Items;
			}
		}

		public override ContextMenu ContextMenu {
			get {
				return popupBox.ContextMenu;
			}
			set {
				popupBox.ContextMenu = value;
			}
		}

		/// <summary>
		/// Colours go to both this control and the inner box so the box matches; the getters read
		/// the base value.
		/// </summary>
		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				base.BackColor = value;
				popupBox.BackColor = value;
			}
		}
		public override Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {
				base.ForeColor = value;
				popupBox.ForeColor = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual string SelectedText {
			get {
				return popupBox.SelectedText;
			}
			set {
				popupBox.SelectedText = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual int SelectionLength {
			get {
				return popupBox.SelectionLength;
			}
			set {
				popupBox.SelectionLength = value;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public virtual int SelectionStart {
			get {
				return popupBox.SelectionStart;
			}
			set {
				popupBox.SelectionStart = value;
			}
		}

		[Category("Behavior")]
		[DefaultValue(true)]
		[Description("Gets or sets a value indicating whether the selected text in the text box control remains highlighted when the control loses focus.")]
		public virtual bool HideSelection {
			get {
				return popupBox.HideSelection;
			}
			set {
				popupBox.HideSelection = value;
			}
		}

		#region Component Designer generated code
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.popupBox = new QuanoDor.Controls.PopupBox();
			this.SuspendLayout();
			// 
			// popupBox
			// 
			this.popupBox.BackColor = System.Drawing.SystemColors.Window;
			this.popupBox.Location = new System.Drawing.Point(0, 0);
			this.popupBox.MaxDropDownItems = 16;
			this.popupBox.Name = "popupBox";
			this.popupBox.Size = new System.Drawing.Size(100, 20);
			this.popupBox.TabIndex = 0;
			this.popupBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.popupBox_KeyPress);
			this.popupBox.DropDown += new System.EventHandler(this.popupBox_DropDown);
			this.popupBox.Validating += new System.ComponentModel.CancelEventHandler(this.popupBox_Validating);
			this.popupBox.TextChanged += new System.EventHandler(this.popupBox_TextChanged);
			this.popupBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.popupBox_MouseUp);
			this.popupBox.MouseEnter += new System.EventHandler(this.popupBox_MouseEnter);
			this.popupBox.MouseHover += new System.EventHandler(this.popupBox_MouseHover);
			this.popupBox.KeyUp += new KeyEventHandler(this.popupBox_KeyUp);
			this.popupBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.popupBox_KeyDown);
			this.popupBox.Validated += new System.EventHandler(this.popupBox_Validated);
			this.popupBox.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.popupBox_ItemDrag);
			this.popupBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.popupBox_MouseMove);
			this.popupBox.MouseLeave += new System.EventHandler(this.popupBox_MouseLeave);
			this.popupBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.popupBox_MouseDown);
			this.popupBox.SelectedIndexChanged += new System.EventHandler(this.popupBox_SelectedIndexChanged);
			// 
			// TimecodePicker
			// 
			this.Controls.Add(this.popupBox);
			this.Name = "TimecodePicker";
			this.Size = new System.Drawing.Size(100, 20);
			this.ResumeLayout(false);

		}
		#endregion

		public virtual int FindStringExact(string s) {
			return FindStringExact(s, 0);
		}

		public virtual int FindStringExact(string s, int startIndex) {
			return popupBox.FindStringExact(s, startIndex);
		}

		public virtual int FindString(string s) {
			return FindString(s, 0);
		}

		public virtual int FindString(string s, int startIndex) {
			return popupBox.FindString(s, startIndex);
		}

		/// <summary>
		/// Keeps the inner box, placed at (0,0), filling the whole control.
		/// </summary>
		protected override void OnResize(EventArgs e) {
			base.OnResize (e);
			popupBox.Width = this.Width;
			popupBox.Height = this.Height;
		}

		/// <summary>
		/// Before the list opens, the typed text is committed as the timecode; text that fails to
		/// parse is left as typed and the old timecode is kept.
		/// </summary>
		private void popupBox_DropDown(object sender, EventArgs e) {
			if (selectedRulerFormat == Sony.Vegas.RulerFormat.Unknown)
				return;

			try {
				Timecode = Sony.Vegas.Timecode.FromString(popupBox.Text, SelectedRulerFormat);
			} catch (Exception) {
				// Invalid timecode
			}
		}

		[Description("Occurs when the Timecode property changes")]
		[Category("Property Changed")]
		public event EventHandler TimecodeChanged;
		
		protected virtual void OnTimecodeChanged(EventArgs e) {
			if (TimecodeChanged != null)
				TimecodeChanged(this, e);
		}

		[Category("Property Changed")]
		[Browsable(true)]
		[Description("Occurs when the Text property changes")]
		public new event EventHandler TextChanged;

		protected override void OnTextChanged(EventArgs e) {
			if (TextChanged != null)
				TextChanged(this, e);
		}

		private void popupBox_TextChanged(object sender, EventArgs e) {
			OnTextChanged(e);
		}

		[Description("Occurs when the SelectedIndex property changes")]
		[Category("Property Changed")]
		public event EventHandler SelectedIndexChanged;

		protected virtual void OnSelectedIndexChanged(EventArgs e) {
			if (SelectedIndexChanged != null)
				SelectedIndexChanged(this, e);
		}

		/// <summary>
		/// The selected list string is turned back into a RulerFormat and applied through the
		/// setter, which reformats the text. With no selected item or a string that is not an enum
		/// name, the exception is caught and the field becomes Unknown without touching the text.
		/// </summary>
		private void popupBox_SelectedIndexChanged(object sender, EventArgs e) {
			try {
				SelectedRulerFormat = (Sony.Vegas.RulerFormat) Enum.Parse(typeof(Sony.Vegas.RulerFormat), popupBox.SelectedItem.ToString());
			} catch (Exception) {
				selectedRulerFormat = Sony.Vegas.RulerFormat.Unknown;
			}
			OnSelectedIndexChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Backspace always passes. Samples allows only digits, and every other format also allows
		/// colon, semicolon, period, comma and plus.
		/// </summary>
		private void popupBox_KeyPress(object sender, KeyPressEventArgs e) {

			String okChars = "\b";
			switch (selectedRulerFormat) {
				case Sony.Vegas.RulerFormat.Samples :
						okChars += "0123456789";
					break;
				default :
					okChars += "0123456789:;.,+"; // Timecode formats.
					break;
			}

			// A rejected key is marked Handled but still reaches OnKeyPress below.
			if (okChars.IndexOf(e.KeyChar) < 0)
				e.Handled = true;
			else {
				// A '.' is refused when the text already has one that the selection does not
				// replace.
				if (e.KeyChar == '.' && popupBox.SelectedText.IndexOf('.') < 0 && Text.IndexOf('.') >= 0) {
					// Unlike other rejected keys, this one returns before OnKeyPress.
					e.Handled = true;
					return;
				}
			}

			OnKeyPress(e);
		}

		private void popupBox_KeyUp(object sender, KeyEventArgs e) {
			OnKeyUp(e);
		}

		/// <summary>
		/// If parsing throws, validation is cancelled and focus stays in the box. When the format
		/// is Unknown or e.Cancel is already set, the method returns before OnValidating, so this
		/// control's Validating event is not raised.
		/// </summary>
		private void popupBox_Validating(object sender, CancelEventArgs e) {
			if (selectedRulerFormat == Sony.Vegas.RulerFormat.Unknown || e.Cancel)
				return;

			try {
				VegasTimecode newTimecode = new VegasTimecode(Sony.Vegas.Timecode.FromString(popupBox.Text, SelectedRulerFormat));
				
				// Only set the timecode if it changed
				if (newTimecode != timecode)
					Timecode = newTimecode;
			} catch (Exception) {
				e.Cancel = true;
			}
			
			OnValidating(e);
		}

		private void popupBox_Validated(object sender, EventArgs e) {
			OnValidated(e);
		}

		[Category("Action")]
		[Description("Occurs when a item drag has started. The user should do the DoDragDrop in this event.")]
		public event ItemDragEventHandler ItemDrag;

		private void popupBox_ItemDrag(object sender, ItemDragEventArgs e) {
			if (ItemDrag != null)
				ItemDrag(this, e);
		}

		private void popupBox_MouseDown(object sender, MouseEventArgs e) {
			OnMouseDown(e);
		}

		private void popupBox_MouseEnter(object sender, EventArgs e) {
			OnMouseEnter(e);
		}

		private void popupBox_MouseHover(object sender, EventArgs e) {
			OnMouseHover(e);
		}

		private void popupBox_MouseLeave(object sender, EventArgs e) {
			OnMouseLeave(e);
		}

		private void popupBox_MouseMove(object sender, MouseEventArgs e) {
			OnMouseMove(e);
		}

		private void popupBox_MouseUp(object sender, MouseEventArgs e) {
			OnMouseUp(e);
		}

		/// <summary>
		/// Up adds one frame and Down subtracts one. Shift makes the step 10, and Control alone
		/// makes it the project frame rate rounded, e.g. 29.97 fps gives 30; Shift wins when both
		/// are held. The result goes through the Timecode setter, so stepping below zero clamps to
		/// 0 unless negatives are allowed. The key is passed on to OnKeyDown either way.
		/// </summary>
		private void popupBox_KeyDown(object sender, KeyEventArgs e) {

			if (! e.Handled && ReadOnly == false) {
				if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) {
					e.Handled = true;
					int delta = 1;
					if (e.KeyCode == Keys.Down)
						delta = -1;
					if (e.Shift)
						delta = 10*delta;
					else if (e.Control) {
						int fps = Convert.ToInt32(Math.Round(VegasInfo.Vegas.Project.Video.FrameRate));
						delta = fps * delta;
					}

					Sony.Vegas.Timecode newTimecode = new Sony.Vegas.Timecode();
					newTimecode.FrameCount = timecode.FrameCount + delta;
					Timecode = newTimecode;
				}
			}

			OnKeyDown(e);
		}

		/// <summary>
		/// Mouse X from the last press or move on the scrub label; each move measures from it and
		/// then updates it.
		/// </summary>
		private int initialX;

		private void ScrubLabelMouseDown(object sender, MouseEventArgs e) {
			if (ReadOnly)
				return;
			initialX = e.X;
			if (! this.Focused)
				this.Focus();
		}

		/// <summary>
		/// With the left button held, each pixel moved changes the timecode by one frame, or by two
		/// when Control is the only modifier down. Moving from x=40 to x=45 with Control adds 10
		/// frames. initialX updates on every move, with or without a button.
		/// </summary>
		private void ScrubLabelMouseMove(object sender, MouseEventArgs e) {
			if (ReadOnly)
				return;
			if (e.Button == MouseButtons.Left) {
				int deltaX = e.X - initialX;
				deltaX = ModifierKeys == Keys.Control ? (deltaX * 2) : deltaX;

				Sony.Vegas.Timecode newTimecode = new Sony.Vegas.Timecode();
				newTimecode.FrameCount = timecode.FrameCount + deltaX;
				Timecode = newTimecode;
			}
			initialX = e.X;
		}

		/// <summary>
		/// Disabling hands the label to disabledLabel and detaches it through the ScrubLabel
		/// setter, which also resets its cursor. Enabling reattaches it through the same setter, so
		/// it is wired again only if the control is not read-only.
		/// </summary>
		protected override void OnEnabledChanged(EventArgs e) {
			base.OnEnabledChanged (e);

			if (scrubLabel != null || disabledLabel != null) {
				if (! Enabled) {
					// Save the scrubLabel, if any when we disable
					disabledLabel = scrubLabel;
					ScrubLabel = null;
				} else {
					// Restore the scrub label, if any, when the control is enabled
					if (disabledLabel != null) {
						ScrubLabel = disabledLabel;
						disabledLabel = null;
					}
				}
			}
		}

	}
}
