/*
 * Turns a property value into bytes and back, given the target type.
 */
using System;

namespace QuasaDex.Data.Sqlite
{
  public interface INMHookConverter
  {
    object DeserializeObject(Type type, byte[] inputData);
    byte[] SerializeObject(object toSerialise);
  }
}
