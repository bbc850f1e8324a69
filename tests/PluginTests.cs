using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

// Each test plays the host as the example does: the plug-in, a ChatManager and a LevelGenerator,
// with frames run through the engine stand-in. LevelPrefabManager, the patches and the holder are
// static, so every test quits its plug-in and removes its files; the tests of one class run one at a time.
public class PluginTests : IDisposable
{
    /// <summary>
    /// The log checked in BundleSearchSkipsFilesThatAreNoBundleOrLackThePrefab shows the plug-in
    /// loads from here; it lies under the program folder, so RemoveFiles deletes it.
    /// </summary>
    static readonly string BundleFolder = Path.Combine(Paths.PluginPath, "Belririx-OmniWaterSpawner");
    /// <summary>
    /// GUID plus ".cfg" under ConfigPath, the path BaseUnityPlugin gives its ConfigFile; tests read
    /// it to check saves and write it to set a starting value.
    /// </summary>
    static readonly string ConfigFile = Path.Combine(Paths.ConfigPath, "com.yourname.omniwaterspawner.cfg");
    /// <summary>
    /// The bundle's 0.9 differs from the default 0.0407, so reading 0.0407 back proves the plug-in
    /// wrote the wave.
    /// </summary>
    const string Bundle = "material WaterProDaytime Water/Test _WaveScale=0.9\nprefab OmniWater WaterProDaytime\n";

    /// <summary>
    /// Kept so Dispose can restore the real standard output.
    /// </summary>
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    GameObject plugin;
    LevelGenerator levelGenerator;

    /// <summary>
    /// xUnit makes a new instance for each test, so this runs before every test and clears files an
    /// earlier run may have left.
    /// </summary>
    public PluginTests()
    {
        RemoveFiles();
        Console.SetOut(output);
    }

    /// <summary>
    /// Quit runs before RemoveFiles, so the folder is deleted after the plug-in's OnDestroy has
    /// run.
    /// </summary>
    public void Dispose()
    {
        Engine.Quit();
        Console.SetOut(console);
        RemoveFiles();
    }

    static void RemoveFiles()
    {
        // Recursive delete takes plugins and config at once, even when they hold files.
        var gameFolder = Path.Combine(AppContext.BaseDirectory, "BepInEx");
        if (Directory.Exists(gameFolder)) Directory.Delete(gameFolder, true);
    }

    static void WriteBundle(string name, string text)
    {
        // Needed because RemoveFiles deletes the folder before each test.
        Directory.CreateDirectory(BundleFolder);
        File.WriteAllText(Path.Combine(BundleFolder, name), text);
    }

    /// <summary>
    /// Same order as Program.Main: the plug-in's Awake binds the config before the game objects
    /// exist.
    /// </summary>
    void Start()
    {
        plugin = new GameObject("BepInEx_Manager");
        plugin.AddComponent<PluginBootstrap>();
        new GameObject("ChatManager").AddComponent<ChatManager>();
        levelGenerator = new GameObject("LevelGenerator").AddComponent<LevelGenerator>();
    }

    // One frame with the host's input; returns what it printed.
    string Frame(KeyCode? key = null, string click = null, float? slider = null, bool generate = false)
    {
        // Cleared first, so the returned text holds only this call's output, including what
        // Generate prints before RunFrame.
        output.GetStringBuilder().Clear();
        if (key.HasValue) Engine.KeysDown.Add(key.Value);
        Engine.Click = click;
        Engine.Slider = slider;
        // Generate runs before RunFrame, as in Program.Main, so what it spawns is live for this
        // frame's Update and OnGUI.
        if (generate) levelGenerator.Generate();
        Engine.RunFrame();
        return output.ToString();
    }

    /// <summary>
    /// Instantiate names copies with the "(Clone)" suffix; a destroyed copy leaves Live only at the
    /// end of its frame.
    /// </summary>
    static GameObject[] Water() => Engine.Live.Where(g => g.name == "OmniWater(Clone)").ToArray();

    /// <summary>
    /// Single throws unless exactly one water is live.
    /// </summary>
    static Material WaterMaterial() => Water().Single().GetComponent<Renderer>().sharedMaterials[0];

    [Fact]
    public void LoadBindsTheWaveAndAppliesThePatches()
    {
        Start();
        // No config file exists after RemoveFiles, so this is the default.
        Assert.Equal(0.0407f, PluginBootstrap.CFG_WaveScale.Value);
        Assert.Contains("Plugin loaded. Wave=0.0407 Height=0.05", output.ToString());
        Frame();
        // Checked after a frame, not right after Start.
        Assert.NotNull(Engine.Live.Single(g => g.name == "OmniWaterUIHolder").GetComponent<OmniWaterUI>());

        Engine.Quit();
        Directory.CreateDirectory(Paths.ConfigPath);
        // Written as Save would write it, so the next Bind reads 0.25 instead of the default.
        File.WriteAllText(ConfigFile, "[OmniWater]\nOmniWater_WaveScale = 0.25\n");
        Start();
        Assert.Equal(0.25f, PluginBootstrap.CFG_WaveScale.Value);
        Assert.Equal(0.25f, LevelPrefabManager.CurrentWave);
    }

    [Fact]
    public void EachLevelSpawnsOneWaterAboveTheGenerator()
    {
        WriteBundle("omniwaterbundle", Bundle);
        Start();
        levelGenerator.transform.position = new Vector3(1f, 2f, 3f);
        Frame(generate: true);
        var water = Assert.Single(Water());
        // Example: y is 2 plus the 0.05 height from the load log, giving 2.05; x and z are kept.
        Assert.Equal("(1.00, 2.05, 3.00)", water.transform.position.ToString());
        Assert.NotNull(water.GetComponent<OmniWater>());
        Assert.Equal(0.0407f, WaterMaterial().GetFloat("_WaveScale"));

        Frame(generate: true);
        // A new clone after the second level, and only one live, so the first was removed.
        Assert.NotSame(water, Assert.Single(Water()));
    }

    [Fact]
    public void KeysToggleTheWindowAndCloseHidesIt()
    {
        Start();
        Assert.DoesNotContain("[Window]", Frame());
        var shown = Frame(KeyCode.Insert);
        Assert.Contains("[Window] OmniWater Controls", shown);
        // The label prints the wave with six decimals, while the slider line prints it as is.
        Assert.Contains("[Label] Wave Scale: 0.040700", shown);
        Assert.Contains("[Slider] 0.0407", shown);
        // Home hides the window again; F10 shows it, so each key toggles.
        Assert.DoesNotContain("[Window]", Frame(KeyCode.Home));
        Assert.Contains("[Window]", Frame(KeyCode.F10));
        // A click matches the button whose text equals it; the holder stays live after Close.
        Frame(click: "Close");
        Assert.DoesNotContain("[Window]", Frame());
        Assert.Single(Engine.Live, g => g.name == "OmniWaterUIHolder");
    }

    [Fact]
    public void SliderSetsTheWaveAndSavesItForTheNextStart()
    {
        WriteBundle("omniwaterbundle", Bundle);
        Start();
        // Insert in the same frame opens the window, so the next frame draws the slider that reads
        // the drag.
        Frame(KeyCode.Insert, generate: true);
        Frame(slider: 0.5f);
        Assert.Equal(0.5f, WaterMaterial().GetFloat("_WaveScale"));
        Assert.Contains("OmniWater_WaveScale = 0.5", File.ReadAllText(ConfigFile));

        Engine.Quit();
        Start();
        // The second start reads the 0.5 that the slider saved.
        Assert.Equal(0.5f, LevelPrefabManager.CurrentWave);
    }

    [Fact]
    public void ApplyWaveNowReappliesTheWave()
    {
        WriteBundle("omniwaterbundle", Bundle);
        Start();
        Frame(KeyCode.Insert, generate: true);
        // Changed by hand so the button's effect can be seen.
        WaterMaterial().SetFloat("_WaveScale", 0.9f);
        Frame(click: "Apply Wave Now");
        Assert.Equal(0.0407f, WaterMaterial().GetFloat("_WaveScale"));
    }

    [Fact]
    public void LogMaterialInfoNamesTheMaterialOrSaysNoneIsFound()
    {
        Start();
        Frame(KeyCode.Insert);
        // No level has been generated, so no material exists yet.
        Assert.Contains("Material not found", Frame(click: "Log Material Info"));
        WriteBundle("omniwaterbundle", Bundle);
        Frame(generate: true);
        Assert.Contains("Found material 'WaterProDaytime' shader='Water/Test'", Frame(click: "Log Material Info"));
    }

    [Fact]
    public void UnloadStopsSpawningAndRemovesTheWater()
    {
        WriteBundle("omniwaterbundle", Bundle);
        Start();
        Frame(generate: true);
        // Deferred: the plug-in object is destroyed at the end of the next frame.
        UnityEngine.Object.Destroy(plugin);
        Frame();
        Assert.Empty(Water());
        Frame(generate: true);
        // A level generated after unloading spawns no water.
        Assert.Empty(Water());
    }

    [Theory]
    [InlineData("omniwaterbundle.unity3d")]
    [InlineData("omniwaterbundle.assetbundle")]
    [InlineData("omniwaterbundle.bundle")]
    public void BundleSearchSkipsFilesThatAreNoBundleOrLackThePrefab(string name)
    {
        // The first name holds no bundle; each name between it and `name` a bundle without the prefab.
        WriteBundle("omniwaterbundle", "not a bundle");
        // Example: for ".assetbundle" this writes only ".unity3d" with a material and no prefab;
        // for ".unity3d" it writes none.
        foreach (var earlier in new[] { "omniwaterbundle.unity3d", "omniwaterbundle.assetbundle" }.TakeWhile(n => n != name))
            WriteBundle(earlier, "material WaterProDaytime Water/Test _WaveScale=0.9\n");
        WriteBundle(name, Bundle);
        Start();
        var log = Frame(generate: true);
        Assert.Single(Water());
        // The log names the file used, so the search passed every earlier name.
        Assert.Contains("Successfully loaded OmniWater prefab from bundle: " + Path.Combine(BundleFolder, name), log);
    }

    [Fact]
    public void WithNoBundleNothingSpawnsAndTheNextLevelTriesAgain()
    {
        Start();
        Assert.Contains("No valid AssetBundle containing 'OmniWater'", Frame(generate: true));
        Assert.Empty(Water());
        WriteBundle("omniwaterbundle", Bundle);
        // A failed search is retried by the next level once a bundle exists.
        Frame(generate: true);
        Assert.Single(Water());
    }

    [Fact]
    public void WaveGoesToTheFirstCandidateTheShaderHasAndNoneIsLeftUntouched()
    {
        WriteBundle("omniwaterbundle", "material WaterProDaytime Water/Amplitude _WaveAmplitude=0.9 _Wave=0.9\n"
            + "material WaterProDaytimeFlat Water/Flat _Other=0.9\nprefab OmniWater WaterProDaytime WaterProDaytimeFlat\n");
        Start();
        Frame(generate: true);
        var materials = Water().Single().GetComponent<Renderer>().sharedMaterials;
        // Only _Wave changes, so it is tried before _WaveAmplitude; the second material has
        // neither and keeps _Other.
        Assert.Equal(0.0407f, materials[0].GetFloat("_Wave"));
        Assert.Equal(0.9f, materials[0].GetFloat("_WaveAmplitude"));
        Assert.Equal(0.9f, materials[1].GetFloat("_Other"));
    }

    [Fact]
    public void FindAllMaterialsMatchesBySubstringAndListsEachOnce()
    {
        WriteBundle("omniwaterbundle", "material MyWaterProDaytime_Instance Water/Test _WaveScale=0.9\n"
            + "material Sand Water/Test _WaveScale=0.9\nprefab OmniWater MyWaterProDaytime_Instance Sand\n");
        Start();
        Frame(generate: true);
        var found = Assert.Single(LevelPrefabManager.FindAllMaterials(PluginBootstrap.WaterMaterialName));
        // Single shows the substring match is listed once, and Sand, whose name lacks it, is left
        // out.
        Assert.Equal("MyWaterProDaytime_Instance", found.name);
    }

    [Fact]
    public void SliderBeforeAnyLevelAppliesAndSavesNothing()
    {
        Start();
        Frame(KeyCode.Insert);
        var log = Frame(slider: 0.5f);
        Assert.Contains("No water material found", log);
        Assert.DoesNotContain("Applied wave", log);
        // With no material, nothing is applied and no config file is written.
        Assert.False(File.Exists(ConfigFile));
    }
}
