namespace BackgroundSwitcher
{
    /// <summary>
    /// A rectangle of the desktop, in screen pixels, that the background leaves free
    /// (settings no_draw_zones, drawn by ImageUtilities.DrawNoDrawZones when use_no_draw_zones is on).
    /// </summary>
    public class NoDrawZone : XmlBase
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public NoDrawZone()
        {
        }

        public NoDrawZone(NoDrawZone rhs)
        {
            this.X = rhs.X;
            this.Y = rhs.Y;
            this.Width = rhs.Width;
            this.Height = rhs.Height;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NoDrawZoneFormatter, X, Y, Width, Height);
        }
    }
}
