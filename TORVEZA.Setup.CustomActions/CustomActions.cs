/*
 * Installer custom actions that run during a Windows Installer setup through the
 * System.Configuration.Install framework. Install resolves the install folder from the static sDir
 * or the targetdir parameter, and stores the client executable path under one registry key in both
 * the machine and user hives. It then deletes a leftover desktop shortcut once per process, can
 * open the readme and launch the client, deletes a stale usr.torveza file, and grants the Users
 * group non-inheriting rights on the install folder. Uninstall reads the stored path back through
 * GetRegDir to delete that user file, then removes the registry keys.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.ComponentModel;
using System.Configuration.Install;

namespace TORVEZA.Setup.CustomActions
{
	[RunInstaller(true)]
	public class CustomActions : Installer
	{
		/// <summary>
		/// Install folder shared by every instance in the process. When it is still blank, Install
		/// fills it from the targetdir parameter, which must end in a path separator because file
		/// names are appended to it directly.
		/// </summary>
		public static string sDir="";
		/// <summary>
		/// Limits the leftover-shortcut cleanup to one run per process. The flag is set before any
		/// shortcut work starts, so a failed attempt is not retried.
		/// </summary>
		private static bool sShortcutCheck = false;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		public CustomActions()
		{
			InitializeComponent();
		}

		#region Logging Code
		/// <summary>
		/// Empty logging hook: calls to it only evaluate their arguments.
		/// </summary>
		public static void TestLog(string log)
		{
		}
		#endregion

		public override void Install(IDictionary stateSaver)
		{
			// The base installer runs first, so its nested installers finish before the custom
			// steps start.
			base.Install (stateSaver);
			
			try
			{
				bool bCreateShortcut = false;

				//---- Shortcuts
				try
				{
					// Only the presence of a SHORTCUT key counts, compared case-insensitively; its
					// value is ignored.
					foreach(object obj in Context.Parameters.Keys)
					{
						if(obj.ToString().ToUpper()== "SHORTCUT")
						{
							bCreateShortcut = true;
						}
					}
				}
				catch(Exception)
				{
				}

				try
				{
					// A non-blank sDir set earlier takes precedence over the targetdir parameter.
					if(sDir.Trim() == "" )
						sDir = Context.Parameters["targetdir"];
				}
				catch(Exception)
				{
				}
		
				// Plain concatenation: a targetdir of C:\App\ gives C:\App\ followed by the client
				// file name, while a folder without a trailing separator would merge the two
				// names.
				string dir = sDir + "TORVEZA.Multiplayer.Client.exe";

				//---- Register the loader app in the registry so we can auto-launch it when needed.
				try
				{
					string reg_base = @"Software\TORVEZA\TORVEZANet";
					// The key is created when missing so that the writable OpenSubKey call below
					// does not return null.
					if(Registry.LocalMachine.OpenSubKey(reg_base) == null )
						Registry.LocalMachine.CreateSubKey( reg_base );
					Registry.LocalMachine.OpenSubKey( reg_base, true).SetValue("TORVEZANetPath", dir );

					// We also write this to current user for work-around for vista limitation.
					if(Registry.CurrentUser.OpenSubKey(reg_base) == null )
						Registry.CurrentUser.CreateSubKey( reg_base );
					Registry.CurrentUser.OpenSubKey( reg_base, true).SetValue("TORVEZANetPath", dir );
				}
				catch
				{
					// no permissions to do registry, this may cause file association to not work
				}
				
				//---- Remove residual shortcuts, if any
				try
				{
					// Locking on the type object serializes the check across all instances, since
					// they share the static flag.
					lock(typeof(CustomActions))
					{
						TestLog("Began custom actions check");
						if(sShortcutCheck == false)
						{
							TestLog("Checking registry.");
							// The presence of the install_allusers key selects the all-users
							// desktop instead of the current user's desktop.
							bool bAllUsers = (Registry.LocalMachine.OpenSubKey( @"software\TORVEZA\install_allusers", false ) != null);
							TestLog("All users: " + bAllUsers.ToString());
							
							TestLog("Did not find (install_vista)");
							sShortcutCheck = true;
							
							TestLog("evaluating insta_shortcut");
							// The shortcut is deleted only when the install_shortcut key is
							// absent. When the key exists, the key itself is deleted instead and
							// the shortcut is left in place.
							if(Registry.LocalMachine.OpenSubKey(  @"software\TORVEZA\install_shortcut", false ) == null)
							{
								TestLog("insta_shortcut reg found");
								if(bAllUsers == false)
								{
									string strShortCut = Environment.GetFolderPath(Environment.SpecialFolder.Desktop).Trim() + @"\TORVEZANet - Supreme Commander.lnk";
									if(File.Exists(strShortCut))
									{
										File.Delete(strShortCut);
										sShortcutCheck = true;
									}
								}
								else
								{
									string strShortCut = AllUsersDesktop() + @"\TORVEZANet - Supreme Commander.lnk";	
									if(File.Exists(strShortCut))
									{
										File.Delete(strShortCut);
										sShortcutCheck = true;
									}
								}
							}
							else
							{
								TestLog("install_shortcut reg not found");
								sShortcutCheck = true;
								Registry.LocalMachine.DeleteSubKey(  @"software\TORVEZA\install_shortcut", false );
							}
						}
					}
				}

				catch(Exception ex)
				{
					TestLog(ex.Message + "\r\n" + ex.StackTrace);
				}

				// The readme and launch steps build their paths from targetdir directly rather
				// than from sDir.
				if (Context.IsParameterTrue("readme"))
				{
					// Show READ ME
					Process.Start(Context.Parameters["targetdir"] + "readme.txt");
				}

				if (Context.IsParameterTrue("launch"))
				{
					// LAUNCH
					ProcessStartInfo info = new ProcessStartInfo(dir);
					// The client starts with the install folder as its working directory.
					info.WorkingDirectory = Context.Parameters["targetdir"];
					Process.Start(info);
				}

				// Remove any stale usr.torveza file if it exists before finishing the install.
				try
				{
					string torveza = sDir + "usr.torveza";
					if( File.Exists( torveza ) )
					{
						File.Delete( torveza );
					}
				}
				catch(Exception)
				{
				}

				if (Context.IsParameterTrue("DESKTOP_SHORTCUT") || bCreateShortcut)
				{
				}

				// Let users create their own files in the application folder; the rule is not
				// inherited and grants no delete, so the installed files stay as they are.
				// see warning: http://support.microsoft.com/kb/926470
				try
				{
					// The folder part of the executable path, i.e. the install folder without its
					// trailing separator.
					string dir_install = Path.GetDirectoryName(dir);
					string dir_test = Directory.GetParent( dir_install ).FullName;
					// The existing ACL is read and changed in place so other entries are kept.
					// SetAccessRule replaces any existing Allow rule for Users rather than adding
					// a second one.
					System.Security.AccessControl.DirectorySecurity sec = Directory.GetAccessControl( dir_install, System.Security.AccessControl.AccessControlSections.All);
					sec.SetAccessRule(new System.Security.AccessControl.FileSystemAccessRule( "Users",
						System.Security.AccessControl.FileSystemRights.ReadData |
						System.Security.AccessControl.FileSystemRights.WriteData |
						System.Security.AccessControl.FileSystemRights.AppendData |
						System.Security.AccessControl.FileSystemRights.ReadExtendedAttributes |
						System.Security.AccessControl.FileSystemRights.WriteExtendedAttributes |
						System.Security.AccessControl.FileSystemRights.ExecuteFile |
						System.Security.AccessControl.FileSystemRights.ReadAttributes |
						System.Security.AccessControl.FileSystemRights.WriteAttributes |
						System.Security.AccessControl.FileSystemRights.ReadPermissions,
						System.Security.AccessControl.InheritanceFlags.None,
						System.Security.AccessControl.PropagationFlags.None,
						System.Security.AccessControl.AccessControlType.Allow));
					Directory.SetAccessControl( dir_install, sec );
				}
				catch
				{
					// if we don't have permissions, ignore the error.  It just means we install as an admin and they aren't.
				}
			}
			catch(Exception ex)
			{
				// A failure that escapes the inner handlers is only shown to the user. Install
				// still returns normally, so the setup is not rolled back by it.
				MessageBox.Show(ex.ToString());
			}
		}

		/// <summary>
		/// Reads the all-users desktop folder from the machine Shell Folders key. A missing key, a
		/// missing value or any other error yields an empty string.
		/// </summary>
		private string AllUsersDesktop()
		{
			try
			{
				string regkeyBase = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
				if(Registry.LocalMachine.OpenSubKey( regkeyBase ) == null)
				{
					return "";
				}

				string desktop = Registry.LocalMachine.OpenSubKey( regkeyBase, false ).GetValue("Common Desktop").ToString();
				TestLog(desktop);
				return desktop;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// The same lookup as AllUsersDesktop, for the Common Programs folder.
		/// </summary>
		private string AllUsersPrograms()
		{
			try
			{
				string regkeyBase = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
				if(Registry.LocalMachine.OpenSubKey( regkeyBase ) == null )
				{
					return "";
				}
				
				string programs = Registry.LocalMachine.OpenSubKey( regkeyBase, false ).GetValue("Common Programs").ToString();
				TestLog(programs);
				return programs;
			}
			catch
			{
				return "";
			}
		}

		
		/// <summary>
		/// Returns the folder part of the stored client path, including its trailing backslash; for
		/// example, C:\App\client.exe gives C:\App\. Any error, such as a missing value, gives
		/// null. It creates the key when missing, which needs write access.
		/// </summary>
		private string GetRegDir()
		{
			try
			{
				string reg_base = @"Software\TORVEZA\TORVEZANet";
				if(Registry.LocalMachine.OpenSubKey(reg_base) == null )
					Registry.LocalMachine.CreateSubKey( reg_base );
				string dir = Registry.LocalMachine.OpenSubKey( reg_base, true).GetValue("TORVEZANetPath").ToString();
				dir = dir.Substring(0, dir.LastIndexOf(@"\") + 1);
				return dir;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Directory.Exists returns false for a null folder, so a failed GetRegDir skips the file
		/// deletion. The machine-key deletions are guarded one by one, while a failure in the
		/// current-user deletions silently ends the method.
		/// </summary>
		public override void Uninstall(IDictionary savedState)
		{
			try
			{
				base.Uninstall(savedState);
				// Remove userdata
				if(Directory.Exists(GetRegDir()))
				{
					
					// Remove TORVEZANet userfile
					string torveza = GetRegDir() + @"\usr.torveza";
					if( File.Exists( torveza ) )
					{
						File.Delete( torveza );
					}
				}

				// Clean up registry installation information
				try
				{
					Registry.LocalMachine.DeleteSubKey( @"Software\Bugsplat\torravik", false );
				}
				catch(Exception)
				{
				}

				try
				{
					Registry.LocalMachine.DeleteSubKey( @"Software\TORVEZA\TORVEZANet", false );
				}
				catch(Exception)
				{
				}
				
				Registry.CurrentUser.DeleteSubKey( @"Software\Bugsplat\torravik", false );
				Registry.CurrentUser.DeleteSubKey( @"Software\TORVEZA\TORVEZANet", false );
			}
			catch(Exception)
			{
			}
					
			
		}

		/// <summary>
		/// Follows the standard component disposal order: the designer container is released only
		/// on explicit disposal, and the base installer is disposed after it.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
