namespace BackgroundSwitcher
{
    /// <summary>
    /// What the Vladstudio service says about the account of a keycode. Only a premium account may
    /// choose wallpapers by keyword; a free one gets the free wallpapers.
    /// </summary>
    public class VladUser
    {
        public bool IsPremium;
    }
}
