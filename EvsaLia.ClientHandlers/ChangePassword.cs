/*
 * Relays a changePassword command to listeners: HandleCommand takes the message's first parameter
 * as a bool and raises the static OnChangePassword event with it.
 */
using System.Runtime.CompilerServices;
using TalmeNiaCommunicationsLib;

namespace EvsaLia.ClientHandlers
{
    public class ChangePassword : IClientHandler
    {
        #region Vars
        private static ChangePasswordResponse onChangePassword;
        public Commands command { get { return Commands.changePassword; } }
        #endregion
        #region Events
        public static event ChangePasswordResponse OnChangePassword
        {
            // Synchronized on static accessors locks the type, so concurrent subscribes and
            // unsubscribes don't lose delegates.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onChangePassword += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onChangePassword -= value; }
        }
        #endregion
        #region ClientHandler
        public void HandleCommand(int connectionID, CommandMessage message, ClientManager manager)
        {
            // The local copy stays non-null even if a listener unsubscribes on another thread
            // before the call; with no listeners, the parameters are never read.
            ChangePasswordResponse handler = onChangePassword;
            if (handler != null)
            {
                object[] o = message.GetParams();
                handler((bool)o[0]);
            }
        }
        #endregion
    }
    public delegate void ChangePasswordResponse(bool result);
}
