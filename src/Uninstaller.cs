/*
 * After a Yes/No confirmation, resolves each entry in a fixed list of relative paths against the
 * folder holding the running executable and deletes the matching files and directories. Failures
 * are counted, and only the first error message is kept. If any deletion fails, a warning is shown
 * and the exit code is 1. Otherwise a success message appears, and a hidden shell is started to
 * delete the executable after this process exits. Choosing No returns 0 with nothing deleted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

// Removes everything listed in the Targets array, all inside the game folder.
class Uninstaller
{
    private const string Caption = "Uninstall HServer Client Mod";

    [STAThread]
    static int Main()
    {
        Application.EnableVisualStyles();

        string exe = System.Reflection.Assembly.GetExecutingAssembly().Location;
        string gameRoot = Path.GetDirectoryName(exe); // game root: this exe sits there

        DialogResult confirm = MessageBox.Show(
            "This will remove the HServer client mod (the mod that lets you join dedicated servers).\n\nContinue?",
            Caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        if (confirm != DialogResult.Yes)
        {
            return 0; // cancelled
        }

        int removed = 0;
        int failed = 0;
        string firstErr = null;

        foreach (string target in Targets)
        {
            bool isDir = target.EndsWith("/");
            string rel = target.Replace('/', Path.DirectorySeparatorChar)
                               .TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(gameRoot, rel));
            // GetFullPath resolves any ".." segments first, so an entry whose resolved path lacks
            // the gameRoot prefix is skipped.
            if (!full.StartsWith(gameRoot, StringComparison.OrdinalIgnoreCase))
            {
                continue; // safety: never escape the game folder
            }
            try
            {
                if (isDir)
                {
                    // A missing target counts as neither removed nor failed, so rerunning after a
                    // partial uninstall still succeeds.
                    if (Directory.Exists(full))
                    {
                        Directory.Delete(full, true);
                        removed++;
                    }
                }
                else if (File.Exists(full))
                {
                    File.Delete(full);
                    removed++;
                }
            }
            catch (Exception ex)
            {
                failed++;
                if (firstErr == null)
                {
                    firstErr = ex.Message;
                }
            }
        }

        if (failed > 0)
        {
            MessageBox.Show(
                "Some files could not be removed (" + firstErr + ").\nClose the game and try again.",
                Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return 1;
        }

        MessageBox.Show(
            "The HServer client mod was successfully uninstalled.",
            Caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

        // Runs only on full success, so after a failure the executable stays for another attempt.
        SelfDelete(exe);
        return 0;
    }

    // Deletes this exe after it exits (cmd ping trick so the process can release the file).
    private static void SelfDelete(string exe)
    {
        try
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = "cmd.exe";
            // Pinging twice waits about a second, letting this process exit and release its file
            // before del runs. The path is quoted for spaces.
            psi.Arguments = "/c ping 127.0.0.1 -n 2 >nul & del /f /q \"" + exe + "\"";
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            Process.Start(psi);
        }
        catch
        {
            // best effort
        }
    }

    /// <summary>
    /// Entries are relative to the game root and use forward slashes. A trailing slash means a
    /// directory.
    /// </summary>
    private static readonly string[] Targets = new string[]
    {
        "FSD/Binaries/Win64/dwmapi.dll",
        "FSD/Binaries/Win64/ue4ss/",
        "FSD/Content/Paks/~mods/HServerClientMod_P.pak"
    };
}
