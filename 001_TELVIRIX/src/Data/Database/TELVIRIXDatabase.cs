/*
 * Opens the password-protected LiteDB file described by a CredentialManager and exposes its game
 * and JSON collections over that one connection. Callers create an instance per operation inside a
 * using block. Dispose closes the connection and marks the status as disposed.
 */
using TELVIRIX.Common;
using TELVIRIX.Data.Database.Collections;
using TELVIRIX.Exceptions;
using LiteDB;

namespace TELVIRIX.Data.Database;

internal sealed class TELVIRIXDatabase : IDisposable
{
    private LiteDatabase Connection { get; }
    
    internal ReturnCode ConnectionStatus { get; private set; }
    
    internal GamesCollection Games { get; }
    internal JsonStorageCollection JsonStorages { get; }

    internal TELVIRIXDatabase(CredentialManager credentialManager)
    {
        try
        {
            var file = new FileInfo(credentialManager.DbLocation);
            // For a missing file only the directory needs creating here, since LiteDB creates the
            // file itself on open.
            if(!file.Exists)
            {
                InitializeDatabaseDirectory(file);
            }
            Connection = new LiteDatabase("Filename=" + credentialManager.DbLocation +
                                           ";Password=" + credentialManager.DbPassword);
            Games = new GamesCollection(Connection);
            JsonStorages = new JsonStorageCollection(Connection);
        }
        catch(Exception e)
        {
           Logger.Error("Unable to open DB connection");
           Exception exception = e.GetBaseException();
           Logger.Error(exception.Message);
           ConnectionStatus = ReturnCode.DB_CONNECTION_ERROR;
           throw new TELVIRIXException("Unable to open DB connection");
        }
        ConnectionStatus = ReturnCode.Ok;
    }

    private static void InitializeDatabaseDirectory(FileInfo file)
    {
        file.Directory?.Create();
    }
    
    public void Dispose()
    {
        Connection.Dispose();
        ConnectionStatus = ReturnCode.DB_CONNECTION_DISPOSED;
    }
}
