/*
 * A tool-window form that wraps a single-date MonthCalendar, can be given an owner window, and is
 * shown without taking focus while its title bar still looks active. Picking a date stores it as a
 * short date string, raises DateSelected and hides the form. Closing the form is turned into
 * hiding it, so one instance can be shown again and again. Callers call NeedCreateHandle before
 * SetOwner, because SetOwner needs the window handle.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SelteTra
{
    public class Calendar : Form
    {
        /// <summary>
        /// Set in OnHandleCreated. It stays IntPtr.Zero until the window handle exists, and
        /// SetOwner relies on it.
        /// </summary>
        IntPtr thisHandle = IntPtr.Zero;
        public string CellAddress { set; get; }
        public string ReturnDate { set; get; }
        public event DateRangeEventHandler DateSelected;

        public Calendar()
        {
            InitializeComponent();
        }

        public void SetDate(DateTime date)
        {
            monthCalendar1.SetDate(date);
        }

        private void OnDateSelected(object sender, DateRangeEventArgs e)
        {
            // The calendar allows only one selected day, so Start is the whole selection. It is
            // formatted with the current culture's short date pattern.
            ReturnDate = e.Start.ToShortDateString();
            DateSelected?.Invoke(this, e);
            // Hiding instead of closing keeps the instance and its handle for the next use.
            Hide();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Sends WM_NCACTIVATE with wParam 1 straight to the base handler, so the frame is
            // painted as active even though the form was shown without activation.
            var msg = Message.Create(Handle, WinAPI.WM_NCACTIVATE, new IntPtr(1), IntPtr.Zero);
            base.WndProc(ref msg);
        }

        internal void SetOwner(IntPtr hwnd)
        {
            // Sets the owner through GWL_HWNDPARENT on thisHandle. The handle must already exist,
            // for example through NeedCreateHandle; otherwise the call gets IntPtr.Zero.
            WinAPI.SetWindowLongCheckUnicode(thisHandle, WinAPI.GWL_HWNDPARENT, hwnd);
            // NOMOVE and NOSIZE make the zero position and size ignored. FRAMECHANGED makes the
            // window apply the changed window long without moving, resizing or activating it.
            WinAPI.SetWindowPos(thisHandle, IntPtr.Zero, 0, 0, 0, 0, 0
                | WinAPI.SWP_NOMOVE | WinAPI.SWP_NOSIZE
                | WinAPI.SWP_NOACTIVATE | WinAPI.SWP_FRAMECHANGED);
        }

        internal void NeedCreateHandle()
        {
            CreateHandle();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Fits the client area to the calendar's actual size, which can differ from the
            // designer's 227x162 after DPI scaling.
            ClientSize = new Size(monthCalendar1.Width, monthCalendar1.Height);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            thisHandle = this.Handle;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cancelling every close keeps the form alive but hidden, so later calls can show it
            // again.
            e.Cancel = true;
            Hide();
        }

        protected override void WndProc(ref Message m)
        {
            // Forcing wParam to 1 turns every deactivation notice into an activation, so the
            // caption never draws as inactive.
            if (m.Msg == WinAPI.WM_NCACTIVATE)
                m.WParam = new IntPtr(1);
            base.WndProc(ref m);
        }

        protected override bool ShowWithoutActivation
        {
            // Lets Show display the form without taking focus from the window that is active.
            get { return true; }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
            this.SuspendLayout();
            // 
            // monthCalendar1
            // 
            this.monthCalendar1.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.monthCalendar1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.monthCalendar1.Location = new System.Drawing.Point(0, 0);
            this.monthCalendar1.MaxSelectionCount = 1;
            this.monthCalendar1.Name = "monthCalendar1";
            this.monthCalendar1.TabIndex = 0;
            this.monthCalendar1.DateSelected += new System.Windows.Forms.DateRangeEventHandler(this.OnDateSelected);
            // 
            // Calendar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(227, 162);
            this.Controls.Add(this.monthCalendar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "Calendar";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calendar";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.MonthCalendar monthCalendar1;
        private IContainer components;
    }
}
