// Plays the Windows Installer's part for one of the installer's custom actions (BRINENIA.CustomAction): makes the
// install session through DTF's Session.FromHandle over the msi.dll stand-in (libmsi.so), sets its
// CustomActionData and any other properties given, calls the [CustomAction] method of that name
// and prints its ActionResult. The licence and trial actions are not run here.
using System;
using System.Linq;
using System.Reflection;
using BRINENIA.CustomAction.CustomActions;
using Microsoft.Deployment.WindowsInstaller;

namespace RunCustomAction
{
    internal static class Program
    {
        /// <summary>
        /// The install session's handle, as the installer hands it to a custom action.
        /// </summary>
        private const int InstallHandle = 1;

        private static int Main(string[] args)
        {
            var action = args.Length < 2 ? null : typeof(ConfigCustomActions).Assembly.GetTypes()
                .Where(type => type != typeof(LicenseCustomActions))
                .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(method => method.Name == args[0] && method.IsDefined(typeof(CustomActionAttribute)));
            if (action == null)
            {
                Console.Error.WriteLine("usage: RunCustomAction.exe ActionName \"key=value;...\" [PROPERTY=value ...]  (an installer action other than the licence and trial ones)");
                return 2;
            }

            var session = Session.FromHandle(new IntPtr(InstallHandle), false);
            session["CustomActionData"] = args[1];
            foreach (var property in args.Skip(2))
            {
                var separator = property.IndexOf('=');
                session[property.Substring(0, separator)] = property.Substring(separator + 1);
            }

            ActionResult result;
            try
            {
                result = (ActionResult)action.Invoke(null, new object[] { session });
            }
            catch (TargetInvocationException ex)
            {
                // As the installer does with an exception thrown out of a custom action.
                session.Log("Exception thrown by custom action: " + ex.InnerException);
                result = ActionResult.Failure;
            }

            Console.WriteLine(result);
            return result == ActionResult.Success ? 0 : 1;
        }
    }
}
