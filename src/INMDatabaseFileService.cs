namespace QuasaDex.Data.Sqlite
{
  /// <summary>
  /// Platform hook for removing the database file; the path comes from the closed connection.
  /// </summary>
  public interface INMDatabaseFileService
  {
    void Delete(string path);
  }
}
