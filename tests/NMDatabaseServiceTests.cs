/*
 * Exercises the database service and its helper against a real SQLite file. xUnit creates a new
 * class instance for each test, so each test gets a fresh temporary folder with an initialized
 * Item table, and Dispose deletes that folder. Mvx is static, so registrations made in one test
 * stay visible in later ones. The tests are split between whole jobs (plug-in loading, schema
 * growth, reads, deletes, locking) and the rules the services enforce.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Sqlite;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace QuasaDex.Data.Sqlite.Tests
{
  public class Item : NMDatabaseObject
  {
    [PrimaryKey]
    public int Id { get; set; }
    public string Name { get; set; }
    [NMHookConverter(typeof(NMJsonHookConverter))]
    public List<string> Tags { get; set; }
  }

  /// <summary>
  /// The Table attribute maps OldItem onto the same Item table with only an Id column, which stands
  /// for an older schema.
  /// </summary>
  [Table("Item")]
  public class OldItem : NMDatabaseObject
  {
    [PrimaryKey]
    public int Id { get; set; }
  }

  /// <summary>
  /// The converter throws in both directions, so any save of a Broken object fails partway through
  /// a batch.
  /// </summary>
  public class ThrowingConverter : INMHookConverter
  {
    public object DeserializeObject(Type type, byte[] inputData) => throw new InvalidOperationException();
    public byte[] SerializeObject(object toSerialise) => throw new InvalidOperationException();
  }

  public class Broken : NMDatabaseObject
  {
    [NMHookConverter(typeof(ThrowingConverter))]
    public string Value { get; set; }
  }

  public class NMDatabaseServiceTests : IDisposable
  {
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;
    private readonly NMDatabaseHelperService _helper;
    private readonly NMDatabaseService _service;

    public NMDatabaseServiceTests()
    {
      Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
      _helper = new NMDatabaseHelperService(new MvxDotNetSqliteConnectionFactory(_folder));
      _service = new NMDatabaseService(_helper, new DotNet.NMDatabaseFileService());
      _service.InitializeTable<Item>();
    }

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// NewItem(3) gives Id 3, Name "n3" and Tags ["t3", "x"].
    /// </summary>
    private static Item NewItem(int id) => new Item { Id = id, Name = $"n{id}", Tags = new List<string> { $"t{id}", "x" } };

    #region Jobs
    [Fact]
    public void PluginLoadGivesAWorkingServiceThatWipesTheFile()
    {
      Mvx.RegisterSingleton<IMvxSqliteConnectionFactory>(new MvxDotNetSqliteConnectionFactory(_folder));
      Mvx.RegisterSingleton<IMvxPluginManager>(new MvxPluginManager("DotNet"));
      PluginLoader.Instance.EnsureLoaded();
      // The second call checks that loading twice is harmless; the stub manager skips a loader
      // type it has already loaded.
      PluginLoader.Instance.EnsureLoaded();
      var service = Mvx.Resolve<INMDatabaseService>();
      service.InsertOrReplace(NewItem(1));
      Assert.Equal(new[] { "t1", "x" }, service.Get<Item>(1).Tags);
      var path = Mvx.Resolve<INMDatabaseHelperService>().DatabaseFilePath;
      Assert.Equal(Path.Combine(_folder, "database.db"), path);
      service.WipeDatabase();
      Assert.False(File.Exists(path));
      // After a wipe the table has to be initialized again before it can be counted.
      service.InitializeTable<Item>();
      Assert.Equal(0, service.GetRowCount<Item>());
    }

    [Fact]
    public void InitializeTableAddsNewColumnsToAnOlderTable()
    {
      // The wipe drops the Item table the constructor made, so OldItem creates the table with Id
      // alone.
      _service.WipeDatabase();
      _service.InitializeTable<OldItem>();
      _service.InsertOrReplace(new OldItem { Id = 1 });
      // Name and Tags are added to the existing table and row 1 survives, so the count is 2.
      _service.InitializeTable<Item>();
      _service.InsertOrReplace(NewItem(2));
      Assert.Equal("n2", _service.Get<Item>(2).Name);
      Assert.Equal(2, _service.GetRowCount<Item>());
    }

    [Fact]
    public void SavedObjectIsReadBackByKeyWithItsHookedProperty()
    {
      _service.InsertOrReplace(NewItem(1));
      var item = NewItem(1);
      item.Tags.Add("y");
      // The same key replaces the row: the count stays 1 and Tags holds the later list.
      _service.InsertOrReplace(item);
      var read = _service.Get<Item>(1);
      Assert.Equal("n1", read.Name);
      Assert.Equal(new[] { "t1", "x", "y" }, read.Tags);
      Assert.Equal(1, _service.GetRowCount<Item>());
    }

    [Fact]
    public void SavedBatchIsReadBackWithAndWithoutFilter()
    {
      _service.InsertOrReplaceAll(Enumerable.Range(1, 3).Select(NewItem).ToList());
      var all = _service.GetAll<Item>();
      Assert.Equal(new[] { 1, 2, 3 }, all.Select(i => i.Id).OrderBy(i => i));
      Assert.All(all, i => Assert.Equal($"t{i.Id}", i.Tags[0]));
      // Of ids 1 to 3, Id > 1 drops 1 and Name != "n3" drops 3, leaving item 2.
      var filtered = _service.GetAll<Item>(i => i.Id > 1 && i.Name != "n3");
      Assert.Equal("t2", Assert.Single(filtered).Tags[0]);
    }

    [Fact]
    public void DeletesByKeysObjectsAndType()
    {
      var items = Enumerable.Range(1, 7).Select(NewItem).ToList();
      _service.InsertOrReplaceAll(items);
      // Trace: 7 rows, then 6. Keys 2, 3 and 99 leave 4, because the absent 99 is ignored.
      // items[3] (Id 4) leaves 3, and items 5 and 6 leave only Id 7.
      _service.Delete<Item>(1);
      Assert.Equal(6, _service.GetRowCount<Item>());
      _service.DeleteAll<Item>(new object[] { 2, 3, 99 });
      Assert.Equal(4, _service.GetRowCount<Item>());
      _service.Delete(items[3]);
      Assert.Equal(3, _service.GetRowCount<Item>());
      _service.DeleteAll(items.Skip(4).Take(2));
      Assert.Equal(7, Assert.Single(_service.GetAll<Item>()).Id);
      _service.DeleteAll<Item>();
      Assert.Equal(0, _service.GetRowCount<Item>());
    }

    [Fact]
    public void OwnReadActionWaitsForAWriteAction()
    {
      var entered = new ManualResetEventSlim();
      var release = new ManualResetEventSlim();
      // The writer stays inside RunWriteAction until release is set, which holds the write lock
      // open.
      var writer = new Thread(() => _helper.RunWriteAction(connection => {
        entered.Set();
        release.Wait();
        connection.Insert(NewItem(1));
      }));
      writer.Start();
      entered.Wait();
      // LongRunning gives the reader its own thread, so its blocked wait does not hold up a pool
      // thread.
      var reader = Task.Factory.StartNew(() => _helper.RunReadAction(connection => connection.Table<Item>().Count()), TaskCreationOptions.LongRunning);
      // The read is still blocked after 300 ms, so reads wait for the write; once released, it
      // sees the inserted row.
      Assert.False(reader.Wait(300));
      release.Set();
      writer.Join();
      Assert.Equal(1, reader.Result);
    }
    #endregion

    #region Rules
    private class OpenFileCheckingService : INMDatabaseFileService
    {
      public bool WasOpen;
      /// <summary>
      /// The check looks for any open descriptor of this process that still points at the path;
      /// without /proc the enumeration throws.
      /// </summary>
      public void Delete(string path)
      {
        // Linux lists this process's open files as links under /proc/self/fd.
        WasOpen = new DirectoryInfo("/proc/self/fd").EnumerateFileSystemInfos().Any(fd => fd.LinkTarget == path);
        File.Delete(path);
      }
    }

    [Fact]
    public void WipeDeletesTheFileOnlyOnceItsConnectionIsClosed()
    {
      var files = new OpenFileCheckingService();
      // The new service shares the helper, so WasOpen being false shows that the helper's
      // connection was closed before the delete.
      new NMDatabaseService(_helper, files).WipeDatabase();
      Assert.False(files.WasOpen);
      Assert.False(File.Exists(_helper.DatabaseFilePath));
    }

    [Fact]
    public void BatchWhoseHookFailsLeavesNoRow()
    {
      var batch = new NMDatabaseObject[] { NewItem(1), new Broken() };
      Assert.Throws<InvalidOperationException>(() => _service.InsertOrReplaceAll(batch));
      // The Item was saved before Broken failed, and a count of 0 shows the whole batch was rolled
      // back.
      Assert.Equal(0, _service.GetRowCount<Item>());
    }

    [Fact]
    public void RestoreHooksRefusesKeysWithoutAHookedProperty()
    {
      foreach (var key in new[] { "Missing", "Name" }) {
        // "Missing" names no property, while "Name" is a property without a hook; both fail with a
        // message naming the key.
        var item = new Item { _NMDynamicObjectData = Encoding.UTF8.GetBytes($"{{\"{key}\":\"AA==\"}}") };
        // Assert.Throws needs exactly Exception, not a derived type.
        var error = Assert.Throws<Exception>(() => item._RestoreHooks());
        Assert.Contains(key, error.Message);
      }
    }

    [Fact]
    public void HookAttributeRefusesNullAndNonConverterTypes()
    {
      Assert.Throws<ArgumentNullException>(() => new NMHookConverterAttribute(null));
      // A type that does not implement INMHookConverter is refused with ArgumentException.
      Assert.Throws<ArgumentException>(() => new NMHookConverterAttribute(typeof(string)));
    }

    private class PlainFactory : IMvxSqliteConnectionFactory
    {
      public SQLiteConnection GetConnection(string address, bool prefixPlatformPath = true) => new SQLiteConnection(address);
    }

    [Fact]
    public void DatabaseFilePathNeedsAFactoryFromTheBase()
    {
      // A factory not derived from MvxSqliteConnectionFactoryBase cannot give a path, and reading
      // DatabaseFilePath throws exactly Exception.
      Assert.Throws<Exception>(() => new NMDatabaseHelperService(new PlainFactory()).DatabaseFilePath);
    }
    #endregion
  }
}
