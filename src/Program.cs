/*
 * Prints the domain groups of the user running the program as one comma-separated line, and can
 * also save that line to a file. Main takes up to three positional arguments: the domain, an
 * output path, and any third value, which turns on verbose mode. Verbose mode prints account
 * details and two group listings instead, then returns before the comma line or the file is
 * produced. Failures in the group lookup are swallowed.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace LoggedInGroups
{
    class Program
    {
        static void Main(string[] args)
        {
            string domain = args.Length > 0 ? args[0] : "RALRELIX";
            string outputFile = args.Length > 1 ? args[1] : "";
            // Only the argument count matters here, so any third argument, even an empty one,
            // turns verbose on.
            bool verbose = args.Length > 2;

            if (verbose)
            {
                Console.WriteLine("User account name   : " + UserPrincipal.Current.SamAccountName);
                Console.WriteLine("User display name   : " + UserPrincipal.Current.DisplayName);
                Console.WriteLine("User principal name : " + UserPrincipal.Current.UserPrincipalName);
                Console.WriteLine("Distinguished name  : " + UserPrincipal.Current.DistinguishedName);
                Console.WriteLine("Given name          : " + UserPrincipal.Current.GivenName);
                Console.WriteLine("Connected server    : " + UserPrincipal.Current.Context.ConnectedServer);
                Console.WriteLine("Locked out          : " + (UserPrincipal.Current.IsAccountLockedOut() ? "Yes" : "No"));
                Console.WriteLine("Last logon          : " + UserPrincipal.Current.LastLogon.ToString());
                Console.WriteLine("");
            }

            try
            {
                // GetAuthorizationGroups returns security groups, including those reached through
                // nesting; the filter keeps only domain groups that have a Guid and are
                // GroupPrincipal, so the cast in Select never yields null.
                var groupPrincipals = UserPrincipal.FindByIdentity(new PrincipalContext(ContextType.Domain, domain), UserPrincipal.Current.SamAccountName)
                    .GetAuthorizationGroups()
                    .Where(p => p.ContextType == ContextType.Domain && p.Guid != null && p is GroupPrincipal)
                    .Select(p => p as GroupPrincipal)
                    .ToArray();

                if (verbose)
                {
                    Console.WriteLine("Ad groups (method 1):\n");
                    foreach (GroupPrincipal Group in groupPrincipals)
                        Console.WriteLine(Group.Name);
                    Console.WriteLine("");
                }

                // GetGroups lists only direct memberships, and its result is used only for the
                // second verbose listing.
                PrincipalSearchResult<Principal> groups = UserPrincipal.Current.GetGroups();

                if (verbose)
                {
                    Console.WriteLine("Ad groups (method 2):\n");
                    foreach (GroupPrincipal Group in groups)
                        Console.WriteLine(Group.Name);
                    return;
                }

                string result = "";

                foreach (GroupPrincipal Group in groupPrincipals)
                {
                    // A comma goes before every name except the first, so groups A and B give
                    // "A,B", and no groups gives an empty line.
                    if (result != "") result += ",";
                    result += Group.Name;
                }
                Console.WriteLine(result);

                // An empty second argument, which is the default, means no file is written.
                if (outputFile != "")
                {
                    try
                    {
                        System.IO.File.WriteAllText(outputFile, result + "\r\n");
                    }
                    catch
                    {
                        Console.WriteLine("Error writing to output file " + outputFile);
                    }
                }
            }
            catch
            {
                // On failure, non-verbose runs print nothing at all.
                if (verbose)
                {
                    Console.WriteLine("Error - The LDAP server is unavailable");
                }
            }
        }
    }
}
