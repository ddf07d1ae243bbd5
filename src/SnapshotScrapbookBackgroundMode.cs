/*
 * Six scrapbook background modes; Blank, valued zero, is the default.
 */
using System;
namespace BackgroundSwitcher
{
	public enum SnapshotScrapbookBackgroundMode
	{
		Blank,
		Specific,
		Random,
		OneOfTheOthers,
		Wood,
		Cork
	}
}
