/*
 * Each test writes an optional config and a 3x2 frame image into its folder, starts example.dll
 * there with --screen frame.png and any extra flags, and feeds it a command script on standard
 * input. The checks then read the printed lines, the config file and the images under
 * UserData/Screenshots, decoded with StbImageSharp. xUnit makes a new instance per test, so
 * Dispose deletes only that test's folders.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using StbImageSharp;
using StbImageWriteSharp;
using Xunit;

namespace VelmeTro.Polarized.Tests;

/// <summary>
/// Each test runs the example as its own process in a new folder and reads what it printed and wrote.
/// </summary>
public class ModTests : IDisposable
{
    private readonly List<string> _dirs = new();

    public void Dispose() => _dirs.ForEach(dir => Directory.Delete(dir, true));

    private const string Mod = "VelmeTro/Polarized/";
    /// <summary>
    /// Each press is followed by 0.1 s, six ticks, before the next command.
    /// </summary>
    private const string Shot = "press " + Mod + "Take Screenshot\nwait 0.1\n";
    /// <summary>
    /// Zero capture delay, so the shot needs no three-second wait.
    /// </summary>
    private const string NoDelay = "[Polarized_Screenshots]\nScreencapDelay = 0\n";
    /// <summary>
    /// 3x2 pixels times 4 channels is 24 bytes; the values 0, 10, ..., 230 differ at every
    /// position, so a byte-for-byte match shows the whole frame came through.
    /// </summary>
    private static readonly byte[] Frame = Enumerable.Range(0, 24).Select(i => (byte)(i * 10)).ToArray();

    private (string Out, string Dir) Run(string commands, string cfg = null, params string[] args)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        _dirs.Add(dir);
        Directory.CreateDirectory(Path.Combine(dir, "UserData"));
        if (cfg != null) File.WriteAllText(Path.Combine(dir, "UserData/VelmeTro.cfg"), cfg);
        using (var png = File.Create(Path.Combine(dir, "frame.png")))
            new ImageWriter().WritePng(Frame, 3, 2, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);

        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
        foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "example.dll"), "--screen", "frame.png" }.Concat(args))
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        process.StandardInput.Write(commands);
        // Closing input makes the host's ReadLine return null, ending its loop and the process.
        process.StandardInput.Close();
        // Output is read to the end before WaitForExit, so a full pipe cannot block the child.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, dir);
    }

    private static string Cfg(string dir) => File.ReadAllText(Path.Combine(dir, "UserData/VelmeTro.cfg"));

    private static string[] Shots(string dir) => Directory.GetFiles(Path.Combine(dir, "UserData/Screenshots"));

    private static ImageResult Decode(string file) =>
        ImageResult.FromMemory(File.ReadAllBytes(file), StbImageSharp.ColorComponents.RedGreenBlueAlpha);

    [Fact]
    public void Start_WritesEveryCategoryAndBuildsTheMenu()
    {
        var (output, dir) = Run("menu\n");

        // The mod's page sits under a VelmeTro page, each level two spaces deeper, with default
        // values shown.
        Assert.Contains("VelmeTro\n  Polarized (logo MainIcon)\n    Clone Avatar\n    Clear Clones\n    Spectator FOV = 90\n" +
            "    Toggle Screenshot Preview\n    Capture Delay = 3\n    Take Screenshot\n", output);
        // (?s) lets the dot cross lines, so the keys must appear in this order across the
        // sections.
        Assert.Matches("(?s)Polarized]\n.*AllowUnsupportedOptions = false.*_Screenshots].*ScreencapDelay = 3.0.*\"PNG\".*75" +
            ".*\"UserData/Screenshots\".*_Clones].*ShowPointers = true.*_Cameras].*FieldOfView = 90.0", Cfg(dir));
    }

    [Fact]
    public void Screenshot_WithoutDelay_WritesTheFrameAndCounts()
    {
        var (output, dir) = Run($"level Hub\n{Shot}{Shot}", NoDelay);

        string[] shots = Shots(dir).Order().ToArray();
        Assert.Equal(2, shots.Length);
        // Names are the level title, the date, the time with dots and a count from 1.
        Assert.Matches(@"Hub \d{4}-\d\d-\d\d \d\d\.\d\d\.\d\d 1\.png$", shots[0]);
        Assert.Matches(@" 2\.png$", shots[1]);
        Assert.Equal(Frame, Decode(shots[0]).Data);
        Assert.Contains("[Notification] Success: Screenshot Taken - Image saved to UserData/Screenshots/" + Path.GetFileName(shots[0]), output);
    }

    [Fact]
    public void Screenshot_WithDelay_WaitsForGameTimeAndPlaysInOrder()
    {
        // With the default 3 s delay, 2.9 s (174 ticks) is not enough, so only the timer sound
        // comes before the menu dump; the next 0.2 s crosses 3 s.
        var (output, dir) = Run($"level Hub\npress {Mod}Take Screenshot\nwait 2.9\nmenu\nwait 0.2\n");

        string[] halves = output.Split("VelmeTro\n");
        Assert.Equal("[Audio] UI plays TimerAudio\n", halves[0]);
        // Menu lines start with spaces; dropping them leaves the sounds and the notification in
        // order.
        string[] after = halves[1].Split('\n').Where(l => !l.StartsWith(' ')).ToArray();
        Assert.Equal("[Audio] UI plays StartAudio", after[0]);
        Assert.Equal("[Audio] UI plays CaptureAudio", after[1]);
        Assert.StartsWith("[Notification] Success: Screenshot Taken", after[2]);
        Assert.Equal(Frame, Decode(Assert.Single(Shots(dir))).Data);
    }

    [Fact]
    public void CaptureDelay_IsSavedAndUsedByTheNextPress()
    {
        var (output, dir) = Run($"level Hub\nset {Mod}Capture Delay 0\n{Shot}");

        Assert.Contains("ScreencapDelay = 0.0", Cfg(dir));
        Assert.DoesNotContain("TimerAudio", output);
        Assert.Single(Shots(dir));
    }

    [Fact]
    public void Screenshot_InJpgAndTga()
    {
        // JPG is lossy, so only the size is checked, here with a quality of 150.
        var (_, jpgDir) = Run($"level Hub\n{Shot}", NoDelay + "ImageFormat = \"JPG\"\nJpegQuality = 150\n");
        var (_, tgaDir) = Run($"level Hub\n{Shot}", NoDelay + "ImageFormat = \"TGA\"\n");

        ImageResult jpg = Decode(Assert.Single(Shots(jpgDir), f => f.EndsWith(" 1.jpg")));
        Assert.Equal((3, 2), (jpg.Width, jpg.Height));
        Assert.Equal(Frame, Decode(Assert.Single(Shots(tgaDir), f => f.EndsWith(" 1.tga"))).Data);
    }

    [Fact]
    public void Screenshot_Errors_AreNotifiedAndWriteNothing()
    {
        // No level is loaded here; the empty path and the unknown format "5" each end in an error
        // notification.
        var (malformed, dir) = Run(Shot, NoDelay + "OutputPath = \"\"\n");
        var (invalid, _) = Run(Shot, NoDelay + "ImageFormat = \"5\"\n");

        Assert.Contains("[Notification] Error: Screenshot Failed - Malformed Path", malformed);
        Assert.False(Directory.Exists(Path.Combine(dir, "UserData/Screenshots")));
        Assert.Contains("[Notification] Error: Screenshot Failed - Invalid Config: Unexpected value!", invalid);
    }

    [Fact]
    public void Preview_TogglesPanelMasksAndCaptures()
    {
        string toggle = $"press {Mod}Toggle Screenshot Preview\n";
        // Each dump starts at the Head root, which LoadLevel makes first, so splitting on it gives
        // the three dumps at 1, 2 and 3.
        string[] scenes = Run($"level Hub\n{toggle}scene\nwait 0.2\nscene\n{toggle}scene\n").Out.Split("Head layer");

        // While previewing, the head also sees layer 30, where the preview sits as a child of the
        // head, and the spectator's mask leaves layer 30 out.
        Assert.Contains(" camera mask FFFFFFFF fov 60\n  Preview(Clone) layer 30 at (0, -0.2, 0.7)\nSpectator layer 0 at (0, 0, 0) camera mask BFFFFFFF", scenes[1]);
        // After 0.2 s the preview texture has the frame's 3x2 size and a copy of its pixels.
        Assert.Contains("RenderTexture PreviewRT 3x2 equals frame", scenes[2]);
        Assert.Contains(" camera mask BFFFFFFF fov 60\nSpectator layer 0 at (0, 0, 0) camera mask FFFFFFFF", scenes[3]);
        Assert.DoesNotContain("Preview(Clone)", scenes[3]);
        Assert.Contains("RenderTexture PreviewRT 3x2 released", scenes[3]);
    }

    [Fact]
    public void Preview_WithoutHead_OnlyLogs()
    {
        string output = Run($"press {Mod}Toggle Screenshot Preview\nwait 0.2\nscene\n").Out;

        // Without a level there is no head: only an error is logged, and the texture was never
        // sized.
        Assert.Equal("[Polarized] [Error] Head transform is null!\nRenderTexture PreviewRT 0x0 released\n", output);
    }

    [Fact]
    public void Cloner_ClonesAvatarAndFreezesHeldObjects_ThenClears()
    {
        string clone = $"press {Mod}Clone Avatar\n";
        string[] scenes = Run($"level Hub\ngrab right Blaster\n{clone}{clone}scene\npress {Mod}Clear Clones\nscene\n").Out.Split("Head layer");

        // The original Blaster is untouched and not kinematic; only its copies are frozen.
        Assert.Contains("Blaster layer 0 at (0.3, 1.2, 0.3) not kinematic\n", scenes[1]);
        // Each avatar copy keeps its Body child and gets a big marker; each held-object copy is
        // kinematic with a small one.
        Assert.Equal(2, Regex.Count(scenes[1], @"Avatar\(Clone\) .*\n  Body .*\n  IdentifierBig\(Clone\)"));
        Assert.Equal(2, Regex.Count(scenes[1], @"Blaster\(Clone\) layer 0 at \(0.3, 1.2, 0.3\) kinematic\n  IdentifierSmall\(Clone\)"));
        Assert.DoesNotContain("(Clone)", scenes[2]);
    }

    [Fact]
    public void Cloner_ShowPointersOff_AddsNoPointer()
    {
        string output = Run($"level Hub\ngrab left Blaster\npress {Mod}Clone Avatar\nscene\n", "[Polarized_Clones]\nShowPointers = false\n").Out;

        Assert.Contains("Blaster(Clone)", output);
        Assert.DoesNotContain("Identifier", output);
    }

    [Fact]
    public void Cloner_BeforeALevel_LogsAndDoesNothing()
    {
        // Before a level there are no scene roots, so the text before the texture list is just the
        // error.
        Assert.Equal("[Polarized] [Error] Avatar is null!\n", Run($"press {Mod}Clone Avatar\nscene\n").Out.Split("RenderTexture")[0]);
    }

    [Fact]
    public void SpectatorFov_SetSavesAndAppliesToSpectatorOnly()
    {
        var (output, dir) = Run($"level Hub\nset {Mod}Spectator FOV 120\nscene\n");

        Assert.Contains("Head layer 0 at (0, 1.6, 0) camera mask BFFFFFFF fov 60\nSpectator layer 0 at (0, 0, 0) camera mask FFFFFFFF fov 120\n", output);
        Assert.Contains("FieldOfView = 120.0", Cfg(dir));
    }

    [Fact]
    public void SpectatorFov_IsAppliedOnEveryLevelLoad()
    {
        string output = Run("level Hub\nlevel Arena\nscene\n", "[Polarized_Cameras]\nFieldOfView = 45\n").Out;

        Assert.Contains("Spectator layer 0 at (0, 0, 0) camera mask FFFFFFFF fov 45\n", output);
    }

    [Fact]
    public void Quest_OffersCameraFeaturesOnlyWithUnsupportedOptions()
    {
        // On Quest without the option, the camera items are replaced by a notice, while cloning
        // still works.
        string without = Run($"menu\nlevel Hub\npress {Mod}Clone Avatar\nscene\n", null, "--quest").Out;
        // With the option set, 3 s (180 ticks) reaches the default delay, so the full capture runs
        // once.
        var (with, dir) = Run($"menu\nlevel Hub\npress {Mod}Take Screenshot\nwait 3\n", "[Polarized]\nAllowUnsupportedOptions = true\n", "--quest");

        Assert.Contains("  Polarized (logo MainIcon)\n    Clone Avatar\n    Clear Clones\n    Sorry! Camera stuff don't work on Quest!\n", without);
        Assert.DoesNotContain("Spectator FOV", without);
        Assert.DoesNotContain("Screenshot", without);
        Assert.Contains("Avatar(Clone)", without);
        Assert.Contains("    Spectator FOV = 90\n    Toggle Screenshot Preview\n    Capture Delay = 3\n    Take Screenshot\n", with);
        Assert.Contains("TimerAudio\n[Audio] UI plays StartAudio\n[Audio] UI plays CaptureAudio\n", with);
        Assert.Single(Shots(dir));
    }
}
