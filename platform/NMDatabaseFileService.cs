/*
 * Deletes a database file at a path, using File.Delete.
 */
using System.IO;

namespace QuasaDex.Data.Sqlite.DotNet
{
  public class NMDatabaseFileService : INMDatabaseFileService
  {
    public void Delete(string path)
    {
      File.Delete(path);
    }
  }
}
