/*
 * Shows the add-in's dialog and keeps the window on the thread that built this object. Every
 * public call but SetNextAction goes through invoke, which hands the work to a hidden owner
 * control's thread and waits for it. The window is made lazily by Form and made again after it is
 * disposed, so settings sent before ShowDialog land on the window that ShowDialog then shows. A
 * next action set with SetNextAction turns an OK press into one step of a chain: the closing
 * handler cancels the close and posts the action, which may set a new message, progress or next
 * action. After Dispose, later calls do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelteTra
{
    /// <summary>
    /// The add-in's message and progress dialog: a title, a message, a progress bar and the
    /// buttons "ok", "cancel" or "ok-cancel". It may be called from any thread; the window is made
    /// and changed on the thread that made this object. A progress maximum of 0 shows a running
    /// (marquee) bar.
    /// </summary>
    class MessageInfo : IProgressInfo, IDisposable
    {
        private readonly Control owner;
        private ProgressForm form;
        private Action nextAction;
        private bool alwaysActive;

        public MessageInfo()
        {
            owner = new Control();
            owner.CreateControl();
            // Reading Handle forces the owner's handle into being on the constructing thread, and
            // InvokeRequired and Invoke rely on that handle.
            var h = owner.Handle;
        }

        private void invoke(Action action)
        {
            // After Dispose the action is dropped, so ShowDialog then returns None.
            if (owner.IsDisposed)
                return;
            // Invoke waits for the action, so a caller on another thread sees its effects,
            // including the result ShowDialog captures, once it returns.
            if (owner.InvokeRequired)
                owner.Invoke(action);
            else
                action();
        }

        private ProgressForm Form
        {
            get
            {
                if (form == null || form.IsDisposed)
                {
                    form = new ProgressForm();
                    form.FormClosing += (s, e) =>
                    {
                        // OK with a next action set runs it and keeps the dialog open for the
                        // steps it chains; the last step sets none (or closes the dialog itself).
                        var action = nextAction;
                        // The action is cleared first so it runs once per OK; an action that wants
                        // a further step must set its successor.
                        nextAction = null;
                        if (form.DialogResult == DialogResult.OK && action != null)
                        {
                            e.Cancel = true;
                            // Resetting to None keeps the dialog from reading as answered while it
                            // stays open.
                            form.DialogResult = DialogResult.None;
                            // The action is posted rather than called, so it runs after this
                            // closing event returns and may itself change or close the dialog.
                            owner.BeginInvoke(action);
                        }
                    };
                }
                return form;
            }
        }

        public void SetTitle(string title) => invoke(() => Form.Text = title);

        public void SetMessage(string msg) => invoke(() => Form.SetMessage(msg));

        public void SetProgess(bool visible, int maximum = 0, int value = 0) => invoke(() => Form.SetProgress(visible, maximum, value));

        public void SetButtonsMode(string btnID) => invoke(() => Form.SetButtons(btnID));

        public DialogResult ShowDialog(string title, string msg)
        {
            return ShowDialog(title, msg, "ok");
        }

        public DialogResult ShowDialog(string title, string msg, string buttons, int progressMax = 0, int progressPos = -1)
        {
            DialogResult result = DialogResult.None;
            invoke(() =>
            {
                var f = Form;
                f.Text = title;
                f.SetMessage(msg);
                f.SetButtons(buttons);
                // A position below 0 (the default -1) hides the bar. For example, max 10 with
                // position 3 shows 3 of 10, and max 0 with position 0 shows a running bar.
                f.SetProgress(progressPos >= 0, progressMax, Math.Max(0, progressPos));
                f.TopMost = alwaysActive;
                // ShowDialog refuses a form that is already visible, so a form left shown is
                // hidden first.
                if (f.Visible)
                    f.Hide();
                result = f.ShowDialog();
            });
            return result;
        }

        public DialogResult ShowMessage(string title, string msg)
        {
            return ShowDialog(title, msg, "ok");
        }

        public void Close(DialogResult result)
        {
            invoke(() =>
            {
                // Closing runs the FormClosing handler above. With OK and a next action set, the
                // dialog stays open and the action runs instead.
                if (form != null && !form.IsDisposed && form.Visible)
                {
                    form.DialogResult = result;
                    form.Close();
                }
            });
        }

        /// <summary>
        /// The action runs when OK is pressed, instead of closing the dialog.
        /// </summary>
        public void SetNextAction(Action action)
        {
            // The field is written without marshalling and is read on the dialog's thread when it
            // closes, so set it before OK can be pressed.
            nextAction = action;
        }

        public void SetAlwaysActive(bool active)
        {
            // The value is kept for the next ShowDialog, which copies it to TopMost.
            alwaysActive = active;
            invoke(() => { if (form != null && !form.IsDisposed) form.TopMost = active; });
        }

        public void Dispose()
        {
            invoke(() =>
            {
                form?.Dispose();
                form = null;
            });
            // The owner goes last because invoke needs it to reach the form's thread.
            owner.Dispose();
        }
    }

    /// <summary>
    /// The window of MessageInfo: message, progress bar, OK and Cancel.
    /// </summary>
    class ProgressForm : Form
    {
        private readonly Label label;
        private readonly ProgressBar bar;
        private readonly Button ok;
        private readonly Button cancel;

        public ProgressForm()
        {
            Text = "Assessment Runtime Engine";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(420, 150);
            label = new Label { Location = new Point(12, 12), Size = new Size(396, 60) };
            bar = new ProgressBar { Location = new Point(12, 78), Size = new Size(396, 16), Visible = false };
            ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(252, 112), Size = new Size(75, 26) };
            cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 112), Size = new Size(75, 26) };
            Controls.AddRange(new Control[] { label, bar, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public void SetMessage(string msg)
        {
            label.Text = msg ?? string.Empty;
        }

        public void SetProgress(bool visible, int maximum, int value)
        {
            bar.Visible = visible;
            if (maximum > 0)
            {
                bar.Style = ProgressBarStyle.Continuous;
                bar.Maximum = maximum;
                // The value is clamped to 0..maximum. For example, maximum 5 and value 9 give 5.
                bar.Value = Math.Max(0, Math.Min(maximum, value));
            }
            else
            {
                bar.Style = ProgressBarStyle.Marquee;
            }
        }

        /// <summary>
        /// "ok", "cancel" or "ok-cancel".
        /// </summary>
        public void SetButtons(string buttons)
        {
            // Null counts as "ok". Matching is by substring and ignores case, so "OK-Cancel" shows
            // both buttons and a text with neither word shows no button.
            buttons = (buttons ?? "ok").ToLowerInvariant();
            ok.Visible = buttons.Contains("ok");
            cancel.Visible = buttons.Contains("cancel");
            ok.Location = new Point(cancel.Visible ? 252 : 333, 112);
        }
    }
}
