/*
 * Creates one image from a list of downloaded photos for a screen, and reports how many photos a
 * screen needs.
 */
using System.Collections.Generic;
using System.Drawing;
using System;

namespace BackgroundSwitcher
{
    public interface IMontageGenerator : IDisposable
    {
        int CalculatePhotosNeeded(IScreen screen);

        Image CreateMontage(List<DownloadedPhoto> photos, IScreen screen);
    }
}
