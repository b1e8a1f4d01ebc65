/*
 * Builds a combo-like control from a TextBox, a drop-down Button and a ListBox hosted in a
 * borderless Form that floats under the control. The text box's key and mouse events are passed on
 * as the control's own. The list form closes on a click, Enter, Escape or losing activation, and
 * only a click or Enter commits the highlighted row. Text and colours live in the text box, while
 * selectedIndex is kept apart from the list box's selection, so closing without a pick leaves it
 * untouched.
 */
namespace QuanoDor.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Picks the text box border and whether the drop-down button shows; see the BorderStyle
    /// property.
    /// </summary>
    public enum PopupBoxBorderStyle
    {
        None,
        FixedSingle,
        Dropdown
    }

    /// <summary>
    /// A text box with a drop-down button. Opening it (the button, or Alt+Down) raises DropDown and
    /// then shows Items, if there are any, in a borderless list under the box; picking another sets
    /// Text and SelectedIndex. With no items a DropDown handler can show its own pop-up.
    /// </summary>
    public class PopupBox : UserControl
    {
        private TextBox textBox = new TextBox();
        private Button button = new Button();
        /// <summary>
        /// Holds Items and lives on dropDownForm, not on this control.
        /// </summary>
        private ListBox listBox = new ListBox();
        /// <summary>
        /// A top-level form, so the list can extend past the bounds of this control and its parent.
        /// </summary>
        private Form dropDownForm = new Form();
        /// <summary>
        /// Caps the rows shown at once; longer lists scroll.
        /// </summary>
        private int maxDropDownItems = 8;
        /// <summary>
        /// -1 means nothing is chosen. It can be left out of range after Items shrink, which
        /// SelectedItem and OpenDropDown guard against.
        /// </summary>
        private int selectedIndex = -1;
        private PopupBoxBorderStyle borderStyle = PopupBoxBorderStyle.Dropdown;
        /// <summary>
        /// Set by a left press in the text box and cleared on release or once ItemDrag fires, so
        /// one press gives at most one drag.
        /// </summary>
        private bool leftButtonDown;

        public PopupBox()
        {
            textBox.Dock = DockStyle.Fill;
            textBox.TextChanged += new EventHandler(textBox_TextChanged);
            textBox.KeyDown += new KeyEventHandler(textBox_KeyDown);
            textBox.KeyPress += new KeyPressEventHandler(textBox_KeyPress);
            textBox.KeyUp += new KeyEventHandler(textBox_KeyUp);
            textBox.MouseDown += new MouseEventHandler(textBox_MouseDown);
            textBox.MouseMove += new MouseEventHandler(textBox_MouseMove);
            textBox.MouseUp += new MouseEventHandler(textBox_MouseUp);
            textBox.MouseEnter += new EventHandler(textBox_MouseEnter);
            textBox.MouseLeave += new EventHandler(textBox_MouseLeave);
            textBox.MouseHover += new EventHandler(textBox_MouseHover);

            button.Dock = DockStyle.Right;
            button.Width = 18;
            // With TabStop off, tabbing lands only on the text box, where Alt+Down opens the list
            // from the keyboard.
            button.TabStop = false;
            button.Click += new EventHandler(button_Click);
            button.Paint += new PaintEventHandler(button_Paint);

            listBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            listBox.Dock = DockStyle.Fill;
            // IntegralHeight is off so the list fills exactly the form height set in OpenDropDown
            // instead of being rounded to whole rows.
            listBox.IntegralHeight = false;
            listBox.Click += new EventHandler(listBox_Click);
            listBox.KeyDown += new KeyEventHandler(listBox_KeyDown);

            // Borderless, kept out of the taskbar and placed by hand, so the list reads as part of
            // this control.
            dropDownForm.FormBorderStyle = FormBorderStyle.None;
            dropDownForm.ShowInTaskbar = false;
            dropDownForm.StartPosition = FormStartPosition.Manual;
            dropDownForm.Controls.Add(listBox);
            // Clicking anywhere else deactivates the form, which closes the list without a pick.
            dropDownForm.Deactivate += new EventHandler(dropDownForm_Deactivate);

            // The button is added after the text box, so it takes its right-hand strip before the
            // Fill-docked text box takes the rest.
            Controls.Add(textBox);
            Controls.Add(button);
            Height = textBox.PreferredHeight;
        }

        #region PROPERTIES

        /// <summary>
        /// Typing changes this value without changing SelectedIndex.
        /// </summary>
        public override string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        /// <summary>
        /// Not serialized by the designer, so items are filled in code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ListBox.ObjectCollection Items
        {
            get { return listBox.Items; }
        }

        [DefaultValue(8)]
        public int MaxDropDownItems
        {
            get { return maxDropDownItems; }
            set { maxDropDownItems = value; }
        }

        /// <summary>
        /// Index of the chosen item; SelectedIndexChanged is raised only when it changes
        /// </summary>
        [Browsable(false)]
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                // Setting the same value sets nothing and raises no event.
                if (value == selectedIndex)
                {
                    return;
                }
                selectedIndex = value;
                // The value must be -1 or a valid item index, since the list box setter receives
                // it unchecked.
                listBox.SelectedIndex = value;
                OnSelectedIndexChanged(EventArgs.Empty);
            }
        }

        [Browsable(false)]
        public object SelectedItem
        {
            // Null when nothing is chosen or when Items have shrunk below selectedIndex.
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return textBox.ReadOnly; }
            set { textBox.ReadOnly = value; }
        }

        [Browsable(false)]
        public string SelectedText
        {
            get { return textBox.SelectedText; }
            set { textBox.SelectedText = value; }
        }

        [Browsable(false)]
        public int SelectionStart
        {
            get { return textBox.SelectionStart; }
            set { textBox.SelectionStart = value; }
        }

        [Browsable(false)]
        public int SelectionLength
        {
            get { return textBox.SelectionLength; }
            set { textBox.SelectionLength = value; }
        }

        [DefaultValue(true)]
        public bool HideSelection
        {
            get { return textBox.HideSelection; }
            set { textBox.HideSelection = value; }
        }

        /// <summary>
        /// Dropdown shows the drop-down button beside a sunken box; the others hide the button
        /// </summary>
        [DefaultValue(typeof(PopupBoxBorderStyle), "Dropdown")]
        public new PopupBoxBorderStyle BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                // Only Dropdown shows the button. For example, FixedSingle gives a flat border and
                // no button, leaving Alt+Down as the only way to open the list.
                button.Visible = value == PopupBoxBorderStyle.Dropdown;
                textBox.BorderStyle = value == PopupBoxBorderStyle.None ? System.Windows.Forms.BorderStyle.None
                    : value == PopupBoxBorderStyle.FixedSingle ? System.Windows.Forms.BorderStyle.FixedSingle
                    : System.Windows.Forms.BorderStyle.Fixed3D;
            }
        }

        /// <summary>
        /// Forwarded to the text box, since it covers the whole control apart from the button.
        /// </summary>
        public override ContextMenu ContextMenu
        {
            get { return textBox.ContextMenu; }
            set { textBox.ContextMenu = value; }
        }

        public override Color BackColor
        {
            get { return textBox.BackColor; }
            set { textBox.BackColor = value; }
        }

        public override Color ForeColor
        {
            get { return textBox.ForeColor; }
            set { textBox.ForeColor = value; }
        }

        #endregion

        #region EVENTS

        public event EventHandler DropDown;

        public event EventHandler SelectedIndexChanged;

        /// <summary>
        /// Raised when the left button drags out of the box
        /// </summary>
        public event ItemDragEventHandler ItemDrag;

        protected virtual void OnDropDown(EventArgs e)
        {
            if (DropDown != null)
            {
                DropDown(this, e);
            }
        }

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        protected virtual void OnItemDrag(ItemDragEventArgs e)
        {
            if (ItemDrag != null)
            {
                ItemDrag(this, e);
            }
        }

        #endregion

        /// <summary>
        /// These searches run over Items through the hidden list box and return -1 when nothing
        /// matches.
        /// </summary>
        public int FindStringExact(string s)
        {
            return listBox.FindStringExact(s);
        }

        public int FindStringExact(string s, int startIndex)
        {
            return listBox.FindStringExact(s, startIndex);
        }

        public int FindString(string s, int startIndex)
        {
            return listBox.FindString(s, startIndex);
        }

        /// <summary>
        /// Raises DropDown, then lists the items under the box
        /// </summary>
        private void OpenDropDown()
        {
            // DropDown is raised first, so a handler can fill or replace Items, or show its own
            // pop-up and leave Items empty.
            OnDropDown(EventArgs.Empty);
            if (Items.Count == 0)
            {
                return;
            }
            // If the list has shrunk since the last pick, selectedIndex may lie past its end; then
            // no row is highlighted.
            listBox.SelectedIndex = selectedIndex < Items.Count ? selectedIndex : -1;
            // The height fits at most maxDropDownItems rows plus 2 pixels for the list border. For
            // example, 12 items of height 13 with the default cap of 8 give 8*13+2 = 106.
            dropDownForm.ClientSize = new Size(Width, Math.Min(maxDropDownItems, Items.Count) * listBox.ItemHeight + 2);
            // Uses the screen point of the control's bottom-left corner, so the list hangs right
            // below it at the same width.
            dropDownForm.Location = PointToScreen(new Point(0, Height));
            dropDownForm.Show();
            // Focus moves to the list so arrows, Enter and Escape reach listBox_KeyDown.
            listBox.Focus();
        }

        private void CloseDropDown(bool pick)
        {
            dropDownForm.Hide();
            // Picking the item already chosen changes nothing and raises no event.
            if (pick && listBox.SelectedIndex >= 0 && listBox.SelectedIndex != selectedIndex)
            {
                // Text first, so a SelectedIndexChanged handler can still rewrite it
                Text = listBox.SelectedItem.ToString();
                SelectedIndex = listBox.SelectedIndex;
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            OpenDropDown();
        }

        private void button_Paint(object sender, PaintEventArgs e)
        {
            // Always drawn as a combo arrow in the normal state, whatever the button's pressed
            // state.
            ControlPaint.DrawComboButton(e.Graphics, button.ClientRectangle, ButtonState.Normal);
        }

        private void listBox_Click(object sender, EventArgs e)
        {
            CloseDropDown(true);
        }

        private void listBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                // Enter commits the highlighted row; Escape closes the list with no change.
                CloseDropDown(e.KeyCode == Keys.Enter);
            }
        }

        private void dropDownForm_Deactivate(object sender, EventArgs e)
        {
            // Losing activation keeps the current choice.
            CloseDropDown(false);
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // Re-raised as this control's TextChanged, whether the user typed or Text was set in
            // code.
            OnTextChanged(e);
        }

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+Down opens the list even when ReadOnly. The key event still goes on to this
            // control's KeyDown, with Handled already set.
            if (e.Alt && e.KeyCode == Keys.Down)
            {
                e.Handled = true;
                OpenDropDown();
            }
            OnKeyDown(e);
        }

        private void textBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            OnKeyPress(e);
        }

        private void textBox_KeyUp(object sender, KeyEventArgs e)
        {
            OnKeyUp(e);
        }

        private void textBox_MouseDown(object sender, MouseEventArgs e)
        {
            leftButtonDown = e.Button == MouseButtons.Left;
            OnMouseDown(e);
        }

        private void textBox_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts when the held left button leaves the text box's client area. For
            // example, pressing inside and then moving above the top edge fires ItemDrag once,
            // carrying the current Text.
            if (leftButtonDown && e.Button == MouseButtons.Left && !textBox.ClientRectangle.Contains(e.X, e.Y))
            {
                leftButtonDown = false;
                OnItemDrag(new ItemDragEventArgs(MouseButtons.Left, Text));
            }
            OnMouseMove(e);
        }

        private void textBox_MouseUp(object sender, MouseEventArgs e)
        {
            leftButtonDown = false;
            OnMouseUp(e);
        }

        private void textBox_MouseEnter(object sender, EventArgs e)
        {
            OnMouseEnter(e);
        }

        private void textBox_MouseLeave(object sender, EventArgs e)
        {
            OnMouseLeave(e);
        }

        private void textBox_MouseHover(object sender, EventArgs e)
        {
            OnMouseHover(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The drop-down form is not in Controls, so it is not disposed along with them and
                // must be disposed here.
                dropDownForm.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
