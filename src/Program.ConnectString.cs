/*
 * Returns a fixed connection string for the local pubs database, using integrated security.
 */
namespace UseLDimOnClient
{
    partial class Program
    {
        private static string GetConnectStringFromConfigFile()
        {
            return "server=.;integrated security=true;database=pubs";
        }
    }
}
