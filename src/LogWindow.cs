/*
 * Collects timestamped log lines from any thread into a shared buffer and shows them in a form
 * that a one-second UI timer redraws. WriteLine appends to the buffer under a lock and sets a
 * flag. On each tick, if the flag is set, the timer copies the whole buffer, replaces the text box
 * contents, scrolls to the end and shows the window. Clear swaps in a new, empty buffer, and Save
 * writes the buffer's non-empty lines to a chosen file as UTF-8.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace PeldaDex.Common
{
    public class LogWindow : System.Windows.Forms.Form
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so the tick handler can touch the
        /// text box directly; WriteLine touches no controls.
        /// </summary>
        private System.Windows.Forms.Timer refreshTimer = new System.Windows.Forms.Timer();
        private System.Text.StringBuilder logBuffer = new System.Text.StringBuilder();
        /// <summary>
        /// Set by WriteLine and cleared by the tick, both under the buffer lock; it tells the tick
        /// whether the display is behind the buffer.
        /// </summary>
        private bool updated = false;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox textBox;
        private System.Windows.Forms.Button clearButton;
        private System.Windows.Forms.Button saveButton;

        public LogWindow()
        {
            InitializeComponent();

            // With a 1000 ms interval the box is redrawn at most once a second, however many lines
            // are written between ticks.
            this.refreshTimer.Interval = 1000;
            this.refreshTimer.Tick += new System.EventHandler(this.refreshTimer_Tick);
            this.refreshTimer.Start();
        }

        private void refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (this.updated)
                {
                    string contents = null;

                    lock (logBuffer)
                    {
                        contents = logBuffer.ToString();
                        // Cleared with the copy, so a line written after it is shown next tick.
                        updated = false;
                    }

                    // The whole text is replaced rather than appended, so each redraw costs time
                    // in proportion to the full buffer length.
                    textBox.Text = contents;

                    // Hackery to make the main log work like a log, always show the last line of the window.
                    textBox.SelectionStart = textBox.Text.Length > 1 ? textBox.Text.Length - 1 : 0;

                    // this scroll ensures that the last few characters are in-view.  This avoid
                    // the readers guessing to scroll to the bottom.
                    textBox.ScrollToCaret();

                    // A hidden window becomes visible again at the first tick after any new line
                    // is written.
                    if (!this.Visible)
                    {
                        this.Visible = true;
                    }
                }
            }
            catch // We cannot write the logs anyway so do nothing
            {
            }
        }

        public void WriteLine(string str)
        {
            lock (logBuffer)
            {
                // The timestamp and thread id are formatted inside the lock, so the lines' order
                // in the buffer matches the order in which they were appended.
                str = string.Format("{0} [{1}]: {2}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, str);
                logBuffer.AppendLine(str);
                updated = true;
            }
        }

        private void clearButton_Click(object sender, System.EventArgs e)
        {
            lock (logBuffer)
            {
                // Clear does not reset updated, so a flag still set from earlier writes makes the
                // next tick redraw from the new, empty buffer.
                logBuffer = new StringBuilder();
            }
            textBox.Text = "";
        }

        private void saveButton_Click(object sender, System.EventArgs e)
        {
            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.DefaultExt = "txt";
            saveDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // With OverwritePrompt off, choosing an existing file gives no confirmation.
            saveDialog.OverwritePrompt = false;
            saveDialog.Title = "Save Log...";
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                lock (logBuffer)
                {
                    // The file is written while the buffer lock is held, so any thread calling
                    // WriteLine waits until the save finishes.
                    Stream logFileStream = saveDialog.OpenFile();
                    using (StreamWriter logWriter = new StreamWriter(logFileStream, Encoding.UTF8))
                    {
                        logWriter.NewLine = "\r\n";
                        // Splitting on both CR and LF with RemoveEmptyEntries drops blank lines,
                        // and each line is rewritten with CRLF; "a\r\n\r\nb\r\n" saves as two
                        // lines, "a" and "b".
                        foreach (string line in logBuffer.ToString().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            logWriter.WriteLine(line);
                        }
                        logWriter.Flush();
                        logWriter.Close();
                    }
                }
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.textBox = new System.Windows.Forms.RichTextBox();
            this.clearButton = new System.Windows.Forms.Button();
            this.saveButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox.Location = new System.Drawing.Point(12, 12);
            this.textBox.Name = "textBox";
            this.textBox.Size = new System.Drawing.Size(571, 457);
            this.textBox.TabIndex = 0;
            this.textBox.Text = "";
            // 
            // clearButton
            // 
            this.clearButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.clearButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.clearButton.Location = new System.Drawing.Point(514, 476);
            this.clearButton.Name = "clearButton";
            this.clearButton.Size = new System.Drawing.Size(68, 27);
            this.clearButton.TabIndex = 1;
            this.clearButton.Text = "Clear";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // saveButton
            // 
            this.saveButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.saveButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.saveButton.Location = new System.Drawing.Point(441, 476);
            this.saveButton.Name = "saveButton";
            this.saveButton.Size = new System.Drawing.Size(67, 27);
            this.saveButton.TabIndex = 2;
            this.saveButton.Text = "Save...";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // LogWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(595, 507);
            this.ControlBox = false;
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.textBox);
            this.Name = "LogWindow";
            this.ShowIcon = false;
            this.Text = "LogWindow";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
