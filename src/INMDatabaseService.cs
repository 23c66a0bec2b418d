/*
 * Contract for typed storage of NMDatabaseObject rows: creating tables, reading by key or filter,
 * inserting or replacing, deleting by key, object or table, counting rows and wiping the whole
 * database file.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QuasaDex.Data.Sqlite
{
  public interface INMDatabaseService
  {
    void InitializeTable<TObject>() where TObject : NMDatabaseObject, new();
    TObject Get<TObject>(object primaryKey) where TObject : NMDatabaseObject, new();
    /// <summary>
    /// A null filter returns every row of the table.
    /// </summary>
    List<TObject> GetAll<TObject>(Expression<Func<TObject, bool>> filter = null) where TObject : NMDatabaseObject, new();
    void InsertOrReplace<TObject>(TObject obj) where TObject : NMDatabaseObject, new();
    void InsertOrReplaceAll<TObject>(IEnumerable<TObject> objects) where TObject : NMDatabaseObject, new();
    void Delete<TObject>(object primaryKey) where TObject : NMDatabaseObject, new();
    void DeleteAll<TObject>(IEnumerable<object> primaryKeys) where TObject : NMDatabaseObject, new();
    void Delete<TObject>(TObject obj) where TObject : NMDatabaseObject, new();
    void DeleteAll<TObject>(IEnumerable<TObject> objects) where TObject : NMDatabaseObject, new();
    /// <summary>
    /// Removes every row of the table but keeps the table itself.
    /// </summary>
    void DeleteAll<TObject>() where TObject : NMDatabaseObject, new();
    int GetRowCount<TObject>() where TObject : NMDatabaseObject, new();
    /// <summary>
    /// Removes the database file, so tables must be initialized again before further use.
    /// </summary>
    void WipeDatabase();
  }
}
