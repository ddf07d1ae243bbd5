/*
 * Fetches an XML document from the version-check URL with caching disabled and reads the latest
 * release and an optional beta version, with their download links, into a CheckVersion.
 * IsThereANewerVersionAvailable picks the beta or release entry to match this build and compares
 * it field by field, as numbers, with Application.ProductVersion. Failures at any step give null
 * or false instead of an exception.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using System.Globalization;

namespace BackgroundSwitcher
{
    public class CheckVersion
    {
        /// <summary>
        /// Any exception, whether from the request, the XML parse or a missing latest node or
        /// version attribute, makes this return null.
        /// </summary>
        public static CheckVersion GetLatest()
        {
            try
            {
                string version_resp = WebConnection.ResponseToString(WebConnection.MakeRequest(URLsAndKeys.VersionCheckURL, null, 2000, true, 
                    delegate(System.Net.HttpWebRequest req)
                    {
                        req.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    }));
                XmlDocument xd = new XmlDocument();

                xd.LoadXml(version_resp);
                CheckVersion c = new CheckVersion();
                XmlNode n = xd.DocumentElement.SelectSingleNode("//version/latest");
                c.LatestRelease = n.Attributes["version"].InnerText;
                // The release download link falls back to SwitcherURL when the attribute is
                // absent.
                if (n.Attributes["download"] != null)
                {
                    c.ReleaseDownload = n.Attributes["download"].InnerText;
                }
                else
                {
                    c.ReleaseDownload = URLsAndKeys.SwitcherURL;
                }
                XmlNode b = xd.DocumentElement.SelectSingleNode("//version/latestbeta");
                // A latestbeta element must carry both version and download, since any exception
                // here makes GetLatest return null; without the element the beta fields copy the
                // release ones.
                if (b != null)
                {
                    c.LatestBeta = b.Attributes["version"].InnerText;
                    c.BetaDownload = b.Attributes["download"].InnerText;
                }
                else
                {
                    c.LatestBeta = c.LatestRelease;
                    c.BetaDownload = c.ReleaseDownload;
                }
                return c;
            }
            catch
            {
                return null;
            }
        }

        public static bool IsThereANewerVersionAvailable()
        {
            CheckVersion cv = GetLatest();
            if (cv == null)
            {
                return false;
            }

            // Beta builds compare against the beta version and other builds against the release.
            string to_use = Globals.BetaVersion ? cv.LatestBeta : cv.LatestRelease; 

            //return true is string comparison makes it look like there's a new version available
            try
            {
                // Fields are compared as numbers from major down to build. Example: local 1.2.10
                // against remote 1.2.9 gives equal major and minor and then 9 < 10, so false,
                // where a plain string comparison would rank 1.2.9 higher.
                Int32 am = 0, ai = 0, ap = 0, ab = 0, bm = 0, bi = 0, bp = 0, bb = 0;
                ParseVersion(Application.ProductVersion, ref am, ref ai, ref ap, ref ab);
                ParseVersion(to_use, ref bm, ref bi, ref bp, ref bb);
                if (bm > am) return true;
                if (bm < am) return false;
                if (bi > ai) return true;
                if (bi < ai) return false;
                if (bp > ap) return true;
                if (bp < ap) return false;
                if (bb > ab) return true;
                if (bb < ab) return false;
            }
            catch
            {
                return false;
            }
            return false; // equal (or failed to detect if it's newer)
        }

        /// <summary>
        /// Splits on dots and fills each of the four parts on its own, using 0 when a part is
        /// missing or not a number; for example "2.1" gives 2,1,0,0 and "2.x.3" gives 2,0,3,0.
        /// </summary>
        private static void ParseVersion(string s, ref Int32 major, ref Int32 minor, ref Int32 patch, ref Int32 build)
        {
            char[] splitter = new char[] {'.'};
            string[] bits = s.Split(splitter);
            try
            {
                major = Convert.ToInt32(bits[0], CultureInfo.InvariantCulture);
            }
            catch
            {
                major = 0;
            }

            try
            {
                minor = Convert.ToInt32(bits[1], CultureInfo.InvariantCulture);
            }
            catch
            {
                minor = 0;
            }

            try
            {
                patch = Convert.ToInt32(bits[2], CultureInfo.InvariantCulture);
            }
            catch
            {
                patch = 0;
            }

            try
            {
                build = Convert.ToInt32(bits[3], CultureInfo.InvariantCulture);
            }
            catch
            {
                build = 0;
            }
        }

        public string LatestRelease
        {
            get;
            set;
        }

        public string LatestBeta
        {
            get;
            set;
        }

        public string ReleaseDownload
        {
            get;
            set;
        }

        public string BetaDownload
        {
            get;
            set;
        }
    }
}
