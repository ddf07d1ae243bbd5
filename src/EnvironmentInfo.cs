using System;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Management;

namespace BackgroundSwitcher
  {
  // This class is used to gather details about the current computer environment.
  // The details are shown when Help/About is displayed so that if users experience
  // problems with the application they can pass these details onto others when
  // asking for help.
  // Due to constraints of time and effort, not all environment details are retrieved. Just
  // enough for the purposes of getting at the OS version details and that sort of thing. 

  public sealed class EnvironmentInfo
    {
    // Public interface - this builds a string containing the current O/S and Environment
    // information.

    public static string GetSystemInformation()
      {
      // Indent put before every line so the whole block sits inset inside the About text.
      string s = "   ";

      StringBuilder builder = new StringBuilder();

      // Get the O/S version information from the Win32_OperatingSystem class.
      // We are better retrieving this information from WMI than the current
      // version of .NET does.

      try
        {
        ObjectQuery query = new ObjectQuery("SELECT Caption, Version, ServicePackMajorVersion, ServicePackMinorVersion FROM Win32_OperatingSystem");

        // A null scope makes the searcher use the default management scope on the local machine.
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(null, query))
          {
          // Each returned instance adds three lines: the caption, the service pack as major.minor
          // (for example "Service Pack: 3.0"), then the version.
          foreach (ManagementBaseObject managementObject in searcher.Get())
            {
            ManagementObject entry = managementObject as ManagementObject;

            builder.AppendFormat(CultureInfo.InvariantCulture,
                                 "{0}{1}{2}",
                                 s,
                                 entry["Caption"],
                                 Environment.NewLine);

            builder.AppendFormat(CultureInfo.InvariantCulture,
                                  "{0}Service Pack: {1}.{2}{3}",
                                  s,
                                  entry["ServicePackMajorVersion"],
                                  entry["ServicePackMinorVersion"],
                                  Environment.NewLine);

            builder.AppendFormat(CultureInfo.InvariantCulture,
                                  "{0}OS Version: {1}{2}",
                                  s,
                                  entry["Version"],
                                  Environment.NewLine);
            }
          }
        }
      catch
        {
        // Any failure in the query, even one after some lines were already added, appends the name
        // worked out from Environment with the raw version string after it, e.g. "Windows XP
        // (Microsoft Windows NT 5.1.2600 Service Pack 3)".
        builder.AppendFormat(CultureInfo.InvariantCulture,
                              "{0}{1} ({2}){3}",
                              s,
                              GetOSVersionFromEnvironment(),
                              Environment.OSVersion.VersionString,
                              Environment.NewLine);
        }

      // Get the .NET information from Environment.Version

      try
        {
        // Environment.Version gives the common language runtime version, so on .NET Framework 4.x
        // this reads like 4.0.30319.42000 rather than the product number.
        builder.AppendFormat("{0}.NET Framework Version: {1}{2}",
                             s,
                             Environment.Version.ToString(),
                             Environment.NewLine);
        }
      catch (Exception ex)
        {
        builder.AppendFormat("{0}.NET Framework version not available: {1}{2}",
                             s,
                             ex.Message,
                             Environment.NewLine);
        }

      return builder.ToString();
      }

    // Attempt to get the operating system version information from Environment.OSVersion.
    // This is just used as a fallback if the management class version fails. 

    private static string GetOSVersionFromEnvironment()
      {
      try
        {
        OperatingSystem osVersion = Environment.OSVersion;
        // Only the Win32Windows and Win32NT platforms are named; any other platform, any version
        // number not listed, or any exception ends at the final fallback string.
        switch (osVersion.Platform)
          {
          case PlatformID.Win32Windows:
            switch (osVersion.Version.Minor)
              {
              case 0:
                return "Windows 95";

              case 10:
                return (osVersion.Version.Revision.ToString(CultureInfo.InvariantCulture) == "2222A")? "Windows 98 Second Edition" : "Windows 98";

              case 90:
                return "Windows Me";
              }
            break;

          case PlatformID.Win32NT:
            switch (osVersion.Version.Major)
              {
              case 3:
                return "Windows NT 3.51";

              case 4:
                return "Windows NT 4.0";

              case 5:
                // Major 5 with minor 0 is named 2000; every other minor, such as 5.1 or 5.2, is
                // named XP.
                return (osVersion.Version.Minor == 0) ?  "Windows 2000" : "Windows XP";

              case 6:
                return "Windows Vista";
              }
            break;
          }
        }
      catch
        {
        }

      return "Unkown O/S";
      }
    
    }
  }
