using System.Collections.Generic;

namespace BackgroundSwitcher
{
    /// <summary>
    /// A JSON array. ToString gives the array as JSON text.
    /// </summary>
    public class JsonArray : List<object>
    {
        public override string ToString()
        {
            return SimpleJson.SerializeValue(this);
        }
    }
}
