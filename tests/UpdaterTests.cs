/*
 * Runs the updater programs under mono against throwaway application folders and checks the files
 * left behind, the exit code and the printed messages. Run builds each folder with an old a.txt,
 * an untouched keep.txt and an update/ package, copies in the chosen programs from the test output
 * folder, and starts one program with that folder as working directory. Read then loads files
 * relative to it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class UpdaterTests
{
    /// <summary>
    /// The two programs a package can carry; each test picks which of them are packaged.
    /// </summary>
    const string Controller = "updateController.exe", DB = "updateControllerDB.exe";

    // Lays out a fresh application folder (a.txt, keep.txt, update.exe and, when given, a file
    // appFile; update/ with a new a.txt, sub/b.txt, sub/deep/c.txt and the packaged programs),
    // then runs one program there with mono, standard input redirected.
    static (string App, int Code, string Output) Run(string program, string[] packaged, string? dbExit = null, string? appFile = null)
    {
        // Two levels down, so that a controller started from a wrong base folder writes only
        // inside this test's own temporary folder.
        var app = Path.Combine(Directory.CreateTempSubdirectory("updater").FullName, "in", "app");
        var update = Path.Combine(app, "update");
        Directory.CreateDirectory(Path.Combine(update, "sub", "deep"));
        File.WriteAllText(Path.Combine(app, "a.txt"), "old");
        File.WriteAllText(Path.Combine(app, "keep.txt"), "keep");
        if (appFile != null) File.WriteAllText(Path.Combine(app, appFile), "");
        File.WriteAllText(Path.Combine(update, "a.txt"), "new");
        File.WriteAllText(Path.Combine(update, "sub", "b.txt"), "b");
        File.WriteAllText(Path.Combine(update, "sub", "deep", "c.txt"), "c");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "update.exe"), Path.Combine(app, "update.exe"));
        foreach (var name in packaged) File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(update, name));

        var start = new ProcessStartInfo("mono", program)
        {
            WorkingDirectory = app,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.Environment["MONO_IOMAP"] = "all";
        // Together with the UTF-8 output encoding, this lets the Japanese messages compare equal
        // to the literals below.
        start.Environment["LANG"] = "C.UTF-8";
        // An inherited value is removed first, so only dbExit decides the database updater's exit
        // code, which is 0 when unset.
        start.Environment.Remove("UPDATE_DB_EXIT");
        if (dbExit != null) start.Environment["UPDATE_DB_EXIT"] = dbExit;
        using var p = Process.Start(start)!;
        // Closing input at once means a program that reads the console gets end of input instead
        // of blocking the test.
        p.StandardInput.Close();
        // Output is read to the end before waiting, so a full pipe buffer cannot deadlock the two
        // processes.
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (app, p.ExitCode, output);
    }

    /// <summary>
    /// Joins the parts under app, e.g. Read(app, "sub", "deep", "c.txt") reads app/sub/deep/c.txt.
    /// </summary>
    static string Read(string app, params string[] path) => File.ReadAllText(Path.Combine(path.Prepend(app).ToArray()));

    [Fact]
    public void UpdateAppliesPackageAndEmptiesUpdateFolder()
    {
        var (app, _, output) = Run("update.exe", new[] { Controller, DB });

        Assert.Contains("アップデートが正常に終了しました", output);
        Assert.Equal("new", Read(app, "a.txt"));
        Assert.Equal("keep", Read(app, "keep.txt"));
        Assert.Equal("c", Read(app, "sub", "deep", "c.txt"));
        Assert.False(File.Exists(Path.Combine(app, Controller)));
        Assert.False(File.Exists(Path.Combine(app, DB)));
        // The package, programs included, must be cleared from update/ on success.
        Assert.Empty(Directory.EnumerateFileSystemEntries(Path.Combine(app, "update")));
    }

    [Fact]
    public void UpdateWithoutControllerChangesNothing()
    {
        // With no updateController.exe packaged, the package must stay in update/ and not be
        // applied.
        var (app, _, output) = Run("update.exe", new[] { DB });

        Assert.Contains("アップデート対象はありませんでした", output);
        Assert.Equal("old", Read(app, "a.txt"));
        Assert.False(Directory.Exists(Path.Combine(app, "sub")));
        Assert.Equal("b", Read(app, "update", "sub", "b.txt"));
    }

    [Fact]
    public void UpdateKeepsPackageWhenUpdateFails()
    {
        // A database updater exit code of 3 counts as a failure, so the whole package must stay in
        // place.
        var (app, _, output) = Run("update.exe", new[] { Controller, DB }, dbExit: "3");

        Assert.Contains("アップデート中にエラーが発生しました", output);
        Assert.Equal("c", Read(app, "update", "sub", "deep", "c.txt"));
        Assert.True(File.Exists(Path.Combine(app, "update", Controller)));
        Assert.True(File.Exists(Path.Combine(app, "update", DB)));
    }

    [Fact]
    public void ControllerExitCodeFollowsDatabaseUpdater()
    {
        var (app, code, _) = Run("update/updateController.exe", new[] { Controller });
        Assert.Equal(0, code);
        Assert.Equal("new", Read(app, "a.txt"));
        Assert.Equal("b", Read(app, "sub", "b.txt"));

        // The database updater's exit code 3 shows up as 255 from the controller, not passed
        // through.
        Assert.Equal(255, Run("update/updateController.exe", new[] { Controller, DB }, dbExit: "3").Code);
    }

    [Fact]
    public void ControllerReportsErrorWhenCopyFails()
    {
        // An empty file named sub stands where the package's sub folder must go, so copying
        // sub/b.txt fails.
        var (_, code, output) = Run("update/updateController.exe", new[] { Controller }, appFile: "sub");

        Assert.Equal(255, code);
        Assert.Contains("エラーが発生しました。管理者へご連絡をお願いします。", output);
    }
}
