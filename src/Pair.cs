namespace BackgroundSwitcher
{
    /// <summary>
    /// Two values that belong together, e.g. an XML attribute's name and value or an OAuth token
    /// and its secret. Unlike KeyValuePair both halves can be set.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }
}
