/*
 * Holds a photo together with the switcher it is associated with.
 */
namespace BackgroundSwitcher
{
  public class SwitchPhoto
  {
    public IPhoto   Photo { get; set; }
    public SwitcherBase Switcher { get; set; }
  }
}
