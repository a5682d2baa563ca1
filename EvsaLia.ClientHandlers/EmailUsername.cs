/*
 * Relays an emailUsername command to listeners by reading the message's first parameter as a bool
 * and raising the static OnEmailUsername event with it.
 */
using System.Runtime.CompilerServices;
using TalmeNiaCommunicationsLib;

namespace EvsaLia.ClientHandlers
{
    public class EmailUsername : IClientHandler
    {
        #region Vars
        private static EmailUsernameResponse onEmailUsername;
        public Commands command { get { return Commands.emailUsername; } }
        #endregion
        #region Events
        public static event EmailUsernameResponse OnEmailUsername
        {
            // The accessors lock on the type, since += replaces the static field with a new
            // combined delegate and two unlocked writers could drop one.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onEmailUsername += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onEmailUsername -= value; }
        }
        #endregion
        #region ClientHandler
        public void HandleCommand(int connectionID, CommandMessage message, ClientManager manager)
        {
            EmailUsernameResponse handler = onEmailUsername;
            if (handler != null)
            {
                object[] o = message.GetParams();
                // o[0] must be a boxed bool; any other value throws InvalidCastException here.
                handler((bool)o[0]);
            }
        }
        #endregion
    }
    public delegate void EmailUsernameResponse(bool result);
}
