/*
 * Shows the patch window and drives one patch run through ApplyPatch. Start hands the key file
 * path and Safe Mode to ApplyPatch, which reports back through events raised on its own thread.
 * Each handler posts its work to the window thread, where it updates the file label, the two
 * owner-drawn progress panels, the message label and the log. A run ends in PatchFinished, which
 * re-enables Start and may close the window, and Start may also be pressed automatically once the
 * window is shown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TORVEZA.Patch.Properties;

namespace TORVEZA.Patch.Test {
    /// <summary>
    /// The patcher's window: the disclaimer, the key file, Safe Mode, Start and Abort, the file
    /// and overall progress, the last message and the details log.
    /// </summary>
    public class PatchForm : Form {
        #region Fields
        private IContainer components;
        private RichTextBox richTextBoxDisclaimer;
        private TextBox textBoxKeyFile;
        private Button buttonBrowse;
        private CheckBox checkBoxSafeMode;
        private ToolTip toolTip;
        private Label labelFile;
        private Panel panelFileProgress;
        private Label labelMessage;
        private Panel panelOverallProgress;
        private Button buttonStart;
        private Button buttonAbort;
        private Button buttonDetails;
        private Button buttonClose;
        private TextBox textBoxLog;
        /// <summary>
        /// Frame and fill images for both progress panels; the frame is drawn at full width, the
        /// fill cut to the percentage.
        /// </summary>
        private Bitmap progressFrame;
        private Bitmap progressBar;

        private readonly GameSpecific gameSpecific;
        private readonly ApplyPatch applyPatch;
        private readonly bool autoStart;
        private readonly bool autoClose;
        /// <summary>
        /// Percentages read by the panels' Paint handlers; they are written only on the window
        /// thread.
        /// </summary>
        private int fileProgress;
        private int overallProgress;
        /// <summary>
        /// Trimmed text of the most recent error in the current run; Start clears it and
        /// PatchFinished shows it.
        /// </summary>
        private string lastError;
        #endregion Fields

        #region Methods
        /// <summary>
        /// components owns the tooltip, so disposing it frees the tooltip as well.
        /// </summary>
        protected override void Dispose(Boolean disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The progress panels draw nothing themselves: their Paint handlers call DrawProgress with
        /// the current percentage, so a panel's Invalidate is enough to redraw it. Abort starts
        /// disabled and the log starts hidden.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            richTextBoxDisclaimer = new RichTextBox();
            textBoxKeyFile = new TextBox();
            buttonBrowse = new Button();
            checkBoxSafeMode = new CheckBox();
            toolTip = new ToolTip(components);
            labelFile = new Label();
            panelFileProgress = new Panel();
            labelMessage = new Label();
            panelOverallProgress = new Panel();
            buttonStart = new Button();
            buttonAbort = new Button();
            buttonDetails = new Button();
            buttonClose = new Button();
            textBoxLog = new TextBox();
            progressFrame = Resources.loader_green_frame;
            progressBar = Resources.loader_green;
            SuspendLayout();
            richTextBoxDisclaimer.Location = new Point(12, 12);
            richTextBoxDisclaimer.Name = "richTextBoxDisclaimer";
            richTextBoxDisclaimer.ReadOnly = true;
            richTextBoxDisclaimer.Size = new Size(496, 150);
            richTextBoxDisclaimer.TabIndex = 0;
            textBoxKeyFile.Location = new Point(12, 172);
            textBoxKeyFile.Name = "textBoxKeyFile";
            textBoxKeyFile.Size = new Size(400, 20);
            textBoxKeyFile.TabIndex = 1;
            buttonBrowse.Location = new Point(418, 170);
            buttonBrowse.Name = "buttonBrowse";
            buttonBrowse.Size = new Size(90, 23);
            buttonBrowse.TabIndex = 2;
            buttonBrowse.Text = StringTable.Browse;
            buttonBrowse.Click += buttonBrowse_Click;
            checkBoxSafeMode.Location = new Point(12, 200);
            checkBoxSafeMode.Name = "checkBoxSafeMode";
            checkBoxSafeMode.Size = new Size(200, 20);
            checkBoxSafeMode.TabIndex = 3;
            checkBoxSafeMode.Text = StringTable.SafeMode;
            toolTip.SetToolTip(checkBoxSafeMode, StringTable.SafeModeTip);
            labelFile.Location = new Point(12, 228);
            labelFile.Name = "labelFile";
            labelFile.Size = new Size(496, 16);
            panelFileProgress.Location = new Point(12, 248);
            panelFileProgress.Name = "panelFileProgress";
            panelFileProgress.Size = new Size(496, 16);
            panelFileProgress.Paint += (sender, e) => DrawProgress(e.Graphics, panelFileProgress.ClientRectangle, fileProgress);
            labelMessage.Location = new Point(12, 270);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(496, 16);
            panelOverallProgress.Location = new Point(12, 290);
            panelOverallProgress.Name = "panelOverallProgress";
            panelOverallProgress.Size = new Size(496, 16);
            panelOverallProgress.Paint += (sender, e) => DrawProgress(e.Graphics, panelOverallProgress.ClientRectangle, overallProgress);
            buttonStart.Location = new Point(12, 316);
            buttonStart.Name = "buttonStart";
            buttonStart.Size = new Size(90, 23);
            buttonStart.TabIndex = 4;
            buttonStart.Text = StringTable.Start;
            buttonStart.Click += buttonStart_Click;
            buttonAbort.Enabled = false;
            buttonAbort.Location = new Point(108, 316);
            buttonAbort.Name = "buttonAbort";
            buttonAbort.Size = new Size(90, 23);
            buttonAbort.TabIndex = 5;
            buttonAbort.Text = StringTable.Abort;
            buttonAbort.Click += buttonAbort_Click;
            buttonDetails.Location = new Point(322, 316);
            buttonDetails.Name = "buttonDetails";
            buttonDetails.Size = new Size(90, 23);
            buttonDetails.TabIndex = 6;
            buttonDetails.Text = StringTable.Details;
            buttonDetails.Click += buttonDetails_Click;
            buttonClose.Location = new Point(418, 316);
            buttonClose.Name = "buttonClose";
            buttonClose.Size = new Size(90, 23);
            buttonClose.TabIndex = 7;
            buttonClose.Text = StringTable.Close;
            buttonClose.Click += buttonClose_Click;
            textBoxLog.Location = new Point(12, 348);
            textBoxLog.Multiline = true;
            textBoxLog.Name = "textBoxLog";
            textBoxLog.ReadOnly = true;
            textBoxLog.ScrollBars = ScrollBars.Vertical;
            textBoxLog.Size = new Size(496, 80);
            textBoxLog.TabIndex = 8;
            textBoxLog.Visible = false;
            AutoScaleDimensions = new SizeF(6, 13);
            AutoScaleMode = AutoScaleMode.Font;
            BackgroundImage = Resources.background;
            ClientSize = new Size(520, 440);
            Controls.Add(richTextBoxDisclaimer);
            Controls.Add(textBoxKeyFile);
            Controls.Add(buttonBrowse);
            Controls.Add(checkBoxSafeMode);
            Controls.Add(labelFile);
            Controls.Add(panelFileProgress);
            Controls.Add(labelMessage);
            Controls.Add(panelOverallProgress);
            Controls.Add(buttonStart);
            Controls.Add(buttonAbort);
            Controls.Add(buttonDetails);
            Controls.Add(buttonClose);
            Controls.Add(textBoxLog);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = Resources.torveza;
            MaximizeBox = false;
            Name = "PatchForm";
            Shown += PatchForm_Shown;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// autoStart and autoClose are on when the command line or the game's config asks for them.
        /// </summary>
        public PatchForm(bool autoStart, bool autoClose) {
            gameSpecific = new GameSpecific();
            applyPatch = new ApplyPatch(gameSpecific);
            AppConfig config = gameSpecific.AppConfig();
            // Either the caller or the game's config is enough to turn each option on.
            this.autoStart = autoStart || config.autoStart;
            this.autoClose = autoClose || config.autoClose;
            InitializeComponent();
            Text = applyPatch.PatchTitle;
            // The disclaimer resource holds RTF as bytes, decoded with the system's default code
            // page.
            richTextBoxDisclaimer.Rtf = Encoding.Default.GetString((byte[])Resources.ResourceManager.GetObject(gameSpecific.Disclaimer, Resources.Culture));
            textBoxKeyFile.Text = applyPatch.KeyFilePath;
            // ApplyPatch raises its events on its own thread; each is handled on the window's.
            applyPatch.FilePatching += name => OnWindowThread(() => labelFile.Text = name);
            applyPatch.FileProgressChanged += percent => OnWindowThread(() => { fileProgress = percent; panelFileProgress.Invalidate(); });
            applyPatch.OverallProgressChanged += percent => OnWindowThread(() => { overallProgress = percent; panelOverallProgress.Invalidate(); });
            applyPatch.ProgressMessage += message => OnWindowThread(() => Log(message, message));
            applyPatch.WarningMessage += message => OnWindowThread(() => Log(message, StringTable.Warning + " " + message));
            applyPatch.ErrorMessage += message => OnWindowThread(() => { lastError = message.Trim(); Log(message, StringTable.Error + " " + message); });
            applyPatch.Finished += success => OnWindowThread(() => PatchFinished(success));
        }

        /// <summary>
        /// BeginInvoke posts the action without making ApplyPatch's thread wait. Before the handle
        /// exists, or after disposal, the update is dropped, since BeginInvoke needs a live handle.
        /// </summary>
        private void OnWindowThread(Action action) {
            if (IsHandleCreated && !IsDisposed) {
                BeginInvoke(action);
            }
        }

        /// <summary>
        /// message goes to the label, logLine to the log; for a warning "disk full\n" the label
        /// reads "disk full" and the log gets the Warning text, a space, "disk full" and one line
        /// break.
        /// </summary>
        private void Log(string message, string logLine) {
            labelMessage.Text = message.Trim();
            textBoxLog.AppendText(logLine.TrimEnd('\n') + Environment.NewLine);
        }

        /// <summary>
        /// Multiplies before dividing so small values survive integer division: 496 px at 1 percent
        /// gives 4 px, at 50 percent 248 px. Values from 0 to 100 keep the fill inside the frame.
        /// </summary>
        private void DrawProgress(Graphics graphics, Rectangle bounds, int percent) {
            graphics.DrawImage(progressFrame, bounds);
            graphics.DrawImage(progressBar, new Rectangle(bounds.X, bounds.Y, bounds.Width * percent / 100, bounds.Height));
        }

        private void PatchFinished(bool success) {
            // On failure this shows the run's last error, or, when none came, whatever message the
            // label already held.
            labelMessage.Text = success ? StringTable.Finished : StringTable.Error + " " + (lastError ?? labelMessage.Text);
            buttonStart.Enabled = true;
            buttonAbort.Enabled = false;
            // The window closes by itself only after a successful run with autoClose on.
            if (success && autoClose) {
                Close();
            }
        }

        /// <summary>
        /// Starting from Shown rather than the constructor means the handle exists, so
        /// OnWindowThread does not drop the run's first updates.
        /// </summary>
        private void PatchForm_Shown(Object sender, EventArgs e) {
            if (autoStart) {
                buttonStart_Click(this, EventArgs.Empty);
            }
        }

        private void buttonStart_Click(Object sender, EventArgs e) {
            // Taken from the text box on every Start, so typed or browsed changes count.
            applyPatch.KeyFilePath = textBoxKeyFile.Text;
            // Cleared so that a failure in this run is not reported with an earlier run's error.
            lastError = null;
            buttonStart.Enabled = false;
            buttonAbort.Enabled = true;
            applyPatch.Patch(checkBoxSafeMode.Checked, Resources.Dll, Resources.patch);
        }

        private void buttonAbort_Click(Object sender, EventArgs e) {
            applyPatch.Abort();
        }

        private void buttonBrowse_Click(Object sender, EventArgs e) {
            using (OpenFileDialog dialog = new OpenFileDialog()) {
                dialog.Filter = applyPatch.KeyFileBrowseFilter;
                // The dialog opens at the path currently in the text box.
                dialog.FileName = textBoxKeyFile.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK) {
                    textBoxKeyFile.Text = dialog.FileName;
                }
            }
        }

        private void buttonDetails_Click(Object sender, EventArgs e) {
            textBoxLog.Visible = !textBoxLog.Visible;
        }

        private void buttonClose_Click(Object sender, EventArgs e) {
            Close();
        }
        #endregion Methods
    }
}
