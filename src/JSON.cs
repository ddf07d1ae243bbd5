using System.Collections;

namespace BackgroundSwitcher
{
    /// <summary>
    /// The JSON reader of older versions (Facebook): objects come back as Hashtable, arrays as
    /// ArrayList. The parsing is SimpleJson's; LastDecodeSuccessful tells whether the last call on
    /// this thread read the whole text.
    /// </summary>
    public static class JSON
    {
        [System.ThreadStatic]
        private static bool _last_decode_successful;

        public static object JsonDecode(string json)
        {
            object value;
            _last_decode_successful = SimpleJson.TryDeserializeObject(json, out value);
            return _last_decode_successful ? ToOldTypes(value) : null;
        }

        public static bool LastDecodeSuccessful()
        {
            return _last_decode_successful;
        }

        private static object ToOldTypes(object value)
        {
            JsonObject obj = value as JsonObject;
            if (obj != null)
            {
                Hashtable table = new Hashtable();
                foreach (var pair in obj)
                {
                    table[pair.Key] = ToOldTypes(pair.Value);
                }
                return table;
            }

            JsonArray array = value as JsonArray;
            if (array != null)
            {
                ArrayList list = new ArrayList();
                foreach (object item in array)
                {
                    list.Add(ToOldTypes(item));
                }
                return list;
            }

            return value;
        }
    }
}
