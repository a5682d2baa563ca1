using System;
using EvsaLia.ClientHandlers;
using TalmeNiaCommunicationsLib;

namespace Examples {
	/// <summary>
	/// Does the host's part: Examples.exe handlers COMMAND VALUE [COMMAND VALUE ...] registers the
	/// three handlers, hands in one message a pair and prints what each subscriber receives.
	/// </summary>
	static class HandlersExample {
		public static int Run(string[] args) {
			ClientManager manager = new ClientManager();
			manager.RegisterHandler(new ChangePassword());
			manager.RegisterHandler(new EmailUsername());
			manager.RegisterHandler(new ResetPassword());
			ChangePassword.OnChangePassword += result => Console.WriteLine("OnChangePassword: " + result);
			EmailUsername.OnEmailUsername += result => Console.WriteLine("OnEmailUsername: " + result);
			ResetPassword.OnResetPassword += result => Console.WriteLine("OnResetPassword: " + result);
			for(int i = 0; i + 1 < args.Length; i += 2) {
				Commands command = (Commands)Enum.Parse(typeof(Commands), args[i]);
				manager.Receive(1, new CommandMessage(command, bool.Parse(args[i + 1])));
			}
			return 0;
		}
	}
}
