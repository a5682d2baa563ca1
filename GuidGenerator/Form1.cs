/*
 * Shows a new random GUID in a read-only text box on a fixed-size window, selects it and copies it
 * to the clipboard, both on opening and on each Generate click; Enter triggers Generate, Escape
 * triggers Close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GuidGenerator {
	public class Form1 : Form {
		#region Fields
		private IContainer components;
		private TextBox textBoxGuid;
		private Button buttonGenerate;
		private Button buttonClose;
		#endregion Fields

		#region Methods
		protected override void Dispose(Boolean disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			textBoxGuid = new TextBox();
			buttonGenerate = new Button();
			buttonClose = new Button();
			SuspendLayout();
			textBoxGuid.Location = new Point(36, 34);
			textBoxGuid.Name = "textBoxGuid";
			textBoxGuid.ReadOnly = true;
			textBoxGuid.Size = new Size(297, 20);
			textBoxGuid.TabIndex = 0;
			buttonGenerate.Location = new Point(134, 60);
			buttonGenerate.Name = "buttonGenerate";
			buttonGenerate.Size = new Size(118, 23);
			buttonGenerate.TabIndex = 1;
			buttonGenerate.Text = "Generate Another";
			buttonGenerate.UseVisualStyleBackColor = true;
			buttonGenerate.Click += buttonGenerate_Click;
			buttonClose.DialogResult = DialogResult.Cancel;
			buttonClose.Location = new Point(258, 60);
			buttonClose.Name = "buttonClose";
			buttonClose.Size = new Size(75, 23);
			buttonClose.TabIndex = 2;
			buttonClose.Text = "Close";
			buttonClose.UseVisualStyleBackColor = true;
			buttonClose.Click += buttonClose_Click;
			AcceptButton = buttonGenerate;
			AutoScaleDimensions = new SizeF(6, 13);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonClose;
			ClientSize = new Size(381, 110);
			Controls.Add(buttonClose);
			Controls.Add(buttonGenerate);
			Controls.Add(textBoxGuid);
			MaximizeBox = false;
			MaximumSize = new Size(389, 144);
			MinimumSize = new Size(389, 144);
			Name = "Form1";
			Text = "Guid Generator";
			ResumeLayout(false);
			PerformLayout();
		}

		public Form1() {
			InitializeComponent();
			textBoxGuid.Text = Guid.NewGuid().ToString();
			// Focusing first keeps the whole selection visible, since a text box hides its
			// selection when unfocused.
			textBoxGuid.Select();
			textBoxGuid.SelectAll();
			// Clipboard access needs an STA thread; a clipboard that another process holds is left
			// as it is.
			try {
				Clipboard.SetText(textBoxGuid.Text);
			} catch(ExternalException) {
			}
		}

		private void buttonGenerate_Click(Object sender, EventArgs e) {
			// Repeats the constructor's steps, so each click replaces the shown GUID, keeps it
			// selected and overwrites the clipboard text.
			textBoxGuid.Text = Guid.NewGuid().ToString();
			textBoxGuid.Select();
			textBoxGuid.SelectAll();
			try {
				Clipboard.SetText(textBoxGuid.Text);
			} catch(ExternalException) {
			}
		}

		private void buttonClose_Click(Object sender, EventArgs e) {
			Close();
		}
		#endregion Methods
	}
}
