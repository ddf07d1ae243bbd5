/*
 * Caches reflection accessors per type: LoadMaps looks the type up and, on a miss, creates an
 * empty map keyed by string, has the supplied loader fill it, then stores it for later calls. Each
 * MemberMap wraps one property or field as getter and setter delegates along with the member's
 * declared type.
 */
using System;

namespace BackgroundSwitcher.Reflection
{
    public delegate void MemberMapLoader(Type type, SafeDictionary<string, CacheResolver.MemberMap> memberMaps);
    public delegate void SetHandler(object source, object value);
    public delegate object GetHandler(object source);

    /// <summary>
    /// Keeps, per type, the member maps that its MemberMapLoader fills in, so each type is
    /// reflected over only once.
    /// </summary>
    public class CacheResolver
    {
        private readonly MemberMapLoader _member_map_loader;
        private readonly SafeDictionary<Type, SafeDictionary<string, MemberMap>> _member_maps = new SafeDictionary<Type, SafeDictionary<string, MemberMap>>();

        public CacheResolver(MemberMapLoader member_map_loader)
        {
            _member_map_loader = member_map_loader;
        }

        public SafeDictionary<string, MemberMap> LoadMaps(Type type)
        {
            SafeDictionary<string, MemberMap> maps;
            if (!_member_maps.TryGetValue(type, out maps))
            {
                maps = new SafeDictionary<string, MemberMap>();
                // The loader runs before the map is stored, so a loader that throws leaves nothing
                // cached and the next call for that type tries again.
                _member_map_loader(type, maps);
                _member_maps.Add(type, maps);
            }
            return maps;
        }

        /// <summary>
        /// Reads and writes one field or property of an object.
        /// </summary>
        public class MemberMap
        {
            public readonly Type Type;
            public readonly GetHandler Getter;
            public readonly SetHandler Setter;

            public MemberMap(System.Reflection.PropertyInfo property)
            {
                Type = property.PropertyType;
                // Null index arguments mean this works for ordinary properties but not for
                // indexers.
                Getter = source => property.GetValue(source, null);
                Setter = (source, value) => property.SetValue(source, value, null);
            }

            public MemberMap(System.Reflection.FieldInfo field)
            {
                Type = field.FieldType;
                Getter = field.GetValue;
                Setter = field.SetValue;
            }
        }
    }
}
