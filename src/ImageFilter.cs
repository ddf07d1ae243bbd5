/*
 * Six image filter choices, with None as the zero default.
 */
using System;
namespace BackgroundSwitcher
{
	public enum ImageFilter
	{
		None,
		Grayscale,
		Sepia,
		Desaturate,
		SoftenColours,
		Random
	}
}
