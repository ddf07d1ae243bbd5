using System.Collections.Generic;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A JSON object: member names to values (string, long, double, bool, null, JsonObject or
    /// JsonArray). ToString gives the object as JSON text.
    /// </summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return SimpleJson.SerializeValue(this);
        }
    }
}
