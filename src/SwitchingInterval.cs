/*
 * Twenty switching intervals from ten seconds to seven days; each name gives unit and count.
 */
namespace BackgroundSwitcher
{
	public enum SwitchingInterval
	{
		Seconds10,
		Seconds15,
		Seconds30,
		Minutes1,
		Minutes2,		
		Minutes3,
		Minutes5,
		Minutes10,
		Minutes15,
		Minutes20,
		Minutes30,
		Hours1,
		Hours2,
		Hours3,
		Hours4,
		Hours8,
		Hours12,
		Days1,
		Days2,
		Days7
	}
}
