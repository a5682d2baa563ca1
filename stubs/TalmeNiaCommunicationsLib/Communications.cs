// Stand-in for the outside communications library TalmeNiaCommunicationsLib: only the members the
// client handlers use, plus handing a received message on to the handler of its command. No
// network and no server.
using System;
using System.Collections.Generic;

namespace TalmeNiaCommunicationsLib {
	public enum Commands {
		changePassword,
		emailUsername,
		resetPassword
	}

	/// <summary>A command and its parameters, as received from the server.</summary>
	public class CommandMessage {
		private readonly object[] parameters;
		public CommandMessage(Commands command, params object[] parameters) {
			Command = command;
			this.parameters = parameters;
		}
		public Commands Command { get; private set; }
		public object[] GetParams() {
			return parameters;
		}
	}

	public interface IClientHandler {
		Commands command { get; }
		void HandleCommand(int connectionID, CommandMessage message, ClientManager manager);
	}

	/// <summary>Keeps one handler per command and hands each received message to it.</summary>
	public class ClientManager {
		private readonly Dictionary<Commands, IClientHandler> handlers = new Dictionary<Commands, IClientHandler>();
		public void RegisterHandler(IClientHandler handler) {
			handlers[handler.command] = handler;
		}
		public void Receive(int connectionID, CommandMessage message) {
			IClientHandler handler;
			if(!handlers.TryGetValue(message.Command, out handler))
				throw new InvalidOperationException("No handler for " + message.Command);
			handler.HandleCommand(connectionID, message, this);
		}
	}
}
