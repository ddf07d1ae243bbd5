/*
 * Montage builder contract: reports how many photos a screen needs, then combines downloaded
 * photos into one image for that screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace BackgroundSwitcher
{
    public interface IMontageGenerator : IDisposable
    {
        Int32 CalculatePhotosNeeded(IScreen screen);
        Image CreateMontage(List<DownloadedPhoto> photos, IScreen screen);
    }
}
