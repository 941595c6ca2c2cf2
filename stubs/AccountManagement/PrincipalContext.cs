// Stand-in for System.DirectoryServices.AccountManagement, which Mono lacks, and for the domain
// controller behind it: a user name and password are valid when users.txt, copied beside this
// assembly, lists them as a line "name:password".
using System.IO;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public bool ValidateCredentials(string userName, string password)
        {
            string users = Path.Combine(Path.GetDirectoryName(typeof(PrincipalContext).Assembly.Location), "users.txt");
            return File.ReadAllLines(users).Contains(userName + ":" + password);
        }

        public void Dispose()
        {
        }
    }
}
