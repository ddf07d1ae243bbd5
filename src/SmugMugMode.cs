/*
 * Two SmugMug modes; Random, valued zero, is the default.
 */
using System;
namespace BackgroundSwitcher
{
	public enum SmugMugMode
	{
		Random,
		SpecificAlbum,
	}
}
