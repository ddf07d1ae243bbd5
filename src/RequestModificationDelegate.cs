/*
 * Callback given an HttpWebRequest to alter in place; returns nothing.
 */
using System.Net;

namespace BackgroundSwitcher
{
    public delegate void RequestModificationDelegate(HttpWebRequest req);
}
