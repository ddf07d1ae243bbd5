/*
 * JSON conversion hook: try-style serialisation of non-primitive objects through an out value,
 * plus typed deserialisation.
 */
using System;

namespace BackgroundSwitcher
{
    public interface IJsonSerializerStrategy
    {
        bool SerializeNonPrimitiveObject(object input, out object output);
        object DeserializeObject(object value, Type type);
    }
}
