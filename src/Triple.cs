namespace BackgroundSwitcher
{
    /// <summary>
    /// Three values that belong together, each of which can be set.
    /// </summary>
    public class Triple<T1, T2, T3>
    {
        public Triple()
        {
        }

        public Triple(T1 first, T2 second, T3 third)
        {
            First = first;
            Second = second;
            Third = third;
        }

        public T1 First { get; set; }

        public T2 Second { get; set; }

        public T3 Third { get; set; }
    }
}
