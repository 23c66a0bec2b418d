/*
 * Packs hook-converted properties of a database object into one byte column and unpacks them after
 * loading. _ApplyHooks runs before a write: each property carrying NMHookConverterAttribute is
 * turned into bytes by its converter, stored in the object's dictionary under the property name,
 * and the whole dictionary is written as UTF-8 JSON into _NMDynamicObjectData. _RestoreHooks
 * reverses this after a read.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace QuasaDex.Data.Sqlite
{
  public static class NMDatabaseObjectExtensions
  {
    /// <summary>
    /// Properties are found through GetRuntimeProperties, so inherited ones are included; a new
    /// converter instance is created for each hooked property on each call.
    /// </summary>
    public static void _ApplyHooks(this NMDatabaseObject databaseObject)
    {
      var info = databaseObject.GetType().GetRuntimeProperties();
      foreach (var property in info) {
        var attr = property.GetCustomAttribute<NMHookConverterAttribute>();
        if (attr != null) {
          var converter = Activator.CreateInstance(attr.ConverterType) as INMHookConverter;
          if (converter == null) {
            throw new Exception($"NMDatabaseObject: could not create converter instance: {attr.ConverterType}");
          } else {
            var result = converter.SerializeObject(property.GetValue(databaseObject, null));
            // The dictionary is not cleared first, so an entry added earlier stays unless a hooked
            // property of the same name overwrites it.
            databaseObject._NMDynamicObject[property.Name] = result;
          }
        }
      }
      var converterInstance = Mvx.Resolve<IMvxJsonConverter>();
      var jsonresult = converterInstance.SerializeObject(databaseObject._NMDynamicObject);
      databaseObject._NMDynamicObjectData = Encoding.UTF8.GetBytes(jsonresult);
    }

    public static void _RestoreHooks(this NMDatabaseObject databaseObject)
    {
      // A row with no blob keeps the property values it was constructed with.
      if (databaseObject._NMDynamicObjectData == null) {
        return;
      }
      var jsonresult = Encoding.UTF8.GetString(databaseObject._NMDynamicObjectData, 0, databaseObject._NMDynamicObjectData.Length);
      var converterInstance = Mvx.Resolve<IMvxJsonConverter>();
      // The loaded dictionary replaces the object's current one.
      databaseObject._NMDynamicObject = converterInstance.DeserializeObject<Dictionary<string, byte[]>>(jsonresult);
      foreach (var element in databaseObject._NMDynamicObject) {
        // Each stored key must name a public property carrying the attribute; otherwise the
        // restore throws, so renaming or un-hooking a property breaks reading rows written before.
        var property = databaseObject.GetType().GetProperty(element.Key);
        if (property != null) {
          var attr = property.GetCustomAttribute<NMHookConverterAttribute>();
          if (attr != null) {
            var converter = Activator.CreateInstance(attr.ConverterType) as INMHookConverter;
            if (converter == null) {
              throw new Exception($"NMDatabaseObject: could not create converter instance: {attr.ConverterType}");
            } else {
              var result = converter.DeserializeObject(property.PropertyType, element.Value);
              property.SetValue(databaseObject, result);
            }
          } else {
            throw new Exception($"NMDatabaseObject: could not find converter hook for property: {element.Key}");
          }
        } else {
          throw new Exception($"NMDatabaseObject: internal error. property not found: {element.Key}");
        }
      }
    }
  }
}
