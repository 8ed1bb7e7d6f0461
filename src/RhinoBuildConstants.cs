using System;

namespace RhinoCodeEditor {
  /// <summary>
  /// Constants are compiled into callers, so callers need rebuilding after a change.
  /// </summary>
  static class RhinoBuildConstants {
    /// <summary>
    /// Ex. 5.0.20609.19030
    /// </summary>
    public const string VERSION_STRING = "8.26.25349.19001";

    /// <summary>
    /// Ex. 5.0
    /// </summary>
    public const string MAJOR_MINOR_VERSION_STRING = "8.26";
    /// <summary>
    /// Ex. 5
    /// </summary>
    public const string MAJOR_VERSION_STRING = "8";

    /// <summary> Rhino "Release" or WIP version. </summary>
    public const int MAJOR_VERSION = 8;

    /// <summary> Rhino SR version. </summary>
    public const int MINOR_VERSION = 26;

    /// <summary> Build Date </summary>
    public const int YEAR = 2025;

    /// <summary> Build Date </summary>
    public const int MONTH = 12;

    /// <summary> Build Date </summary>
    public const int DAY_OF_MONTH = 15;
    /// <summary> Build Date </summary>
    public const int HOUR = 19;
    /// <summary> Build Date </summary>
    public const int MINUTE = 0;

    /// <summary> True if this is a pre-release build </summary>
    public const bool PRE_RELEASE = false;
    /// <summary> these are the only caller identification tokens currently in RhinoLicenseCore that will allow a v8 license to be accepted </summary>
    public static readonly Guid LICENSE_GUID_V7_COMMERCIAL = new Guid("00000000-0000-0000-0000-000000000007");
    /// <summary>
    /// LICENSE_GUID_THIS_VERSION refers to this field, so replacing it changes the identifier sent
    /// as the current version.
    /// </summary>
    public static readonly Guid LICENSE_GUID_V8_COMMERCIAL = new Guid("00000000-0000-0000-0000-000000000008");
    /// <summary>
    /// Declared after the fields that the static initializers below read. Static fields initialize
    /// in textual order, so moving the references above their targets would read Guid.Empty.
    /// </summary>
    public static readonly Guid LICENSE_GUID_V6_WIP = new Guid("00000000-0000-0000-0000-000000000006");

    /// <summary>
    /// Which guid will we send as 'this version'
    /// </summary>
    public static readonly Guid LICENSE_GUID_THIS_VERSION = LICENSE_GUID_V8_COMMERCIAL;
    /// <summary>
    /// What is the previous/released version guid
    /// </summary>
    public static readonly Guid LICENSE_GUID_PREV_VERSION = LICENSE_GUID_V7_COMMERCIAL;
    /// <summary> True if to use the new commercial licenser, false if to use developer. this is only controlling the inapp license dialog  </summary>
    public const bool USE_COMMERCIAL_LICENSE = true;

    /// <summary> the 8.x tracking ID. previously used by 7.x and 6.x. </summary>
    public const string GoogleAnalyticsRhinoTrackingID = "YOUR_TRACKING_ID";

    /// <summary>
    /// Return the registry root.
    /// </summary>
    public static string RegistryRoot
    {
      // With MAJOR_VERSION 8, the key ends in "\\8.0". The minor part is always written as 0, so
      // every service release shares one root.
      get { return string.Format("Software\\TelteRa\\Rhinoceros\\{0}.0", MAJOR_VERSION); }
    }
  }
}
