/*
 * Contract for reaching the SQLite database by file name and path, and for running write actions
 * or value-returning read actions on a connection.
 */
using SQLite;
using System;

namespace QuasaDex.Data.Sqlite
{
  public interface INMDatabaseHelperService
  {
    #region Properties
    string DatabaseFileName { get; }
    string DatabaseFilePath { get; }
    #endregion
    #region Methods
    void RunWriteAction(Action<SQLiteConnection> action);
    TObject RunReadAction<TObject>(Func<SQLiteConnection, TObject> func) where TObject : new();
    #endregion
  }
}
