using System;

namespace BackgroundSwitcher.Reflection
{
    public delegate void MemberMapLoader(Type type, SafeDictionary<string, CacheResolver.MemberMap> memberMaps);
    /// <summary>
    /// The target and value are both typed object, so value types arrive boxed.
    /// </summary>
    public delegate void SetHandler(object source, object value);
    public delegate object GetHandler(object source);
}
