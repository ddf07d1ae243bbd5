/*
 * Reflection delegates: one fills a string-keyed member map dictionary for a type; the others set
 * or get a value on an object.
 */
using System;
using System.Reflection.Emit;

namespace BackgroundSwitcher.Reflection
{
    public delegate void MemberMapLoader(Type type, SafeDictionary<string, CacheResolver.MemberMap> memberMaps);
    public delegate void SetHandler(object source, object value);
    public delegate object GetHandler(object source);
}
