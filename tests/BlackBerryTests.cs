/*
 * Runs the BlackBerry 10 module through its editor panels and build postprocessor, then checks the
 * built .bar's descriptor, manifest and entries, the files kept for the device under the scratch
 * HOME, and Logs. Settings and BuildWindow repaint a new extension with button labels to click,
 * after Type has given field values by label; file dialogs answer from
 * EditorUtility.filePanelAnswers, so a path is queued before the click that opens one. The
 * constructor points HOME at a fresh folder, creates the registration folder and a device folder
 * with its password and PIN, adds a native plugin and sets player settings and a Debug build type;
 * tests that sign or need a token call Register first. Dispose closes windows and deletes the
 * scratch folders.
 */
using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEditor.BB10;
using UnityEditor.Modules;
using UnityEngine;
using Xunit;
using static Support;

public class BlackBerryTests : IDisposable
{
    const string Device = "127.0.0.2";
    /// <summary>
    /// xUnit creates an instance per test case, so each test loads the module afresh.
    /// </summary>
    readonly IPlatformSupportModule module = ModuleManager.LoadModule(typeof(TargetExtension).Assembly);
    readonly string home = Scratch(), project = Scratch(), output = Scratch();
    readonly string registration;
    string devicePath => Path.Combine(home, ".bb10-devices", Device);

    public BlackBerryTests()
    {
        Environment.SetEnvironmentVariable("HOME", home);
        // Read after HOME is changed, so the registration lies inside the scratch home.
        registration = BB10Utilities.GetRegistrationPath();
        Directory.CreateDirectory(registration);
        Directory.CreateDirectory(devicePath);
        // Matches devicePassword below; the PIN is what the token tests expect in devicePINs.
        File.WriteAllText(Path.Combine(devicePath, "password"), "secret");
        File.WriteAllText(Path.Combine(devicePath, "pin"), "2A3B4C5D");
        Directory.CreateDirectory(Path.Combine(project, "Assets/Plugins/BlackBerry"));
        // Expected as lib/libfoo.so in a built bar.
        File.WriteAllText(Path.Combine(project, "Assets/Plugins/BlackBerry/libfoo.so"), "native");
        PlayerSettings.bundleIdentifier = "com.example.game";
        PlayerSettings.bundleVersion = "1.2.3.45";
        PlayerSettings.productName = "Game";
        PlayerSettings.defaultInterfaceOrientation = UIOrientation.AutoRotation;
        PlayerSettings.BlackBerry.deviceAddress = Device;
        PlayerSettings.BlackBerry.devicePassword = "secret";
        // Empty until Register stores the typed CSK password here.
        PlayerSettings.BlackBerry.cskPassword = string.Empty;
        BB10Utilities.ProcessDebugToken(null);
        // Builds that never choose Release stay unsigned in development mode.
        EditorUserBuildSettings.blackberryBuildType = BlackBerryBuildType.Debug;
        Logs.Clear();
    }

    public void Dispose()
    {
        CloseWindows();
        // Build may leave the project folder current, so step out of it before deleting.
        Environment.CurrentDirectory = Path.GetTempPath();
        foreach (var folder in new[] { home, project, output }) Directory.Delete(folder, true);
    }

    /// <summary>
    /// Repaints a new extension with these labels as clicks; with none, as after Type, it only lets
    /// the fields take the typed values.
    /// </summary>
    void Settings(params string[] clicks) => Repaint(module.CreateSettingsEditorExtension().PublishSectionGUI, clicks);
    void BuildWindow(params string[] clicks) => Repaint(module.CreateBuildWindowExtension().ShowPlatformBuildOptions, clicks);

    string TokenFile(string text)
    {
        string path = Path.Combine(output, "bbidtoken.csk");
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Types the four signing fields by label, then clicks the panel's Register and Ok in one
    /// repaint.
    /// </summary>
    void Register(string token, string company, string password, string confirm)
    {
        Type("PlayerSettings.BlackBerryBBRegTokenPath", token);
        Type("PlayerSettings.BlackBerryCompanyName", company);
        Type("PlayerSettings.BlackBerryCSKPassword", password);
        Type("PlayerSettings.BlackBerryCSKConfirmPassword", confirm);
        Settings("PlayerSettings.BlackBerryRegister", "Ok");
    }

    /// <summary>
    /// Token with Version and HMAC lines, company Example and passwords pw, later seen as
    /// tokenAuthor and cskPassword.
    /// </summary>
    void Register() => Register(TokenFile("Version=1\nHMAC=0123\n"), "Example", "pw", "pw");

    string CreateToken(string name = "debugtoken.bar")
    {
        string token = Path.Combine(output, name);
        // Queued before the click, since the save dialog it opens takes its path from this queue;
        // the path is returned even if no token is made.
        EditorUtility.filePanelAnswers.Enqueue(token);
        Settings("PlayerSettings.BlackBerryCreateToken");
        return token;
    }

    string Build(BuildOptions options = BuildOptions.None, string name = "game.bar")
    {
        Environment.CurrentDirectory = project;
        string staging = Path.Combine(project, "Temp/StagingArea"), installPath = Path.Combine(output, name);
        // Cleared and recreated so a second Build in one test starts from an empty staging area.
        FileUtil.DeleteFileOrDirectory(staging);
        Directory.CreateDirectory(Path.Combine(staging, "Data/Managed"));
        module.CreateBuildPostprocessor().PostProcess(new BuildPostProcessArgs
        {
            target = BuildTarget.BB10, stagingArea = staging, stagingAreaData = Path.Combine(staging, "Data"),
            stagingAreaDataManaged = Path.Combine(staging, "Data/Managed"), installPath = installPath,
            playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.BB10, options), options = options
        });
        // Returned even when the build stopped, so callers check File.Exists where the bar may be
        // missing.
        return installPath;
    }

    [Fact]
    public void ReleaseBuildIsSignedInstalledAndLaunched()
    {
        Register();
        Type("PlayerSettings.BlackBerryCameraPermissions", "true");
        Settings();
        Type("BuildSettings.BlackBerryBuildType", "Release");
        BuildWindow();
        // AutoRunPlayer installs and launches the bar; Release and the camera permission were set
        // through the panels just above.
        string bar = Build(BuildOptions.AutoRunPlayer);

        string descriptor = Entry(bar, "bar-descriptor.xml");
        Assert.Contains("<id>com.example.game</id>", descriptor);
        Assert.Contains("<name>Game</name>", descriptor);
        Assert.Contains("<versionNumber>1.2.3</versionNumber>", descriptor);
        Assert.Contains("<buildId>45</buildId>", descriptor);
        Assert.Contains("<permission>use_camera</permission>", descriptor);
        Assert.Contains("<image>app_splash_landscape.png</image>", descriptor);
        Assert.Contains("lib/libfoo.so", Entries(bar));
        Assert.Contains("app_splash_portrait.png", Entries(bar));
        Assert.NotNull(Entry(bar, "META-INF/AUTHOR.SF"));
        Assert.DoesNotContain("Application-Development-Mode", Entry(bar, "META-INF/MANIFEST.MF"));
        // A launch adds "launched" and the product name to the app's log in the device folder.
        Assert.Contains("launched Game", File.ReadAllText(Path.Combine(devicePath, "apps/com.example.game/logs/log")));
    }

    [Fact]
    public void NamesWithSpacesOrMarkupAreKeptWhole()
    {
        Register();
        // The space must survive into tokenPath; the copy uploaded to the device is named
        // debugtoken.bar.
        string token = CreateToken("debug token.bar");
        Assert.Equal(token, PlayerSettings.BlackBerry.tokenPath);
        Settings("PlayerSettings.BlackBerryRenewToken", "PlayerSettings.BlackBerryUploadToken");
        Assert.True(File.Exists(Path.Combine(devicePath, "debugtoken.bar")));

        PlayerSettings.productName = "Tom & Jerry <2>";
        PlayerSettings.companyName = "A & B";
        EditorUserBuildSettings.blackberryBuildType = BlackBerryBuildType.Release;
        string descriptor = Entry(Build(BuildOptions.AutoRunPlayer, "my game.bar"), "bar-descriptor.xml");
        // The descriptor escapes markup, Tom & Jerry <2> becoming Tom &amp; Jerry &lt;2&gt;, while
        // the launch log keeps the raw name.
        Assert.Contains("<name>Tom &amp; Jerry &lt;2&gt;</name>", descriptor);
        Assert.Contains("<publisher>A &amp; B</publisher>", descriptor);
        Assert.Contains("launched Tom & Jerry <2>", File.ReadAllText(Path.Combine(devicePath, "apps/com.example.game/logs/log")));
    }

    [Fact]
    public void ToolsReportNoSuccessWithoutJava()
    {
        Register();
        CreateToken();
        string path = Environment.GetEnvironmentVariable("PATH");
        // With PATH at the scratch home no java can be found; the finally restores it, as the
        // environment is shared by later tests.
        Environment.SetEnvironmentVariable("PATH", home);
        try { Settings("PlayerSettings.BlackBerryUploadToken"); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
        Assert.DoesNotContain("PlayerSettings.BlackBerryDebugUploadSuccess", Logs);
        Assert.Contains("PlayerSettings.BlackBerryNeedsJavaError", Logs);
    }

    [Fact]
    public void DebugBuildStaysUnsignedInDevelopmentMode()
    {
        string bar = Build();
        Assert.Null(Entry(bar, "META-INF/AUTHOR.SF"));
        Assert.Contains("Application-Development-Mode: true", Entry(bar, "META-INF/MANIFEST.MF"));
    }

    [Fact]
    public void ReleaseBuildOfALegacyRegistrationSignsForRdkAndAuthor()
    {
        Register();
        // Turns it into a legacy registration: bbidtoken.csk gives way to barsigner.csk and
        // barsigner.db, and Release signing then adds RDK as well as author signatures.
        File.Delete(Path.Combine(registration, "bbidtoken.csk"));
        File.WriteAllText(Path.Combine(registration, "barsigner.csk"), "csk");
        File.WriteAllText(Path.Combine(registration, "barsigner.db"), "db");
        EditorUserBuildSettings.blackberryBuildType = BlackBerryBuildType.Release;
        string bar = Build();
        Assert.NotNull(Entry(bar, "META-INF/RDK.SF"));
        Assert.NotNull(Entry(bar, "META-INF/AUTHOR.SF"));
    }

    [Fact]
    public void ReleaseSigningFailsWithAWrongPassword()
    {
        Register();
        // A wrong CSK password leaves the Release bar without an author signature and logs the
        // signer's message.
        PlayerSettings.BlackBerry.cskPassword = "wrong";
        EditorUserBuildSettings.blackberryBuildType = BlackBerryBuildType.Release;
        string bar = Build();
        Assert.Null(Entry(bar, "META-INF/AUTHOR.SF"));
        Assert.Contains(Logs, l => l.Contains("the store password is wrong"));
    }

    /// <summary>
    /// The identifier has 58 characters; 1000.0 puts a part past 999, 1.0.0.65536 a part past
    /// 65535, and non-numeric 1.x gets the same message as five parts.
    /// </summary>
    [Theory]
    [InlineData("bundleIdentifier", "com.example.a.very.long.bundle.identifier.past.fifty.chars", "too long")]
    [InlineData("bundleVersion", "1.2.3.4.5", "maximum of 4")]
    [InlineData("bundleVersion", "1000.0", "range of 0-999")]
    [InlineData("bundleVersion", "1.0.0.65536", "less than 65535")]
    [InlineData("bundleVersion", "1.x", "maximum of 4")]
    [InlineData("deviceAddress", "127.0.0.1", "BlackBerryCannotUploadLocalhostError")]
    [InlineData("deviceAddress", "my-phone", "BlackBerryInvalidIPAddressError")]
    [InlineData("devicePassword", "", "BlackBerryDevicePWError")]
    public void BadSettingsStopTheBuild(string setting, string value, string message)
    {
        // GetField sees fields only, so each setting must be a public static field of
        // PlayerSettings or PlayerSettings.BlackBerry; otherwise field is null and SetValue
        // throws.
        var field = typeof(PlayerSettings).GetField(setting) ?? typeof(PlayerSettings.BlackBerry).GetField(setting);
        field.SetValue(null, value);
        Assert.False(File.Exists(Build(BuildOptions.AutoRunPlayer)));
        Assert.Contains(Logs, l => l.Contains(message));
    }

    [Theory]
    [InlineData(UIOrientation.AutoRotation, true, true, "<autoOrients>true</autoOrients>")]
    [InlineData(UIOrientation.AutoRotation, true, false, "<aspectRatio>portrait</aspectRatio>")]
    [InlineData(UIOrientation.AutoRotation, false, true, "<aspectRatio>landscape</aspectRatio>")]
    [InlineData(UIOrientation.PortraitUpsideDown, true, true, "<aspectRatio>portrait</aspectRatio>")]
    [InlineData(UIOrientation.LandscapeRight, true, true, "<aspectRatio>landscape</aspectRatio>")]
    public void DescriptorFollowsTheOrientation(UIOrientation orientation, bool portrait, bool landscape, string expected)
    {
        // AutoRotation gives autoOrients only when both portrait and landscape are allowed, else
        // the allowed aspect ratio; a fixed orientation gives its own aspect ratio whatever the
        // flags.
        PlayerSettings.defaultInterfaceOrientation = orientation;
        PlayerSettings.allowedAutorotateToPortrait = PlayerSettings.allowedAutorotateToPortraitUpsideDown = portrait;
        PlayerSettings.allowedAutorotateToLandscapeLeft = PlayerSettings.allowedAutorotateToLandscapeRight = landscape;
        Assert.Contains(expected, Entry(Build(), "bar-descriptor.xml"));
    }

    [Fact]
    public void PermissionTogglesChooseTheDescriptorsPermissions()
    {
        foreach (var name in new[] { "Shared", "GPS", "Identification", "Microphone" })
            Type("PlayerSettings.BlackBerry" + name + "Permissions", "true");
        Type("PlayerSettings.BlackBerryCameraPermissions", "false");
        Type("PlayerSettings.BlackBerryGamepadSupport", "true");
        Settings();
        string descriptor = Entry(Build(), "bar-descriptor.xml");
        foreach (var permission in new[] { "access_shared", "access_location_services", "read_geolocation", "read_device_identifying_information", "record_audio", "use_gamepad" })
            Assert.Contains("<permission>" + permission + "</permission>", descriptor);
        // Camera was typed false above, so use_camera must be absent.
        Assert.DoesNotContain("use_camera", descriptor);
    }

    [Fact]
    public void LaunchPlayerStartsTheBuiltBar()
    {
        Register();
        CreateToken();
        Settings("PlayerSettings.BlackBerryUploadToken");
        string bar = Build(BuildOptions.AutoRunPlayer);
        // A second launch after the AutoRunPlayer one, so the app's log holds two lines.
        module.CreateBuildPostprocessor().LaunchPlayer(new BuildLaunchPlayerArgs { target = BuildTarget.BB10, installPath = bar });
        Assert.Equal(2, File.ReadAllLines(Path.Combine(devicePath, "apps/com.example.game/logs/log")).Length);
    }

    [Fact]
    public void SigningWindowRegistersTheSystem()
    {
        Register();
        Assert.True(BB10Utilities.IsSystemRegistered());
        Assert.Empty(Resources.FindObjectsOfTypeAll(typeof(EditorWindow)));
        Assert.Equal("pw", PlayerSettings.BlackBerry.cskPassword);
    }

    [Theory]
    [InlineData("", "Example", "pw", "pw", "PlayerSettings.BlackBerryPopulateFieldsError")]
    [InlineData("missing.csk", "Example", "pw", "pw", "PlayerSettings.BlackBerryRegTokenDoesNotExist")]
    [InlineData("token", "Example", "pw", "other", "PlayerSettings.BlackBerryCSKPasswordsDoNotMatchError")]
    [InlineData("no-hmac", "Example", "pw", "pw", "PlayerSettings.BlackBerryRegTokenDoesNotExist")]
    public void SigningWindowExplainsWhatIsWrong(string token, string company, string password, string confirm, string message)
    {
        // token means a file with only an HMAC line (the failure there is the unmatched
        // passwords), no-hmac one with only a Version line; other values are paths as given.
        string path = token == "token" ? TokenFile("HMAC=1") : token == "no-hmac" ? TokenFile("Version=1") : token;
        Register(path, company, password, confirm);
        Assert.False(BB10Utilities.IsSystemRegistered());
        Assert.Contains(message, GUI.labels);
    }

    [Fact]
    public void UnregisterWindowRemovesTheRegistration()
    {
        Register();
        // Clicked twice: once on the panel and once in the window that opens, after which none is
        // left.
        Settings("PlayerSettings.BlackBerryUnRegister", "PlayerSettings.BlackBerryUnRegister");
        Assert.False(BB10Utilities.IsSystemRegistered());
        Assert.Empty(Resources.FindObjectsOfTypeAll(typeof(EditorWindow)));
    }

    [Fact]
    public void DebugTokenIsCreatedForTheDevicesPinRenewedAndUploaded()
    {
        Register();
        string token = CreateToken();
        Assert.Equal(token, PlayerSettings.BlackBerry.tokenPath);
        Assert.Equal("Example", PlayerSettings.BlackBerry.tokenAuthor);
        Assert.Equal(DateTime.UtcNow.AddDays(30).ToString("yyyy-MM-dd"), PlayerSettings.BlackBerry.tokenExpires);
        Assert.Equal(new[] { "2A3B4C5D" }, BB10Utilities.GetDebugTokenDetails(token).devicePINs);

        Settings("PlayerSettings.BlackBerryRenewToken", "PlayerSettings.BlackBerryUploadToken");
        Assert.Equal(new[] { "2A3B4C5D" }, BB10Utilities.GetDebugTokenDetails(token).devicePINs);
        Assert.True(File.Exists(Path.Combine(devicePath, "debugtoken.bar")));
    }

    [Fact]
    public void TokenWithoutAllDetailsIsInvalid()
    {
        Register();
        string token = CreateToken();
        string broken = Path.Combine(output, "broken.bar");
        using (var archive = System.IO.Compression.ZipFile.Open(broken, System.IO.Compression.ZipArchiveMode.Create))
        using (var writer = new StreamWriter(archive.CreateEntry("META-INF/MANIFEST.MF").Open()))
            writer.Write(Entry(token, "META-INF/MANIFEST.MF").Replace("Package-Author-Id", "Other"));
        Assert.False(BB10Utilities.GetDebugTokenDetails(broken).isValid);
        Assert.Contains("PlayerSettings.BlackBerryTokenInvalidError", Logs);
    }

    [Fact]
    public void TokenCreationNeedsTheRegistrationsPassword()
    {
        Register();
        PlayerSettings.BlackBerry.cskPassword = "wrong";
        CreateToken();
        Assert.Equal(string.Empty, PlayerSettings.BlackBerry.tokenPath);
        Assert.Contains(Logs, l => l.Contains("the store password is wrong"));
    }

    [Fact]
    public void PanelOffersRegisterOrUnregisterByRegistrationState()
    {
        // Nothing is registered yet, so no Unregister button takes the click and no window opens.
        Settings("PlayerSettings.BlackBerryUnRegister");
        Assert.Empty(Resources.FindObjectsOfTypeAll(typeof(EditorWindow)));
        Register();
        File.Delete(Path.Combine(registration, "bbidtoken.csk"));
        File.WriteAllText(Path.Combine(registration, "barsigner.csk"), "csk");
        File.WriteAllText(Path.Combine(registration, "barsigner.db"), "db");
        Assert.True(BB10Utilities.IsSystemLegacyRegistered());
        // A legacy registration still offers Unregister; one click leaves its window open.
        Settings("PlayerSettings.BlackBerryUnRegister");
        Assert.Single(Resources.FindObjectsOfTypeAll(typeof(EditorWindow)));
    }

    [Fact]
    public void RegistrationIsBackedUpAndRestored()
    {
        Register();
        string backup = Path.Combine(output, "backup.zip");
        // Each dialog's answer is queued just before its click, the same zip for backup and
        // restore.
        EditorUtility.filePanelAnswers.Enqueue(backup);
        Settings("PlayerSettings.BlackBerryBackup");
        BB10Utilities.UnRegisterSystem();
        EditorUtility.filePanelAnswers.Enqueue(backup);
        Settings("PlayerSettings.BlackBerryRestore");
        Assert.True(BB10Utilities.IsSystemRegistered());
    }

    [Fact]
    public void DeviceLogOfTheLastBarIsDownloaded()
    {
        Register();
        EditorUserBuildSettings.blackberryBuildType = BlackBerryBuildType.Release;
        // Download Log reads the bar stored as the BB10 build location, so the log shows this
        // build's launch.
        EditorUserBuildSettings.SetBuildLocation(BuildTarget.BB10, Build(BuildOptions.AutoRunPlayer));
        string log = Path.Combine(output, "device.log");
        EditorUtility.filePanelAnswers.Enqueue(log);
        BuildWindow("BuildSettings.BlackBerryDownloadLog");
        Assert.Contains("launched Game", File.ReadAllText(log));
    }

    [Fact]
    public void ProcessAndUploadTakesTheTokensAuthor()
    {
        string first = Build();
        // Frees the default name game.bar for the second Build; this bar is an unsigned Debug one
        // built before any registration.
        File.Move(first, Path.Combine(output, "first.bar"));
        PlayerSettings.bundleIdentifier = "com.example.second";
        File.WriteAllText(Path.Combine(project, "Assets/Plugins/BlackBerry/libfoo.so"), "second");
        // The second bar is built without the plugin, which sat only in Plugins/BlackBerry.
        Directory.Move(Path.Combine(project, "Assets/Plugins/BlackBerry"), Path.Combine(project, "Assets/Plugins/Other"));
        string second = Build();
        Register();
        CreateToken();
        Settings("PlayerSettings.BlackBerryUploadToken");

        EditorUtility.filePanelAnswers.Enqueue(Path.Combine(output, "first.bar"));
        // Each click takes the next queued path, so first.bar and then the second bar are
        // processed and installed under their own ids.
        BuildWindow("BuildSettings.BlackBerryProcessAndUpload");
        EditorUtility.filePanelAnswers.Enqueue(second);
        BuildWindow("BuildSettings.BlackBerryProcessAndUpload");

        Assert.Contains("Package-Author-Id: " + PlayerSettings.BlackBerry.tokenAuthorId, Entry(second, "META-INF/MANIFEST.MF"));
        Assert.DoesNotContain("lib/libfoo.so", Entries(second));
        Assert.True(File.Exists(Path.Combine(devicePath, "apps/com.example.game/app.bar")));
        Assert.True(File.Exists(Path.Combine(devicePath, "apps/com.example.second/app.bar")));
    }
}
