/*
 * Tests Setup.exe end to end by starting it under mono with arguments and checking its console
 * output and exit code. Run points TMPDIR, and ProgramFiles(x86) when a test sets it, at a
 * per-test temporary directory, so the response files Setup writes land there. Data.exe prints its
 * arguments and the text of the /f1 file, so each test can read the filled template from the
 * output.
 */
using System.Diagnostics;
using Xunit;

namespace Setup.Tests;

// Runs the built Setup.exe under mono, as a user does, beside the Data.exe stand-in.
public class SetupTests : IDisposable
{
    const string Completed = "*** Setup process completed or ended! ***";
    const string Failed = "!!!Installation failed!!!";
    const string Html5Point = "{CE07FCF2-147D-43F7-84F5-0264F8FBE5AE}";
    const string Sdk = "{82487A66-70E3-483B-BE5D-7B9D5AD8A775}";

    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own empty directory, which
    /// Dispose removes again.
    /// </summary>
    readonly string temp = Directory.CreateTempSubdirectory("Setup ").FullName;
    /// <summary>
    /// Null unless a test sets it before calling Run.
    /// </summary>
    string? programFiles;

    public void Dispose() => Directory.Delete(temp, true);

    static string Folder(string product) => Path.Combine(AppContext.BaseDirectory, product);

    (int Code, string Output) Run(string folder, params string[] args)
    {
        var info = new ProcessStartInfo("mono") { RedirectStandardOutput = true };
        info.ArgumentList.Add(Path.Combine(folder, "Setup.exe"));
        foreach (string arg in args)
            info.ArgumentList.Add(arg);
        info.Environment["TMPDIR"] = temp;
        info.Environment["ProgramFiles(x86)"] = programFiles;
        // Standard output is read to the end before WaitForExit, because waiting first could block
        // once the pipe buffer fills.
        using var process = Process.Start(info)!;
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Fact]
    public void MissingDataExeFailsTheRun()
    {
        // Setup.exe is copied alone, so no Data.exe sits beside it.
        File.Copy(Path.Combine(Folder("html5point"), "Setup.exe"), Path.Combine(temp, "Setup.exe"));
        var (code, output) = Run(temp);
        Assert.Contains("ERROR:  File not found: " + Path.Combine(temp, "Data.exe"), output);
        Assert.Contains(Failed, output);
        // Setup reports failure with exit code 0 and completion with 1, as the later tests also
        // expect.
        Assert.Equal(0, code);
    }

    [Fact]
    public void SilentInstallHandsTheFilledSetupTemplateToDataExe()
    {
        string target = Path.Combine(temp, "Zenda Vik");
        var (code, output) = Run(Folder("html5point"), "-i", target, "Sample User", "ZendaVik");
        string iss = Path.Combine(temp, "Html5Point", "Setup.iss");
        Assert.Contains("Installing...", output);
        // The trailing newline from Console.WriteLine pins the path as the last argument.
        Assert.Contains("Data.exe started with: /s /f1" + iss + "\n", output);
        Assert.Contains(Html5Point + "-SdAskDestPath-0]", output);
        // Each line of the response file ends in a carriage return, so this check matches the
        // whole value.
        Assert.Contains("szDir=" + target + "\r", output);
        Assert.Contains("szName=Sample User\r", output);
        Assert.Contains("szCompany=ZendaVik\r", output);
        // The response file is gone once Setup exits.
        Assert.False(File.Exists(iss));
        Assert.Contains(Completed, output);
        Assert.Equal(1, code);
    }

    [Fact]
    public void SilentInstallWithoutTargetInstallsUnderProgramFiles()
    {
        // With no target given, Setup joins ProgramFiles(x86) with ZendaVik, which here gives
        // temp/ZendaVik.
        programFiles = temp;
        Assert.Contains("szDir=" + Path.Combine(temp, "ZendaVik") + "\r", Run(Folder("html5point"), "-i").Output);
    }

    [Fact]
    public void RelativeTargetIsRefused()
    {
        var (code, output) = Run(Folder("html5point"), "-i", "ZendaVik");
        Assert.Contains("ERROR:Target path is invalid!!!", output);
        Assert.DoesNotContain("Data.exe started", output);
        Assert.Equal(0, code);
    }

    [Fact]
    public void SilentUninstallHandsTheUninstallTemplateToDataExe()
    {
        var (code, output) = Run(Folder("html5point"), "-u");
        string iss = Path.Combine(temp, "Html5Point", "Uninstall.iss");
        Assert.Contains("Uninstalling...", output);
        Assert.Contains("Data.exe started with: /s /f1" + iss + "\n", output);
        Assert.Contains(Html5Point + "-MessageBox-0]", output);
        Assert.False(File.Exists(iss));
        Assert.Contains(Completed, output);
        Assert.Equal(1, code);
    }

    [Fact]
    public void SdkPackageGetsTheSdkTemplates()
    {
        Assert.Contains(Sdk + "-SdAskDestPath-0]", Run(Folder("sdk"), "-i", temp).Output);
        // The SDK package uses its own product code in both templates.
        Assert.Contains(Sdk + "-MessageBox-0]", Run(Folder("sdk"), "-u").Output);
    }

    [Fact]
    public void NoArgumentStartsDataExeInteractively()
    {
        var (code, output) = Run(Folder("html5point"));
        Assert.Contains("Data.exe started with: \n", output);
        // The Html5Point folder exists but holds no response file when Setup runs without
        // arguments.
        Assert.Empty(Directory.GetFiles(Path.Combine(temp, "Html5Point")));
        Assert.Contains(Completed, output);
        Assert.Equal(1, code);
    }

    [Fact]
    public void UnknownArgumentPrintsTheHelp()
    {
        var (code, output) = Run(Folder("html5point"), "-x");
        Assert.Contains("Setup.exe -i <TARGET> <USERNAME> <COMPANYNAME> =>For Silent Installation", output);
        Assert.Contains("ERROR: Invalid argument!", output);
        Assert.DoesNotContain("Data.exe started", output);
        Assert.Contains(Failed, output);
        Assert.Equal(0, code);
    }
}
