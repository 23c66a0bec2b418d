/*
 * Hook converter that stores values as UTF-8 JSON through the MvvmCross JSON converter.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System;
using System.Text;

namespace QuasaDex.Data.Sqlite
{
  public class NMJsonHookConverter : INMHookConverter
  {
    IMvxJsonConverter converter;

    /// <summary>
    /// Needs a parameterless constructor because hooks create converters through
    /// Activator.CreateInstance; an IMvxJsonConverter must already be registered at that point.
    /// </summary>
    public NMJsonHookConverter()
    {
      converter = Mvx.Resolve<IMvxJsonConverter>();
    }

    public object DeserializeObject(Type type, byte[] inputData)
    {
      return converter.DeserializeObject(type, Encoding.UTF8.GetString(inputData, 0, inputData.Length));
    }

    public byte[] SerializeObject(object toSerialise)
    {
      var jsonresult = converter.SerializeObject(toSerialise);
      return Encoding.UTF8.GetBytes(jsonresult);
    }
  }
}
