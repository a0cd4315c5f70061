using System;
using System.Windows.Forms;
using System.IO;

namespace Meta
{
/// <summary>
/// This class knows how to get around inside the meta directory.  It knows the location
/// of the help files and so on.
/// </summary>
public class Installation
  {
  //+---------------------------------------------------------
  //| Info specific to my installation

  public static string installDirectory;

  public static string helpDirectory;

  //+---------------------------------------------------------
  //| Paths to various directories and files that we want to open

  //<summary> Paths to different kinds of stuff </summary>
  private static string productName = "Meta";

  public static string HelpFilePath (string name)  
    { return helpDirectory + Path.DirectorySeparatorChar + name; }

  /// <summary>
  /// For example type "ref" and name "car" give Help\ref\car.htm under the install folder.
  /// </summary>
  public static string HelpFilePath (string type, string name) 
    { return helpDirectory + Path.DirectorySeparatorChar + type + Path.DirectorySeparatorChar + name + ".htm"; }

  static Installation()
    {
    installDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
    // Walks up from the application base until a folder named exactly like productName is found or
    // the path runs out.
    while ((installDirectory != "") && (installDirectory != null) && 
           (Path.GetFileName(installDirectory) != productName))
      installDirectory = Path.GetDirectoryName(installDirectory);
    // Only a message is shown on failure; helpDirectory is still built from whatever path remains.
    if (Path.GetFileName(installDirectory) != productName)
      MessageBox.Show("Please make sure the system is installed in a directory called " + productName + ".  "
                      + "Some features won't work otherwise.",
                      "Can't find installation directory");

    helpDirectory = installDirectory + Path.DirectorySeparatorChar + "Help";
    }

  }
}
