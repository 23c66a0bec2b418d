/*
 * Runs each database action on a fresh SQLite connection from the MvvmCross connection factory. A
 * single semaphore serializes all reads and writes.
 */
using MvvmCross.Plugins.Sqlite;
using System;
using System.Threading;

namespace QuasaDex.Data.Sqlite
{
  public class NMDatabaseHelperService : INMDatabaseHelperService
  {
    private readonly IMvxSqliteConnectionFactory _connectionFactory;
    /// <summary>
    /// Count of one, shared by reads and writes, so only one action runs at a time; the semaphore
    /// is not reentrant, so an action that calls back into this service blocks forever.
    /// </summary>
    private Semaphore _readWriteLock = new Semaphore(1, 1);

    #region Properties
    public string DatabaseFileName => "database.db";

    public string DatabaseFilePath {
      get {
        // The path can only be derived when the factory inherits the MvvmCross base class; any
        // other factory makes this property throw.
        var factory = _connectionFactory as MvxSqliteConnectionFactoryBase;
        if (factory != null) {
          return factory.GetPlattformDatabasePath(DatabaseFileName);
        } else {
          throw new Exception("Implementation of IMvxSqliteConnectionFactory does not inherit from MvxSqliteConnectionFactoryBase.");
        }
      }
    }
    #endregion
    #region Constructor & Init
    public NMDatabaseHelperService(IMvxSqliteConnectionFactory connectionFactory)
    {
      _connectionFactory = connectionFactory;
    }
    #endregion
    #region Methods
    public void RunWriteAction(Action<SQLite.SQLiteConnection> action)
    {
      _readWriteLock.WaitOne();
      try {
        // A new connection is opened for each action and disposed afterwards, so a connection must
        // not be kept beyond the action.
        using (var connection = _connectionFactory.GetConnection(DatabaseFileName, true)) {
          action?.Invoke(connection);
        }
      } finally {
        _readWriteLock.Release();
      }
    }

    public TObject RunReadAction<TObject>(Func<SQLite.SQLiteConnection, TObject> func) where TObject : new()
    {
      // With a null func no connection is opened and default(TObject) is returned.
      var obj = default(TObject);
      _readWriteLock.WaitOne();
      try {
        if (func != null) {
          using (var connection = _connectionFactory.GetConnection(DatabaseFileName, true)) {
            obj = func.Invoke(connection);
          }
        }
      } finally {
        _readWriteLock.Release();
      }
      return obj;
    }
    #endregion
  }
}
