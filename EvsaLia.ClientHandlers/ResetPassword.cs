/*
 * Relays a resetPassword command to listeners: HandleCommand casts the message's first parameter
 * to bool and raises the static OnResetPassword event, so subscribers share one delegate list
 * across all instances.
 */
using System.Runtime.CompilerServices;
using TalmeNiaCommunicationsLib;

namespace EvsaLia.ClientHandlers
{
    public class ResetPassword : IClientHandler
    {
        #region Vars
        private static ResetPasswordResponse onResetPassword;
        public Commands command { get { return Commands.resetPassword; } }
        #endregion
        #region Events
        public static event ResetPasswordResponse OnResetPassword
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { onResetPassword += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { onResetPassword -= value; }
        }
        #endregion
        #region ClientHandler
        public void HandleCommand(int connectionID, CommandMessage message, ClientManager manager)
        {
            // Reading the field once means a concurrent removal cannot null it between the check
            // and the call.
            ResetPasswordResponse handler = onResetPassword;
            if (handler != null)
            {
                object[] o = message.GetParams();
                // connectionID and manager are ignored; only o[0] is passed on.
                handler((bool)o[0]);
            }
        }
        #endregion
    }
    public delegate void ResetPasswordResponse(bool result);
}
