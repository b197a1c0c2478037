// Stand-in for System.DirectoryServices.AccountManagement: the domain controller of domain NAME
// is the LDIF file NAME.ldif in the folder $LDAP_DIRECTORY names. Only what Program.cs calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Only Domain exists in this stub, whereas the real enum also has Machine and
    /// ApplicationDirectory.
    /// </summary>
    public enum ContextType { Domain }

    public class PrincipalContext
    {
        internal readonly List<List<string[]>> Entries = new();

        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            ConnectedServer = Path.Combine(Environment.GetEnvironmentVariable("LDAP_DIRECTORY") ?? ".", name + ".ldif");
            List<string[]> entry = null;
            foreach (string line in File.ReadLines(ConnectedServer).Select(l => l.Trim()))
            {
                if (line == "") entry = null;
                else if (!line.StartsWith("#"))
                {
                    if (entry == null) Entries.Add(entry = new());
                    entry.Add(line.Split(':', 2).Select(s => s.Trim()).ToArray());
                }
            }
        }

        public ContextType ContextType { get; }
        public string ConnectedServer { get; }
    }

    public class PrincipalSearchResult<T> : List<T> { }

    public class Principal
    {
        internal List<string[]> Entry;

        internal string Get(string attribute) => All(attribute).FirstOrDefault();
        IEnumerable<string> All(string attribute) => Entry.Where(a => a[0].Equals(attribute, StringComparison.OrdinalIgnoreCase)).Select(a => a[1]);

        public PrincipalContext Context { get; internal set; }
        public ContextType ContextType => Context.ContextType;
        public string Name => Get("cn");
        public string SamAccountName => Get("sAMAccountName");
        public string DisplayName => Get("displayName");
        public string DistinguishedName => Get("dn");
        public string UserPrincipalName => Get("userPrincipalName");
        public Guid? Guid => Get("objectGUID") is string guid ? System.Guid.Parse(guid) : null;

        public PrincipalSearchResult<Principal> GetGroups()
        {
            var groups = new PrincipalSearchResult<Principal>();
            groups.AddRange(Context.Entries.Select(e => new GroupPrincipal { Entry = e, Context = Context })
                .Where(g => All("memberOf").Contains(g.DistinguishedName, StringComparer.OrdinalIgnoreCase)));
            return groups;
        }
    }

    public class GroupPrincipal : Principal { }

    public class UserPrincipal : Principal
    {
        /// <summary>
        /// This stub picks the user from the USERDOMAIN and USERNAME environment variables, while
        /// the real property uses the identity of the current thread.
        /// </summary>
        public static UserPrincipal Current => FindByIdentity(
            new PrincipalContext(ContextType.Domain, Environment.GetEnvironmentVariable("USERDOMAIN")),
            Environment.GetEnvironmentVariable("USERNAME") ?? Environment.UserName);

        /// <summary>
        /// This stub matches only sAMAccountName, while the real method also accepts a user
        /// principal name, distinguished name, SID or GUID as the identity.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string samAccountName) =>
            context.Entries.Select(e => new UserPrincipal { Entry = e, Context = context })
                .FirstOrDefault(u => string.Equals(u.SamAccountName, samAccountName, StringComparison.OrdinalIgnoreCase));

        public string GivenName => Get("givenName");
        public DateTime? LastLogon => Get("lastLogon") is string date ? DateTime.Parse(date) : null;
        public bool IsAccountLockedOut() => Get("lockoutTime") is string time && time != "0";

        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            var groups = new PrincipalSearchResult<Principal>();
            var next = new Queue<Principal>(GetGroups());
            while (next.TryDequeue(out Principal group))
            {
                if (groups.Any(g => g.Entry == group.Entry)) continue;
                groups.Add(group);
                foreach (Principal parent in group.GetGroups()) next.Enqueue(parent);
            }
            return groups;
        }
    }
}
