/*
 * Checks whether the current Windows user is an administrator, starts a program under another
 * account, and checks local or domain accounts and passwords through
 * System.DirectoryServices.AccountManagement. Credential checks run in a fixed order:
 * CheckUserCredentials first requires CheckUserExists, then asks IsDomain whether to validate
 * against the domain or the local machine, and then tries several user name forms and bind options
 * until one succeeds. The local machine store is always consulted before the domain, so a local
 * account with the same name takes precedence.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Diagnostics;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Draderel.Utils
{
    public static class AdminUtils
    {
        /// <summary>
        /// Any failure while reading the current identity or checking the role gives false instead
        /// of an exception.
        /// </summary>
        public static bool IsAdministrator()
        {
            try
            {
                return (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes double quotes and the shell characters &amp; | &lt; &gt; ^ % so a value cannot
        /// close the quoted path or chain extra commands in the runas line that StartAsAdminUser
        /// builds. Null passes through as null.
        /// </summary>
        private static string StripCommandChars(string value)
        {
            return value == null ? null : Regex.Replace(value, "[\"&|<>^%]", string.Empty);
        }

        /// <summary>
        /// Without a password, this runs runas /savecred through a hidden cmd.exe, which depends on
        /// a saved credential or a runas prompt. With a password, it starts the program directly
        /// under the given account. UseShellExecute is turned off because the Process API needs
        /// that when UserName is set. The arguments array is used only on the password path.
        /// </summary>
        public static void StartAsAdminUser(string user, string pass, string domain, string path, bool killCurrentApplication, string[] arguments)
        {
            user = StripCommandChars(user);
            domain = StripCommandChars(domain);
            path = StripCommandChars(path);
            // The user is qualified with the domain only when the domain has content. For example,
            // user "bob", domain "CORP" and path "C:\app.exe" give runas /user:CORP\bob /savecred
            // "C:\app.exe".
            var runasCommand = string.Format("runas /user:{0} /savecred \"{1}\"", TextUtils.HasContent(domain) ? string.Format(@"{0}\{1}", domain, user) : user, path);
            MessageBox.Show(runasCommand);
            Process myProcess = new Process();
            ProcessStartInfo myProcessStartInfo = new ProcessStartInfo();
            myProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            myProcessStartInfo.FileName = "cmd.exe";
            myProcessStartInfo.Arguments = "/c " + runasCommand;
            // A password switches to a direct start and overwrites the cmd.exe FileName and
            // Arguments set just above.
            if (TextUtils.HasContent(pass))
            {
                myProcessStartInfo.FileName = path;
                myProcessStartInfo.Arguments = arguments == null ? string.Empty : string.Join(" ", arguments);
                myProcessStartInfo.UserName = user;
                myProcessStartInfo.Domain = domain;
                myProcessStartInfo.PasswordInClearText = pass;
                myProcessStartInfo.UseShellExecute = false;
            }
            myProcess.StartInfo = myProcessStartInfo;
            // A failed start is only shown in a message box. When killCurrentApplication is set,
            // the current process still exits afterwards.
            try
            {
                myProcess.Start();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            if (killCurrentApplication)
                Environment.Exit(0);
        }

        /// <summary>
        /// Returns false as soon as the name exists as a local SAM account, so local accounts win.
        /// Otherwise it returns true only when the domain lookup by name finds the user. Only the
        /// domain lookup is wrapped in try: its exceptions become false, while exceptions from the
        /// machine lookup reach the caller.
        /// </summary>
        public static bool IsDomain(string user, string domain)
        {
            using (var principalContext = new PrincipalContext(ContextType.Machine))
            {
                var foundUser = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, user);

                if (foundUser != null)
                    return false;
            }

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    var foundUser = UserPrincipal.FindByIdentity(principalContext, IdentityType.Name, user);
                    return foundUser != null;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same lookup order as IsDomain, but a local hit returns true, so the user exists
        /// if either store knows the name. Exceptions from the domain step give false, and
        /// machine-step exceptions propagate.
        /// </summary>
        public static bool CheckUserExists(string user, string domain)
        {
            using (var principalContext = new PrincipalContext(ContextType.Machine))
            {
                var foundUser = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, user);

                if (foundUser != null)
                    return true;
            }

            try
            {
                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    var foundUser = UserPrincipal.FindByIdentity(principalContext, IdentityType.Name, user);
                    return foundUser != null;
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool CheckUserCredentials(string user, string pass, string domain)
        {
            if (!CheckUserExists(user, domain))
                return false;

            if (IsDomain(user, domain))
            {
                bool valid;
                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    valid = principalContext.ValidateCredentials(user, pass);
                }

                if (valid)
                    return true;

                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    valid = principalContext.ValidateCredentials(user, pass, ContextOptions.Negotiate);
                }

                if (valid)
                    return true;

                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    valid = principalContext.ValidateCredentials(string.Format(@"{0}\{1}", domain, user), pass);
                }

                if (valid)
                    return true;

                using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
                {
                    valid = principalContext.ValidateCredentials(string.Format(@"{0}\{1}", domain, user), pass, ContextOptions.Negotiate);
                }

                return valid;
            }
            else
            {
                bool valid;
                using (var principalContext = new PrincipalContext(ContextType.Machine))
                {
                    valid = principalContext.ValidateCredentials(user, pass);
                }

                if (valid)
                    return true;

                using (var principalContext = new PrincipalContext(ContextType.Machine))
                {
                    valid = principalContext.ValidateCredentials(user, pass, ContextOptions.Negotiate);
                }
                return valid;
            }
        }
    }
}
