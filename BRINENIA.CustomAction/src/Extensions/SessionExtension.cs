/*
 * Helpers that report a caught exception to the installer. Each one writes the exception message
 * to the session log, raises an error message through the session, and returns
 * ActionResult.Failure, so a custom action can end with a single return call.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;

namespace BRINENIA.CustomAction.Extensions
{
    public static class SessionExtension
    {
        public static ActionResult LogAndSetErrorMessage(this Session session, Exception ex)
        {
            session.Log(ex.Message);
            session.Message(InstallMessage.Error, new Record() { FormatString = ex.Message });
            return ActionResult.Failure;
        }
        public static ActionResult LogAndSetCustomErrorMessage(this Session session, Exception ex, string customExceptionMessage)
        {
            session.Log(ex.Message);
            // The custom text comes first, then a colon, then the exception's own message.
            session.Message(InstallMessage.Error, new Record() { FormatString = customExceptionMessage + ": " + ex.Message });
            return ActionResult.Failure;
        }
    }
}
