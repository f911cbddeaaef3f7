/*
 * Starts the browser executable with a per-user profile folder and two unpacked extension folders.
 * If current-app.txt exists beside the launcher, the files are taken from the subfolder it names.
 * Any failure is shown in an error box and returns exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

class InstalledLauncher
{
    [STAThread]
    static int Main()
    {
        try
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            var currentFile = Path.Combine(root, "current-app.txt");
            if (File.Exists(currentFile))
            {
                var name = File.ReadAllText(currentFile).Trim();
                // The name must start with App- and contain no directory part, so "..\App-x" fails
                // because GetFileName returns just App-x.
                if (!name.StartsWith("App-", StringComparison.Ordinal) || Path.GetFileName(name) != name)
                    throw new IOException("Invalid browser installation reference.");
                var current = Path.Combine(root, name);
                if (!File.Exists(Path.Combine(current, "calleto-browser.exe")))
                    throw new IOException("The current browser installation is missing.");
                root = current;
            }
            var profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calleto Browser Native", "User Data");
            var iconTarget = Path.Combine(profile, "Default", "Calleto Profile.ico");
            // Copies only when the profile's Default folder already exists, overwriting any
            // earlier icon.
            if (Directory.Exists(Path.GetDirectoryName(iconTarget)) && File.Exists(Path.Combine(root, "Calleto Browser.ico")))
                File.Copy(Path.Combine(root, "Calleto Browser.ico"), iconTarget, true);
            var extensions = Path.Combine(root, "apps", "excel") + "," + Path.Combine(root, "apps", "calleto-adblock");
            var info = new ProcessStartInfo(
                Path.Combine(root, "calleto-browser.exe"),
                "--user-data-dir=\"" + profile + "\" --load-extension=\"" + extensions + "\" --no-default-browser-check");
            info.WorkingDirectory = root;
            info.UseShellExecute = false;
            // The launcher does not wait for the browser and returns 0 once it starts.
            Process.Start(info);
            return 0;
        }
        catch (Exception error)
        {
            MessageBox.Show(error.Message, "Calleto Browser", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
