/*
 * Checks that ClientManager routes each received CommandMessage to the handler registered for its
 * command, and that the handler raises its class's static event with the boolean parameter.
 * Manager registers all three handlers before any message arrives. When an event has no
 * subscriber, the parameter is never read.
 */
using System.Collections.Generic;
using EvsaLia.ClientHandlers;
using TalmeNiaCommunicationsLib;
using Xunit;

namespace Tests {
	public class ClientHandlersTests {
		static ClientManager Manager() {
			ClientManager manager = new ClientManager();
			manager.RegisterHandler(new ChangePassword());
			manager.RegisterHandler(new EmailUsername());
			manager.RegisterHandler(new ResetPassword());
			return manager;
		}

		/// <summary>
		/// The events are static, so subscriptions outlive the test. The finally block removes them
		/// so that later tests start with no subscribers.
		/// </summary>
		[Fact]
		public void EachAnswerReachesTheSubscribersOfItsCommand() {
			List<string> got = new List<string>();
			ChangePasswordResponse change = r => got.Add("change " + r);
			EmailUsernameResponse email = r => got.Add("email " + r);
			ResetPasswordResponse reset = r => got.Add("reset " + r);
			ChangePassword.OnChangePassword += change;
			EmailUsername.OnEmailUsername += email;
			ResetPassword.OnResetPassword += reset;
			try {
				ClientManager manager = Manager();
				manager.Receive(7, new CommandMessage(Commands.resetPassword, false));
				manager.Receive(7, new CommandMessage(Commands.changePassword, true));
				manager.Receive(7, new CommandMessage(Commands.emailUsername, true));
				// Entries follow the order of the Receive calls, and each one shows its parameter
				// as True or False.
				Assert.Equal(new[] { "reset False", "change True", "email True" }, got);
			} finally {
				ChangePassword.OnChangePassword -= change;
				EmailUsername.OnEmailUsername -= email;
				ResetPassword.OnResetPassword -= reset;
			}
		}

		[Fact]
		public void WithoutSubscribersTheMessageIsDroppedUnread() {
			// A parameter that is no boolean would throw if it were read.
			ClientManager manager = Manager();
			manager.Receive(1, new CommandMessage(Commands.changePassword, "not read"));
			manager.Receive(1, new CommandMessage(Commands.emailUsername, "not read"));
			manager.Receive(1, new CommandMessage(Commands.resetPassword, "not read"));
		}
	}
}
