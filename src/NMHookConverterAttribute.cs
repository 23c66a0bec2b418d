/*
 * Marks a property to be stored through a hook converter. It derives from sqlite-net's
 * IgnoreAttribute, so the property gets no column of its own and its value goes into the hook
 * blob.
 */
using System;

namespace QuasaDex.Data.Sqlite
{
  [AttributeUsage(AttributeTargets.Property)]
  public class NMHookConverterAttribute : SQLite.IgnoreAttribute
  {
    public NMHookConverterAttribute(Type converterType)
    {
      if (converterType == null) {
        throw new ArgumentNullException(nameof(converterType));
      }
      // Rejects types that do not implement INMHookConverter, so later Activator creation yields a
      // usable converter.
      if (!typeof(INMHookConverter).IsAssignableFrom(converterType)) {
        throw new ArgumentException(nameof(converterType));
      }
      ConverterType = converterType;
    }

    public Type ConverterType { get; private set; }
  }
}
