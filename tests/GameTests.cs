/*
 * Captures standard output and error for each test and asserts on the lines AudioSource prints,
 * the active hints, PlayerPrefs and the static Instance fields. PlayerPrefs and those statics
 * outlive a single test. The constructor therefore resets tutorialDone, and Dispose destroys every
 * live root object so OnDestroy runs before the next test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The scripts keep static instances, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the example's scene, reads what the stand-in engine prints, and destroys every
/// object it made.
/// </summary>
public class GameTests : IDisposable
{
    private readonly TextWriter consoleOut = Console.Out;
    private readonly TextWriter consoleError = Console.Error;
    private readonly StringWriter output = new StringWriter();
    private readonly StringWriter errors = new StringWriter();
    /// <summary>
    /// xUnit creates a new class instance per test, so each test starts from an unloaded scene;
    /// tests that need Awake and Start call Load themselves.
    /// </summary>
    private readonly Scene scene = new Scene();

    public GameTests()
    {
        Console.SetOut(output);
        Console.SetError(errors);
        // PlayerPrefs is one static dictionary for the run, so a win in an earlier test would
        // otherwise hide this test's hints.
        PlayerPrefs.SetInt("tutorialDone", 0);
    }

    public void Dispose()
    {
        // The array is a snapshot and Destroy takes a root with all its children, so only roots
        // are destroyed. The bool check skips components already gone, such as a second one on the
        // same object.
        foreach (var component in Object.FindObjectsOfType<Component>())
        {
            if (component && component.transform.parent == null)
            {
                Object.Destroy(component.gameObject);
            }
        }
        Console.SetOut(consoleOut);
        Console.SetError(consoleError);
    }

    private string[] Plays()
    {
        // Only lines containing " plays " count; AudioSource prints one from Play and one from
        // PlayOneShot.
        return output.ToString().Split('\n').Where(line => line.Contains(" plays ")).ToArray();
    }

    private static int[] Shown(Scene s)
    {
        return Enumerable.Range(0, s.hints.Length).Where(i => s.hints[i].activeSelf).ToArray();
    }

    [Fact]
    public void PoolPlaysRoundRobinFromItsChildSources()
    {
        scene.Load();
        var clip = new AudioClip { name = "beep" };
        for (int i = 0; i < 4; i++)
        {
            // Four calls over three sources should wrap back to Source 0, and the printed volume
            // should be the product 0.5 × 0.5 = 0.25.
            scene.player.PlaySound(clip, 0.5f, 0.5f);
        }
        Assert.Equal(new[] { 0, 1, 2, 0 }.Select(i => "Source " + i + " plays beep at volume " + 0.25f), Plays());
    }

    [Fact]
    public void PoolWithNoSourcesDropsTheCall()
    {
        var lone = new GameObject("Lone").AddComponent<SoundPlayerScript>();
        lone.PlaySound(new AudioClip { name = "beep" }, 1f);
        Assert.Empty(Plays());
    }

    [Fact]
    public void SoundsPlayByNameUnderTheSettingsVolume()
    {
        scene.Load();
        scene.sounds.SetVolumeMultiplier(0.5f);
        scene.sounds.PlaySound("explosion");
        SoundsScript.Button();
        // Explosion is 0.5 × 0.5 = 0.25 on Source 0, and buttonClick is 0.8 × 0.5 = 0.4 on the
        // next source.
        Assert.Equal(new[] { "Source 0 plays explosion.wav at volume " + 0.25f, "Source 1 plays buttonClick.wav at volume " + 0.4f }, Plays());
    }

    [Fact]
    public void UnknownNameOrNullClipLogsAnErrorAndPlaysNothing()
    {
        scene.Load();
        scene.sounds.PlaySound("thunder");
        scene.sounds.PlaySound(null, 1f);
        Assert.Empty(Plays());
        Assert.Contains("Sound thunder is not defined!", errors.ToString());
        Assert.Contains("is null!", errors.ToString());
    }

    [Fact]
    public void StageChangeFadesTheOldTrackOutAndTheNewOneIn()
    {
        scene.Load();
        var source = scene.music.soundtrackAudioSource;
        scene.music.SetVolumeMultiplier(0.5f);
        scene.music.SetStage("menu");
        scene.Frames(60);
        Assert.Equal("menu theme", source.clip.name);
        scene.music.SetStage("battle");
        scene.Frames(15);
        Assert.Equal("menu theme", source.clip.name);
        // Before the change the menu track played at 0.8 × 0.5 × 0.5 = 0.2; a quarter second in,
        // it is still the old clip, partway down.
        Assert.InRange(source.volume, 0.05f, 0.15f);
        scene.Frames(60);
        Assert.StartsWith("battle", source.clip.name);
        Assert.Equal(0.8f * 0.5f * 0.5f, source.volume, 4);
    }

    [Fact]
    public void MusicKeepsItsTrackOnUnknownOrEmptyStagesAndRescalesAtOnce()
    {
        // A stage with no tracks, added before Load so the script sees it from the start.
        scene.music.stages.Add(new SoundtrackScript.StageSoundtracks { name = "silence" });
        scene.Load();
        var source = scene.music.soundtrackAudioSource;
        scene.music.SetStage("menu");
        scene.Frames(60);
        scene.music.SetStage("credits");
        scene.music.SetStage("silence");
        scene.Frames(60);
        Assert.Equal("menu theme", source.clip.name);
        Assert.Equal(0.4f, source.volume, 4);
        scene.music.SetVolumeMultiplier(0.25f);
        // With the multiplier at 1 the volume is 0.8 × 0.5 = 0.4; a new multiplier applies without
        // any frame, giving 0.8 × 0.5 × 0.25 = 0.1.
        Assert.Equal(0.1f, source.volume, 4);
    }

    [Fact]
    public void TutorialShowsOneHintAtATimeUntilTheWin()
    {
        scene.Load();
        Assert.Equal(new[] { 0 }, Shown(scene));
        scene.tutorial.ClickedSwitchButton();
        Assert.Equal(new[] { 1 }, Shown(scene));
        scene.tutorial.ClickedSwitchButton();
        Assert.Equal(new[] { 2 }, Shown(scene));
        scene.tutorial.MovedPlanet();
        Assert.Equal(new[] { 3 }, Shown(scene));
        foreach (var predictor in scene.predictors)
        {
            predictor.pointingAtMyShotTarget = true;
        }
        scene.Frames(1);
        Assert.Equal(new[] { 4 }, Shown(scene));
        scene.tutorial.GameWon();
        Assert.Empty(Shown(scene));
        Assert.Equal(1, PlayerPrefs.GetInt("tutorialDone", 0));

        // tutorialDone is now 1, so a newly loaded tutorial should hide its whole hint parent.
        var next = new Scene();
        next.Load();
        Assert.False(next.hintParent.activeSelf);
    }

    [Fact]
    public void TutorialWaitsForItsOwnStep()
    {
        scene.Load();
        // Steps that come early should be ignored: the win before the last hint stores nothing,
        // and the planet move before the switch clicks leaves hint 0.
        scene.tutorial.GameWon();
        scene.tutorial.MovedPlanet();
        Assert.Equal(new[] { 0 }, Shown(scene));
        Assert.Equal(0, PlayerPrefs.GetInt("tutorialDone", 0));

        scene.tutorial.ClickedSwitchButton();
        scene.tutorial.ClickedSwitchButton();
        scene.tutorial.MovedPlanet();
        scene.predictors[0].pointingAtMyShotTarget = true;
        scene.Frames(3);
        Assert.Equal(new[] { 3 }, Shown(scene));
    }

    [Fact]
    public void EachAudioScriptKeepsOneInstanceAcrossSceneLoads()
    {
        scene.Load();
        var second = new Scene();
        second.Load();
        // The second scene's copies should be destroyed by the time Load returns, so each converts
        // to false.
        Assert.False(second.player || second.sounds || second.music);
        Assert.Same(scene.player, SoundPlayerScript.Instance);
        Assert.Same(scene.sounds, SoundsScript.Instance);
        Assert.Same(scene.music, SoundtrackScript.Instance);

        // Spare components are added but never sent Awake; the test expects them to become
        // Instance once the first ones are destroyed, and Instance to be null once none remain.
        var spare = new GameObject("Spare");
        var player = spare.AddComponent<SoundPlayerScript>();
        var sounds = spare.AddComponent<SoundsScript>();
        var music = spare.AddComponent<SoundtrackScript>();
        foreach (var first in new Component[] { scene.player, scene.sounds, scene.music })
        {
            Object.Destroy(first.gameObject);
        }
        Assert.Same(player, SoundPlayerScript.Instance);
        Assert.Same(sounds, SoundsScript.Instance);
        Assert.Same(music, SoundtrackScript.Instance);

        Object.Destroy(spare);
        Assert.Null(SoundPlayerScript.Instance);
        Assert.Null(SoundsScript.Instance);
        Assert.Null(SoundtrackScript.Instance);
    }

    [Fact]
    public void InspectorSortOrdersTheSoundsOnceAndUnticks()
    {
        scene.sounds.sortAlphabetically = true;
        // The scene is not loaded for this test; the second OnValidate finds the tick cleared, so
        // the added alarm stays last.
        scene.sounds.gameObject.SendMessage("OnValidate");
        Assert.Equal(new[] { "buttonClick", "explosion", "laser" }, scene.sounds.sounds.Select(s => s.Name));
        Assert.False(scene.sounds.sortAlphabetically);

        scene.sounds.sounds.Add(new Sound { Name = "alarm" });
        scene.sounds.gameObject.SendMessage("OnValidate");
        Assert.Equal("alarm", scene.sounds.sounds.Last().Name);
    }

    /// <summary>
    /// A plain field, a settable property and a read-only computed property, to see which kinds
    /// CopyAllTo writes.
    /// </summary>
    private class Settings
    {
        public float Volume;
        public string Label { get; set; }
        public string Summary
        {
            get { return Label + Volume; }
        }
    }

    private class LoudSettings : Settings
    {
        public float Boost;
    }

    [Fact]
    public void CopyAllToCopiesByTheStaticTypeAndSkipsReadOnlyProperties()
    {
        // The source is typed as Settings, so Boost should not be copied, and Summary, having no
        // setter, is skipped.
        Settings source = new LoudSettings { Volume = 0.3f, Label = "quiet", Boost = 2f };
        var target = new LoudSettings();
        source.CopyAllTo(target);
        Assert.Equal(0.3f, target.Volume);
        Assert.Equal("quiet", target.Label);
        Assert.Equal(0f, target.Boost);
    }
}
