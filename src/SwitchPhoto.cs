/*
 * Pairs a photo with the switcher that supplied it.
 */
namespace BackgroundSwitcher
{
    public class SwitchPhoto
    {
        public IPhoto Photo {get;set;}
        public SwitcherBase Switcher {get;set;}
    }
}
