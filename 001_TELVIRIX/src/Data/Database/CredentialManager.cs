/*
 * Derives the database file location from a directory. It derives the database password from the
 * third-to-last segment of that location, lowercased.
 */
namespace TELVIRIX.Data.Database;

public class CredentialManager
{
    public CredentialManager(string dirPath)
    {
        DbLocation = Path.Combine(dirPath, "data.telvirix");
    }
    
    public string DbLocation { get;}
    public string DbPassword
    {
        get
        {
            var dir = DbLocation.Split(Path.DirectorySeparatorChar);
            return dir[^3].ToLower();
        }
    }
}
