/*
 * A Windows Forms installer that unpacks a zip archive embedded in the executable into a per-user
 * folder under local application data, can add a desktop shortcut, then starts the unpacked game
 * and closes. The constructor builds a fixed-size dialog. Its button runs Install, which locks the
 * controls and runs Extract on a worker thread so the window stays responsive. On failure, Install
 * restores the controls so the user can retry. Main can also skip the window and extract into a
 * folder given on the command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Drawing;
using System.IO.Compression;
using System.Windows.Forms;

public class Setup : Form {
    Button install;
    /// <summary>
    /// This folder is the extraction target, the shortcut's working directory and the launch
    /// directory, so all three stay in step.
    /// </summary>
    readonly string destination = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlteZa-PC-Audio-1");
    Label status;
    CheckBox shortcut;
    ProgressBar progress;

    public Setup() {
        Text = "Sytatia Saves the Pink | Windows";
        ClientSize = new Size(650, 490);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.FromArgb(23, 19, 35);
        ForeColor = Color.White;
        Font = new Font("Segoe UI", 11f);

        Label title = new Label {
            Text = "SYTATIA SAVES THE PINK", Location = new Point(30, 23), Size = new Size(590, 46),
            Font = new Font("Segoe UI", 25f, FontStyle.Bold), ForeColor = Color.HotPink
        };
        Controls.Add(title);
        PictureBox art = new PictureBox {
            Location = new Point(30, 83), Size = new Size(220, 155), SizeMode = PictureBoxSizeMode.Zoom
        };
        // The resource name must match exactly; if it is absent the stream is null, the Bitmap
        // constructor throws, and the window cannot be built.
        using (Stream artStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("title.png")) {
            art.Image = new Bitmap(artStream);
        }
        Controls.Add(art);

        Label text = new Label {
            Text = "Willkommen!\r\nDein C64-Abenteuer ist startklar.\r\n\r\nSpiel + Emulator + digitale Samples\r\nAlles schon eingerichtet.",
            Location = new Point(275, 90), Size = new Size(350, 160)
        };
        Controls.Add(text);
        Label tips = new Label {
            Text = "Pfeiltasten: bewegen   |   Leertaste: Start / Feuer\r\nF1: Waffe wechseln   |   Unten + Leertaste: Kettensäge\r\n\r\nWindows 10/11 (64 Bit). Kein Administrator nötig.",
            Location = new Point(30, 250), Size = new Size(590, 90)
        };
        Controls.Add(tips);

        shortcut = new CheckBox { Text = "Startsymbol auf dem Desktop anlegen", Location = new Point(30, 340), Size = new Size(580, 28), Checked = true };
        Controls.Add(shortcut);
        progress = new ProgressBar { Location = new Point(30, 377), Size = new Size(590, 9), Style = ProgressBarStyle.Blocks };
        Controls.Add(progress);
        status = new Label { Text = "Schöne Grüße von Sytatia und seiner KI!", Location = new Point(30, 403), Size = new Size(335, 55) };
        Controls.Add(status);
        install = new Button {
            Text = "Installieren und spielen", Location = new Point(380, 400), Size = new Size(240, 55),
            BackColor = Color.HotPink, ForeColor = Color.FromArgb(23, 19, 35), FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 11f, FontStyle.Bold)
        };
        // Install catches its own exceptions, so nothing escapes this async event handler.
        install.Click += async (s, e) => await Install();
        Controls.Add(install);
        // While the close box is hidden, the game is being set up: closing by keyboard or taskbar
        // then would end the extraction halfway, so it is refused.
        FormClosing += (s, e) => e.Cancel = !ControlBox && e.CloseReason == CloseReason.UserClosing;
    }

    async Task Install() {
        install.Enabled = false;
        shortcut.Enabled = false;
        // Hiding the close box shows that the window can't be closed while the game is set up.
        ControlBox = false;
        // Marquee mode is used because extraction reports no measurable progress.
        progress.Style = ProgressBarStyle.Marquee;
        status.Text = "Einen Moment – das Spiel wird eingerichtet …";
        try {
            // Extraction runs off the UI thread; after the await, execution resumes on the UI
            // thread, so the controls below can be changed directly.
            await Task.Run(() => Extract(destination));
            if (shortcut.Checked) {
                // The shortcut is made through the Windows Script Host COM object, late bound
                // through dynamic.
                dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
                dynamic link = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Sytatia Saves the Pink.lnk"));
                link.TargetPath = Path.Combine(destination, "Sytatia spielen.exe");
                link.WorkingDirectory = destination;
                link.Description = "Sytatia Saves the Pink – Pfeiltasten und Leertaste";
                link.Save();
            }
            var launch = new ProcessStartInfo(Path.Combine(destination, "Sytatia spielen.exe")) {
                WorkingDirectory = destination
            };
            Process.Start(launch);
            // Close() reports CloseReason.UserClosing, so the close box must be shown again first,
            // or the FormClosing handler would cancel this close.
            ControlBox = true;
            Close();
        } catch (Exception error) {
            status.Text = "Einrichten fehlgeschlagen. Bitte erneut versuchen.";
            MessageBox.Show(error.Message, Text);
            install.Enabled = true;
            shortcut.Enabled = true;
            ControlBox = true;
            progress.Style = ProgressBarStyle.Blocks;
        }
    }

    static void Extract(string dest) {
        Directory.CreateDirectory(dest);
        // Ending root with exactly one separator makes the prefix check exact: for dest C:\A\Game
        // it accepts C:\A\Game\x but rejects C:\A\Game2\x.
        string root = Path.GetFullPath(dest).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        using (Stream input = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip"))
        using (ZipArchive archive = new ZipArchive(input, ZipArchiveMode.Read)) {
            foreach (ZipArchiveEntry entry in archive.Entries) {
                // An entry name with .. segments or an absolute path can point outside dest;
                // GetFullPath resolves it so the check below sees the real location.
                string target = Path.GetFullPath(Path.Combine(dest, entry.FullName));
                // The first such entry stops the whole extraction, and entries before it remain
                // written.
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new IOException("Ungültiger Dateipfad im Paket.");
                // An empty Name marks a directory entry, whose full name ends in a slash.
                if (entry.Name.Length == 0) Directory.CreateDirectory(target);
                else {
                    // Parent folders are created here because an archive need not list its
                    // directories as entries.
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    using (Stream entryStream = entry.Open())
                    using (FileStream output = File.Create(target)) entryStream.CopyTo(output);
                }
            }
        }
    }

    [STAThread]
    public static void Main(string[] args) {
        // Exactly the two arguments "--extract <folder>" unpack without a window, and any error
        // from Extract is left unhandled. Any other arguments open the installer.
        if (args.Length == 2 && args[0] == "--extract") Extract(args[1]);
        else { Application.EnableVisualStyles(); Application.Run(new Setup()); }
    }
}
