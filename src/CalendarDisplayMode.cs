namespace BackgroundSwitcher
{
#region CalendarDisplayMode
    /// <summary>What the calendar's supposed to display (the 4th previous months only if <em>ThisMonthPreviousAndNextSmall</em>)</summary>
    public enum CalendarDisplayMode
    {
        /// <summary><img src="dm1.png" /></summary>
        ThisMonthPreviousAndNextSmall,
        /// <summary><img src="dm2.png" /></summary>
        ThisMonthBigNextTwoSmall,
        /// <summary><img src="dm3.png" /></summary>
        ThisMonthBig,
        /// <summary><img src="dm4.png" /></summary>
        ThisMonthSmall
    };
#endregion
}
