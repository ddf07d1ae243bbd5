/*
 * Custom JSON conversion hook; serialising returns whether input was converted into output.
 */
using System;
using System.Security.Permissions;

namespace BackgroundSwitcher
{
    public interface IJsonSerializerStrategy
    {
        bool SerializeNonPrimitiveObject(object input, out object output);
        object DeserializeObject(object value, Type type);
    }
}
