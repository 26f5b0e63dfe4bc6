using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class SetupTests {
    static string NewFolder() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    [Fact]
    public void ExtractUnpacksTheGameAndReplacesAnEarlierInstall() {
        string folder = NewFolder();
        string game = Path.Combine(folder, "Sytatia spielen.exe");
        Setup.Main(new[] { "--extract", folder });
        byte[] unpacked = File.ReadAllBytes(game);
        File.WriteAllText(game, "broken");
        Setup.Main(new[] { "--extract", folder });
        Assert.Equal(unpacked, File.ReadAllBytes(game));
    }

    [Fact]
    public void ExtractAcceptsAFolderWithATrailingSeparator() {
        string folder = NewFolder();
        Setup.Main(new[] { "--extract", folder + Path.DirectorySeparatorChar });
        Assert.True(File.Exists(Path.Combine(folder, "Sytatia spielen.exe")));
    }

    [Fact]
    public void InstallAndPlayUnpacksStartsTheGameAndClosesTheWindow() {
        string data = NewFolder();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        string failure = null;
        var thread = new Thread(() => {
            var setup = new Setup();
            setup.Controls.OfType<CheckBox>().Single().Checked = false;
            setup.Shown += (s, e) => setup.Controls.OfType<Button>().Single().PerformClick();
            Label status = setup.Controls.OfType<Label>().Last();
            // Closing the window while the game is set up, as Alt+F4 does, is refused.
            status.TextChanged += (s, e) => {
                if (!status.Text.StartsWith("Einen Moment")) return;
                setup.Close();
                if (!setup.Visible) failure = "closed while setting up";
            };
            // The failure path shows a message box. Then, or when the window is still open after a
            // minute, the windows are closed so that the test fails instead of waiting: one a tick,
            // the topmost first, as a modal box must end before the window behind it can close. While
            // the game is still unpacked, setup refuses to close until that ends.
            var watch = new System.Windows.Forms.Timer { Interval = 200 };
            DateTime start = DateTime.Now;
            watch.Tick += (s, e) => {
                if (status.Text.StartsWith("Einrichten fehlgeschlagen") || DateTime.Now - start > TimeSpan.FromMinutes(1)) {
                    failure = status.Text;
                    Application.OpenForms[Application.OpenForms.Count - 1].Close();
                }
            };
            watch.Start();
            Application.Run(setup);
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        Assert.Null(failure);
        Assert.True(File.Exists(Path.Combine(data, "AlteZa-PC-Audio-1", "Sytatia spielen.exe")));
    }
}
