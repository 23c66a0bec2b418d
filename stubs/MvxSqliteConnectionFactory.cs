// Stand-in for MvvmCross's Sqlite plug-in: connection factories that open sqlite-net connections.
using SQLite;
using System.IO;

namespace MvvmCross.Plugins.Sqlite
{
  public interface IMvxSqliteConnectionFactory
  {
    SQLiteConnection GetConnection(string address, bool prefixPlatformPath = true);
  }

  public abstract class MvxSqliteConnectionFactoryBase : IMvxSqliteConnectionFactory
  {
    public abstract string GetPlattformDatabasePath(string databaseName);

    public SQLiteConnection GetConnection(string address, bool prefixPlatformPath = true)
    {
      return new SQLiteConnection(prefixPlatformPath ? GetPlattformDatabasePath(address) : address);
    }
  }

  /// <summary>
  /// Plain .NET factory; databases live in the folder given to the constructor.
  /// </summary>
  public class MvxDotNetSqliteConnectionFactory : MvxSqliteConnectionFactoryBase
  {
    private readonly string _databaseFolder;

    public MvxDotNetSqliteConnectionFactory(string databaseFolder)
    {
      _databaseFolder = databaseFolder;
    }

    public override string GetPlattformDatabasePath(string databaseName) => Path.Combine(_databaseFolder, databaseName);
  }
}
