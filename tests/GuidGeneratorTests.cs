/*
 * Expects a GUID in the box and on the clipboard once the form is shown. Clicking the accept
 * button must replace it with a new GUID that parses, copy it to the clipboard and select it.
 */
using System;
using System.Windows.Forms;
using GuidGenerator;
using Xunit;

namespace Tests {
	public class GuidGeneratorTests {
		[Fact]
		public void GenerateAnotherPutsANewGuidInTheBoxAndOnTheClipboard() {
			using(Form1 form = new Form1()) {
				form.Show();
				TextBox box = (TextBox)form.Controls["textBoxGuid"];
				string first = box.Text;
				Assert.Equal(first, Clipboard.GetText());
				((Button)form.AcceptButton).PerformClick();
				Assert.NotEqual(first, box.Text);
				Guid.Parse(box.Text);
				Assert.Equal(box.Text, Clipboard.GetText());
				Assert.Equal(box.Text, box.SelectedText);
			}
		}
	}
}
