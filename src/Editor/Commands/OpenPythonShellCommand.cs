/*
 * Opens a PowerShell window in the Python 3 environment folder and prints a help banner. That
 * folder and its Scripts subfolder are put first on PATH, and pip is pointed at a pip.ini inside
 * the folder. If no editable Python 3 language exists, the command does nothing. Any exception
 * while building or starting the process is logged and shown to the user as an error notification.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Languages;
using Rhino.UI;
using RhinoCodeEditor.Attributes;


namespace RhinoCodeEditor.Editor.Commands;

[CommandId("editor.openPythonShell")]
sealed class OpenPythonShellCommand : WithEditorReadyNotEmbeddedCommand {

  public OpenPythonShellCommand () {
    Title = Localization.LocalizeString ("Open Python 3 Shell", 54);
    Description = Localization.LocalizeString ("Open new terminal window to run python or pip", 55);
  }


  public override Task ExecuteWith (RCE rce) {
    // Takes the first editable language that passes the Python 3 spec; null means none is
    // registered.
    var python3 = RCE.EditableLanguages.WherePasses (LanguageSpec.Python3).FirstOrDefault ();
    if (python3 is null) {
      return Task.CompletedTask;
    }

    try {
      // Two `GetDirectoryName` calls step up two levels from the "default" environment's location;
      // for a location A\B\C this gives A.
      var envPath = Path.GetDirectoryName (Path.GetDirectoryName (python3.Environs.OfIdentity ("default").Location));
      var scriptsPath = Path.Combine (envPath, "Scripts");
      // `UseShellExecute` must be false for the `EnvironmentVariables` set below to apply to the
      // started process.
      var psi = new ProcessStartInfo {
        FileName = "powershell.exe",
        WorkingDirectory = envPath,
        UseShellExecute = false,
        Arguments = $"-NoLogo -NoExit -Command \"echo \"\"{SHELL_MESSAGE}\"\"\""
      };

      // Prepending the folders makes the python and pip found there win over any others already on
      // PATH.
      psi.EnvironmentVariables["PATH"] = $"{envPath};{scriptsPath};{Environment.GetEnvironmentVariable ("PATH")}";
      psi.EnvironmentVariables["PIP_CONFIG_FILE"] = Path.Combine (envPath, "pip.ini");
      Process.Start (psi);

    } catch (Exception error) {
      RhinoCode.Logger.Error ($"Error opening python shell | {error}");
      rce.NotifyError (Localization.LocalizeString ("Error Opening Python 3 Shell", 56));
    }

    return Task.CompletedTask;
  }


  /// <summary>
  /// This text is embedded in a command-line argument. Double quote characters added here would change how
  /// it is parsed.
  /// </summary>
  const string SHELL_MESSAGE =

"""
Run python that ships with Rhino:
    python

Run pip that ships with Rhino:
    pip

List already installed packages, in an environment run:
    pip list --path './site-env/<environment-name>'

List already installed packages under libs/site-packages, run:
    pip list

Install a package into any of package environments under /site-env, run:
    pip install <package-name> --target './site-env/<environment-name>'

Install a package under libs/site-packages, run:
    pip install <package-name>

PIP_CONFIG_FILE env var is set to custom ./pip.ini file on this shell

""";
}
