// Stand-in for MvvmCross's JSON converter interface, with an implementation that hands on to
// Newtonsoft.Json.
using Newtonsoft.Json;
using System;

namespace MvvmCross.Platform.Platform
{
  public interface IMvxJsonConverter
  {
    string SerializeObject(object toSerialise);
    T DeserializeObject<T>(string inputText);
    object DeserializeObject(Type type, string inputText);
  }

  public class MvxJsonConverter : IMvxJsonConverter
  {
    public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise);
    public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText);
    public object DeserializeObject(Type type, string inputText) => JsonConvert.DeserializeObject(inputText, type);
  }
}
