/*
 * Drives the patch window against a fake install registered under the current user, then checks
 * the localized string lookup. The window fills the key file box from the registered install
 * folder. Its results show up later in labelMessage and textBoxLog, so the test pumps messages
 * while it waits.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using TORVEZA.Globalization;
using TORVEZA.Patch.Test;
using Xunit;

namespace Tests {
	public class PatcherWindowTests {
		const string GameKey = @"SOFTWARE\THQ\Gas Powered Games\Supreme Commander - Forged Alliance";

		/// <summary>
		/// Calls DoEvents so the window's messages run on this thread, polling every 10 ms for up
		/// to 20 seconds. It then asserts once more, so a timeout fails the test.
		/// </summary>
		static void WaitFor(Func<bool> condition) {
			Stopwatch watch = Stopwatch.StartNew();
			while(!condition() && watch.Elapsed < TimeSpan.FromSeconds(20)) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		[Fact]
		public void TheWindowFindsTheKeyFileAndAFailedStartIsLogged() {
			string install = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string exe = Path.Combine(install, @"Supreme Commander - Forged Alliance\bin\ForgedAlliance.exe");
			Directory.CreateDirectory(Path.GetDirectoryName(exe));
			// This content matches no version the window accepts, so the start reports a version
			// error.
			File.WriteAllText(exe, "not a listed version");
			Registry.CurrentUser.CreateSubKey(GameKey).SetValue("InstallationDirectory", install);
			try {
				using(PatchForm form = new PatchForm(false, false)) {
					Assert.Equal("TORVEZA.Patch", form.Text);
					Assert.Equal(exe, form.Controls["textBoxKeyFile"].Text);
					Control start = form.Controls["buttonStart"], message = form.Controls["labelMessage"], log = form.Controls["textBoxLog"];
					form.Show();
					// The game's config starts the patch once the window is shown.
					WaitFor(() => start.Enabled && message.Text.Length > 0);
					Assert.Equal("Error: Unable to find version 3596,3599", message.Text);
					Assert.Contains("Error: Unable to find version 3596,3599", log.Text);

					// With the box empty, the next start must fail to locate the file instead.
					form.Controls["textBoxKeyFile"].Text = "";
					((Button)start).PerformClick();
					WaitFor(() => start.Enabled && message.Text.Contains("locate"));
					Assert.Equal("Error: Unable to locate ForgedAlliance.exe", message.Text);
				}
			} finally {
				Registry.CurrentUser.DeleteSubKey(GameKey);
			}
		}

		[Fact]
		public void LocalizeStringUsesTheTableOfTheUILanguage() {
			CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
			try {
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
				// Under en-US, a "<LOC id>" tag is looked up in the table and its trailing default
				// ignored. An unknown id yields the default, and untagged text comes back
				// unchanged.
				Assert.Equal("Close", LocalizeString.Get("<LOC patch_01>not from the table"));
				Assert.Equal("default", LocalizeString.Get("<LOC no_such_id>default"));
				Assert.Equal("plain text", LocalizeString.Get("plain text"));
				Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
				// Under de-DE the same id falls back to the default.
				Assert.Equal("default", LocalizeString.Get("<LOC patch_01>default"));
			} finally {
				Thread.CurrentThread.CurrentUICulture = culture;
			}
		}
	}
}
