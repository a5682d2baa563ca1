/*
 * Runs the patch engine end to end in a random temporary folder that holds a fake install. The
 * constructor routes every ApplyPatch event into one log and sets a wait handle on Finished. Run
 * starts a patch, then blocks until that signal arrives and PatchInProgress clears, so several
 * runs can share one patcher. Tests then check the files on disk and the log lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TORVEZA.Patch;
using Xunit;

namespace Tests {
	public class PatchEngineTests {
		/// <summary>
		/// Implements IGamePatch for the tests. The key file is whatever KeyPath names, OnPostPatch
		/// counts its calls, and OnPrePatch throws while FailPrePatch is set.
		/// </summary>
		class Game : IGamePatch {
			public string KeyPath;
			public int PostPatched;
			public bool FailPrePatch;
			public AppConfig AppConfig() { return new AppConfig(); }
			public string KeyFileName { get { return "game.exe"; } }
			public string HashFileName { get { return "game.exe"; } }
			public string NewVersion { get { return "2"; } }
			public string OldVersion { get { return "1"; } }
			public string FileHash { get { return ""; } }
			public string KeyFilePathFragment { get { return @"bin\game.exe"; } }
			public bool ValidateKeyFilePath(string exePath) { return File.Exists(exePath); }
			public string FindKeyFilePath() { return KeyPath; }
			public DiskSpaceUsage DiskSpaceUsage { get { return new DiskSpaceUsage(1, 1, 1, 1, 1); } }
			public void OnPrePatch(string updateDirectory) { if(FailPrePatch) throw new IOException("hook failed"); }
			public void OnPostPatch(string updateDirectory) { PostPatched++; }
		}

		/// <summary>
		/// Engine bytes are read from the patch library's embedded resources under the name Dll.
		/// </summary>
		static readonly byte[] Engine = (byte[])new ResourceManager("TORVEZA.Patch.Properties.Resources.SupremeCommanderFA", typeof(ApplyPatch).Assembly).GetObject("Dll");
		readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		readonly Game game = new Game();
		readonly List<string> log = new List<string>();
		readonly AutoResetEvent finished = new AutoResetEvent(false);
		bool succeeded;
		int finishings;
		ApplyPatch patcher;

		public PatchEngineTests() {
			Directory.CreateDirectory(Path.Combine(root, "bin"));
			File.WriteAllText(Path.Combine(root, "bin", "game.exe"), "game");
			game.KeyPath = root + @"\bin\game.exe";
			patcher = new ApplyPatch(game);
			patcher.FilePatching += s => log.Add("file " + s);
			patcher.FileProgressChanged += p => log.Add("file% " + p);
			patcher.OverallProgressChanged += p => log.Add("overall% " + p);
			patcher.ProgressMessage += s => log.Add("progress " + s.Trim());
			patcher.WarningMessage += s => log.Add("warning " + s);
			patcher.ErrorMessage += s => log.Add("error " + s.Trim());
			// The handler stores the result before calling Set, so Run reads the outcome of the
			// run it waited for. finishings counts every Finished raised.
			patcher.Finished += success => { succeeded = success; finishings++; finished.Set(); };
		}

		/// <summary>
		/// Writes a header line, then for each name and text pair: the UTF-8 byte count, a space,
		/// the name, a newline and the text. Patch("a", "xy") gives "TPATCH 1\n2 a\nxy", and no
		/// arguments give only the header. Arguments must come in pairs.
		/// </summary>
		static byte[] Patch(params string[] nameAndText) {
			StringBuilder patch = new StringBuilder("TPATCH 1\n");
			for(int i = 0; i < nameAndText.Length; i += 2)
				patch.Append(Encoding.UTF8.GetByteCount(nameAndText[i + 1])).Append(' ').Append(nameAndText[i]).Append('\n').Append(nameAndText[i + 1]);
			return Encoding.UTF8.GetBytes(patch.ToString());
		}

		bool Run(bool safeMode, byte[] engine, byte[] patch) {
			patcher.Patch(safeMode, engine, patch);
			Assert.True(finished.WaitOne(TimeSpan.FromSeconds(20)));
			// Patch ignores a call while the last run's thread is still ending.
			while(patcher.PatchInProgress)
				Thread.Sleep(10);
			return succeeded;
		}

		string Read(string name) {
			return File.ReadAllText(Path.Combine(root, name));
		}

		[Fact]
		public void APatchWritesItsFilesBelowTheUpdateFolder() {
			File.WriteAllText(Path.Combine(root, "bin", "data.txt"), "old");
			Assert.True(Run(false, Engine, Patch(@"bin\data.txt", "new data", @"maps\new.map", "map")));
			Assert.Equal("new data", Read("bin/data.txt"));
			Assert.Equal("map", Read("maps/new.map"));
			// The log must show one progress line per file and a warning for maps\new.map, which
			// did not exist before. Overall progress reaches 50 after the first of two files and
			// 100 after the second.
			Assert.Equal(new[] { "file% 0", "overall% 0", "progress 'bin\\data.txt'", "file% 0", "file bin\\data.txt", "file% 0", "file% 100", "overall% 50",
				"progress 'maps\\new.map'", "warning File 'maps\\new.map' is new", "file% 0", "file maps\\new.map", "file% 0", "file% 100", "overall% 100", "file% 100" }, log);
			// Nothing the engine used may remain in bin, and the post-patch hook ran exactly once.
			Assert.False(File.Exists(Path.Combine(root, "bin", "patchw32.torveza.dll")));
			Assert.False(File.Exists(Path.Combine(root, "bin", "game.patch")));
			Assert.Equal(1, game.PostPatched);
		}

		[Fact]
		public void FailuresAreReportedAndSafeModePutsFilesBack() {
			// A corrupt patch.
			Assert.False(Run(false, Engine, Encoding.UTF8.GetBytes("not a patch")));
			Assert.Contains("error Patch file is corrupt", log);
			Assert.Contains("progress ----- Patch File Processing Aborted -----", log);

			// Abort while the second file starts; safe mode puts the first one back.
			log.Clear();
			File.WriteAllText(Path.Combine(root, "one.txt"), "old one");
			File.WriteAllText(Path.Combine(root, "two.txt"), "old two");
			patcher.FilePatching += name => { if(name == "two.txt") patcher.Abort(); };
			// Abort runs inside the FilePatching handler when two.txt starts, after one.txt is
			// already written. Safe mode must restore one.txt and leave two.txt as it was.
			Assert.False(Run(true, Engine, Patch("one.txt", "new one", "two.txt", "new two")));
			Assert.Equal("old one", Read("one.txt"));
			Assert.Equal("old two", Read("two.txt"));
			Assert.Contains("progress Restored 'one.txt'", log);
			// The log describes the old content of the aborted file: "old two" is 7 bytes, and its
			// MD5 appears as lowercase hex with no dashes.
			Assert.Contains("progress two.txt file byte count 7", log);
			Assert.Contains("progress two.txt file md5 hash " + BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("old two"))).Replace("-", "").ToLower(), log);

			// An engine that cannot be loaded.
			log.Clear();
			// These three bytes are not a library that can be loaded. The abort handler stays
			// subscribed, but the empty patch names no file.
			Assert.False(Run(false, new byte[] { 1, 2, 3 }, Patch()));
			Assert.Contains("error Can not load patchw32.torveza.dll Error Code = 193", log);
		}

		[Fact]
		public void AFailingHookOrEngineStepFinishesOnceAsFailed() {
			// The pre-patch hook throws: nothing is patched.
			File.WriteAllText(Path.Combine(root, "bin", "data.txt"), "old");
			game.FailPrePatch = true;
			Assert.False(Run(false, Engine, Patch(@"bin\data.txt", "new")));
			Assert.Equal("old", Read("bin/data.txt"));
			Assert.Equal(1, finishings);

			// After a run that succeeded, a run whose engine start throws is no success.
			game.FailPrePatch = false;
			Assert.True(Run(false, Engine, Patch(@"bin\data.txt", "new")));
			// The log order above shows a progress event comes before any file is written, so this
			// throws first.
			patcher.FileProgressChanged += percent => { throw new IOException("subscriber failed"); };
			Assert.False(Run(false, Engine, Patch(@"bin\data.txt", "newer")));
			// Finished fires once per run: the failed hook run, the successful run and this one.
			Assert.Equal(3, finishings);
		}
	}
}
