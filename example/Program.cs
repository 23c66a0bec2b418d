// Does the host app's part: registers the MvvmCross services, loads the plug-in and uses it.
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Platform.Plugins;
using MvvmCross.Plugins.Sqlite;
using QuasaDex.Data.Sqlite;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;

// The first argument picks the folder that holds the database file, and the current directory is
// used without one; the tests expect the file to be database.db inside that folder.
var folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
// Plugin.Load resolves this factory, so it must be registered before EnsureLoaded; the stub Mvx
// throws on a missing registration.
Mvx.RegisterSingleton<IMvxSqliteConnectionFactory>(new MvxDotNetSqliteConnectionFactory(folder));
Mvx.RegisterSingleton<IMvxPluginManager>(new MvxPluginManager("DotNet"));
PluginLoader.Instance.EnsureLoaded();

var database = Mvx.Resolve<INMDatabaseService>();
// The table must exist before the inserts; InitializeTable also adds columns that are missing from
// an older table.
database.InitializeTable<Recipe>();
// Ids are primary keys and rows are replaced, so running the program twice still prints count: 2,
// not 4.
database.InsertOrReplaceAll(new[] {
  new Recipe { Id = 1, Name = "Pancakes", Ingredients = new List<string> { "flour", "milk", "eggs" } },
  new Recipe { Id = 2, Name = "Salad", Ingredients = new List<string> { "lettuce", "oil" } },
});
foreach (var recipe in database.GetAll<Recipe>()) {
  Console.WriteLine($"{recipe.Id} {recipe.Name}: {string.Join(", ", recipe.Ingredients)}");
}
Console.WriteLine($"count: {database.GetRowCount<Recipe>()}");

public class Recipe : NMDatabaseObject
{
  [PrimaryKey]
  public int Id { get; set; }
  public string Name { get; set; }
  /// <summary>
  /// The hooked converter stores the list as JSON, so Ingredients comes back as a list and
  /// string.Join gets the ingredients back.
  /// </summary>
  [NMHookConverter(typeof(NMJsonHookConverter))]
  public List<string> Ingredients { get; set; }
}
