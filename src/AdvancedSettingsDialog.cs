/*
 * Adds a private enumeration of eleven modes to the partial dialog class, so only code inside that
 * class can use it.
 */
using System.Resources;
using System.Windows.Forms;

namespace BackgroundSwitcher
{
    public partial class AdvancedSettingsDialog : DialogBase
    {
        /// <summary>
        /// Values are implicit, from 0 for General to 10 for About, so reordering members renumbers
        /// them.
        /// </summary>
        private enum AdvancedMode
        {
            General,
            Advanced,
            Pictures,
            Montages,
            Sources,
            Switching,
            NoDrawZones,
            NeverShowAgain,
            ImportExport,
            WebConnection,
            About
        }
    }
}
