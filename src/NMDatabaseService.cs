/*
 * Typed SQLite storage built on sqlite-net. Each public method wraps one connection action in the
 * helper service, so it runs serialized on a fresh connection. Writes apply hooks to each object
 * before inserting, and reads restore hooks on each returned object; deletes and counts touch only
 * the table. Multi-row inserts and deletes run in one transaction. WipeDatabase closes the
 * connection and hands its path to the file service.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QuasaDex.Data.Sqlite
{
  /// <summary>
  /// Base class for stored rows; hooked property values travel in the _NMDynamic byte column rather
  /// than in their own columns.
  /// </summary>
  public class NMDatabaseObject
  {
    public NMDatabaseObject()
    {
      _NMDynamicObject = new Dictionary<string, byte[]>();
    }

    /// <summary>
    /// Not mapped to a column; it is rebuilt from _NMDynamicObjectData on read and written into it
    /// on save.
    /// </summary>
    [Ignore]
    public IDictionary<string, byte[]> _NMDynamicObject { get; set; }

    [Column("_NMDynamic")]
    public byte[] _NMDynamicObjectData { get; set; }
  }

  public class NMDatabaseService : INMDatabaseService
  {
    private readonly INMDatabaseHelperService _databaseHelperService;
    private readonly INMDatabaseFileService _databaseFileService;

    #region Constructor & Init
    public NMDatabaseService(INMDatabaseHelperService databaseHelperService, INMDatabaseFileService databaseFileService)
    {
      _databaseHelperService = databaseHelperService;
      _databaseFileService = databaseFileService;
    }
    #endregion
    #region Methods
    /// <summary>
    /// Uses sqlite-net CreateTable for TObject; this must run before other calls for the type, and
    /// again after WipeDatabase.
    /// </summary>
    public void InitializeTable<TObject>() where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        connection.CreateTable<TObject>();
      });
    }

    public TObject Get<TObject>(object primaryKey) where TObject : NMDatabaseObject, new()
    {
      return _databaseHelperService.RunReadAction<TObject>((connection) => {
        var obj = connection.Get<TObject>(primaryKey);
        if (obj != null) {
          // Hooks are restored inside the read action, so the returned object already carries its
          // converted property values.
          RestoreHooksForElement<TObject>(obj);
        }
        return obj;
      });
    }

    public List<TObject> GetAll<TObject>(Expression<Func<TObject, bool>> filter = null) where TObject : NMDatabaseObject, new()
    {
      return _databaseHelperService.RunReadAction((connection) => {
        return GetAll(connection, filter);
      });
    }

    /// <summary>
    /// sqlite-net translates the filter expression into the SQL query, so it may only use members
    /// and operations it can translate; each returned row then has its hooks restored.
    /// </summary>
    private List<TObject> GetAll<TObject>(SQLiteConnection connection, Expression<Func<TObject, bool>> filter = null) where TObject : NMDatabaseObject, new()
    {
      var query = connection.Table<TObject>();
      if (filter != null) {
        query = query.Where(filter);
      }
      var list = query.ToList();
      foreach (var obj in list) {
        RestoreHooksForElement<TObject>(obj);
      }
      return list;
    }

    private void RestoreHooksForElement<TObject>(TObject obj) where TObject : NMDatabaseObject, new()
    {
      obj._RestoreHooks();
    }

    public void InsertOrReplace<TObject>(TObject obj) where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        InsertOrReplaceAndApplyHooks<TObject>(connection, obj);
      });
    }

    public void InsertOrReplaceAll<TObject>(IEnumerable<TObject> objects) where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        InsertOrReplaceAll<TObject>(connection, objects);
      });
    }

    private int InsertOrReplaceAll<TObject>(SQLiteConnection connection, IEnumerable<TObject> objects) where TObject : NMDatabaseObject, new()
    {
      int count = 0;
      // One transaction covers the whole sequence, so a failure on any object rolls back those
      // already written in this call.
      connection.RunInTransaction(() => {
        foreach (var obj in objects) {
          InsertOrReplaceAndApplyHooks<TObject>(connection, obj);
        }
      });
      return count;
    }

    /// <summary>
    /// Hooks are applied right before the insert so the blob matches the object's current values;
    /// "OR REPLACE" makes a row with the same primary key be overwritten.
    /// </summary>
    private int InsertOrReplaceAndApplyHooks<TObject>(SQLiteConnection connection, TObject obj) where TObject : NMDatabaseObject, new()
    {
      obj._ApplyHooks();
      // The table is chosen from the runtime type, so a subclass object goes to the subclass's
      // table.
      return connection.Insert(obj, "OR REPLACE", obj.GetType());
    }

    public void Delete<TObject>(object primaryKey) where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        connection.Delete<TObject>(primaryKey);
      });
    }

    public void DeleteAll<TObject>(IEnumerable<object> primaryKeys) where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        DeleteAll<TObject>(connection, primaryKeys);
      });
    }

    /// <summary>
    /// Sums the rows removed for each key inside one transaction; a key with no row adds zero.
    /// </summary>
    private int DeleteAll<TObject>(SQLiteConnection connection, IEnumerable<object> primaryKeys) where TObject : NMDatabaseObject, new()
    {
      int count = 0;
      connection.RunInTransaction(() => {
        foreach (var primaryKey in primaryKeys) {
          count += connection.Delete<TObject>(primaryKey);
        }
      });
      return count;
    }

    public void Delete<TObject>(TObject obj) where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        // sqlite-net deletes by the object's primary key, so only the key value of obj matters.
        connection.Delete(obj);
      });
    }

    public void DeleteAll<TObject>(IEnumerable<TObject> objects) where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        DeleteAll<TObject>(connection, objects);
      });
    }

    /// <summary>
    /// Same as the key overload, but each object's primary key selects the row to delete.
    /// </summary>
    private int DeleteAll<TObject>(SQLiteConnection connection, IEnumerable<TObject> objects) where TObject : NMDatabaseObject, new()
    {
      int count = 0;
      connection.RunInTransaction(() => {
        foreach (var obj in objects) {
          count += connection.Delete(obj);
        }
      });
      return count;
    }

    public void DeleteAll<TObject>() where TObject : NMDatabaseObject, new()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        // The table name comes from the sqlite-net mapping and is quoted, so names with special
        // characters still work.
        var map = connection.GetMapping(typeof(TObject));
        var query = string.Format("DELETE FROM \"{0}\"", map.TableName);
        connection.Execute(query);
      });
    }

    public int GetRowCount<TObject>() where TObject : NMDatabaseObject, new()
    {
      return _databaseHelperService.RunReadAction((connection) => {
        // The count runs in SQL; no rows are loaded or hook-restored.
        return connection.Table<TObject>().Count();
      });
    }

    public void WipeDatabase()
    {
      _databaseHelperService.RunWriteAction((connection) => {
        // Runs under the write lock so no other access can open the file during deletion, and closes
        // this connection first so the file is not deleted while open; tables must be initialized
        // again afterwards.
        connection.Close();
        _databaseFileService.Delete(connection.DatabasePath);
      });
    }

    #endregion
  }
}
