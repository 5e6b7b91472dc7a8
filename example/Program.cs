/*
 * Runs the audio and tutorial scripts without the engine. Scene builds a fixed set of GameObjects
 * and sets their serialized fields; Load then sends Awake and Start, and Frames sends Update. Main
 * drives sounds, music stages, tutorial steps, the inspector sort, a second load and CopyAllTo
 * through them, printing each result. Every object is made through Add, so the objects list fixes
 * the order in which messages arrive, and all fields are set before Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Does the scene's and the engine's part: builds the objects, sets their fields as a scene load
/// does, and sends them Awake, Start and Update.
/// </summary>
public class Scene
{
    /// <summary>
    /// Every GameObject made through Add, children included, in creation order; Send walks this
    /// list.
    /// </summary>
    public readonly List<GameObject> objects = new List<GameObject>();
    public readonly SoundPlayerScript player;
    public readonly SoundsScript sounds;
    public readonly SoundtrackScript music;
    public readonly Tutorial tutorial;
    public readonly GameObject hintParent;
    public readonly GameObject[] hints;
    public readonly PathPredictor[] predictors;

    /// <summary>
    /// Builds the objects and sets their fields; nothing is sent yet.
    /// </summary>
    public Scene()
    {
        player = Add("Audio").AddComponent<SoundPlayerScript>();
        for (int i = 0; i < 3; i++)
        {
            // Three child objects, Source 0 to 2, each with one AudioSource; AudioSource prints
            // its object's name, so the output shows which source played each sound.
            Add("Source " + i, player.gameObject).AddComponent<AudioSource>();
        }

        sounds = Add("Sounds").AddComponent<SoundsScript>();
        // Clip names get a .wav suffix, so the printed clip differs from the lookup name; the
        // tests expect explosion at 0.5 with a 0.5 multiplier to print volume 0.25.
        foreach (var (name, volume) in new[] { ("laser", 1f), ("buttonClick", 0.8f), ("explosion", 0.5f) })
        {
            sounds.sounds.Add(new Sound { Clip = new AudioClip { name = name + ".wav" }, Name = name, Volume = volume });
        }

        var musicObject = Add("Music");
        music = musicObject.AddComponent<SoundtrackScript>();
        music.soundtrackAudioSource = musicObject.AddComponent<AudioSource>();
        // The tests expect a faded-in track to reach this volume times the track volume times the
        // settings multiplier, for example 0.8 × 0.5 × 0.5 = 0.2.
        music.soundtrackAudioSource.volume = 0.8f;
        music.stages.Add(Stage("menu", "menu theme"));
        // Battle holds two tracks, so which one plays may differ between runs; the tests only
        // check that its name starts with battle.
        music.stages.Add(Stage("battle", "battle A", "battle B"));

        tutorial = Add("Tutorial").AddComponent<Tutorial>();
        hintParent = Add("Hints");
        hints = new[] { "Lasers", "StartPlanning", "Planets", "TubeColors", "FinallyShips" }
            .Select(stage => Add(stage + " hint", hintParent)).ToArray();
        // The tutorial's fields are private, so they are set by reflection, before Load, as a
        // scene load sets serialized fields before Awake.
        SetSerialized(tutorial, "tutorialParent", hintParent);
        SetSerialized(tutorial, "tutorialTexts", hints);

        predictors = new[] { Add("Shot 1"), Add("Shot 2") }.Select(shot => shot.AddComponent<PathPredictor>()).ToArray();
    }

    /// <summary>
    /// Awake to every object, then Start.
    /// </summary>
    public void Load()
    {
        Send("Awake");
        Send("Start");
    }

    /// <summary>
    /// Frames at 60 per second: Update to every live object.
    /// </summary>
    public void Frames(int count)
    {
        // A fixed step of 1/60 s makes 60 frames exactly one second and 15 frames a quarter
        // second.
        Time.deltaTime = 1f / 60;
        for (int i = 0; i < count; i++)
        {
            Send("Update");
        }
    }

    private void Send(string message)
    {
        // The implicit bool conversion skips destroyed objects; Where is lazy, so an object
        // destroyed earlier in the same pass is skipped when reached.
        foreach (var go in objects.Where(go => go))
        {
            go.SendMessage(message);
        }
    }

    private GameObject Add(string name, GameObject parent = null)
    {
        var go = new GameObject(name);
        // A null parent leaves the object at the root; otherwise it joins the parent's children,
        // which Destroy also walks.
        go.transform.parent = parent?.transform;
        objects.Add(go);
        return go;
    }

    private static SoundtrackScript.StageSoundtracks Stage(string name, params string[] tracks)
    {
        var stage = new SoundtrackScript.StageSoundtracks { name = name };
        foreach (var track in tracks)
        {
            stage.soundtracks.Add(new SoundtrackScript.Sound { Clip = new AudioClip { name = track }, Name = track, Volume = 0.5f });
        }
        return stage;
    }

    private static void SetSerialized(Tutorial target, string field, object value)
    {
        // GetField returns null for an unknown name, so a misspelt field makes this call throw.
        typeof(Tutorial).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }
}

public static class Program
{
    static void Main()
    {
        var scene = new Scene();
        scene.Load();

        Console.WriteLine("-- Sounds by name, round-robin over three sources");
        SoundsScript.Button();
        SoundsScript.Instance.PlaySound("laser");
        SoundsScript.Instance.PlaySound("explosion");
        SoundsScript.Instance.PlaySound("laser");
        // Not among the defined sounds, so the tests expect an error on standard error and nothing
        // played.
        SoundsScript.Instance.PlaySound("thunder");
        Console.WriteLine("Settings volume set to 0.5");
        SoundsScript.Instance.SetVolumeMultiplier(0.5f);
        SoundtrackScript.Instance.SetVolumeMultiplier(0.5f);
        SoundsScript.Instance.PlaySound("laser");

        Console.WriteLine("-- Music per stage");
        SoundtrackScript.Instance.SetStage("menu");
        scene.Frames(60);
        PrintMusic(scene, "menu, after 1 s");
        SoundtrackScript.Instance.SetStage("battle");
        // A quarter second into the change the old menu track is still fading out, so its clip and
        // a lowered volume are printed.
        scene.Frames(15);
        PrintMusic(scene, "battle, fading out");
        scene.Frames(60);
        PrintMusic(scene, "battle, faded in");
        SoundtrackScript.Instance.SetStage("credits");
        scene.Frames(60);
        PrintMusic(scene, "unknown stage credits");

        Console.WriteLine("-- Tutorial");
        PrintHint(scene, "at start");
        scene.tutorial.ClickedSwitchButton();
        PrintHint(scene, "after a switch click");
        scene.tutorial.ClickedSwitchButton();
        PrintHint(scene, "after a second switch click");
        scene.tutorial.MovedPlanet();
        PrintHint(scene, "after moving a planet");
        // With only one predictor on target, the shown hint stays at TubeColors; both must be set
        // before an Update advances it.
        scene.predictors[0].pointingAtMyShotTarget = true;
        scene.Frames(1);
        PrintHint(scene, "with one path off its target");
        scene.predictors[1].pointingAtMyShotTarget = true;
        scene.Frames(1);
        PrintHint(scene, "with both paths on their targets");
        scene.tutorial.GameWon();
        PrintHint(scene, "after the win");

        Console.WriteLine("-- Inspector sort");
        scene.sounds.sortAlphabetically = true;
        scene.sounds.gameObject.SendMessage("OnValidate");
        Console.WriteLine("Sounds: " + string.Join(", ", scene.sounds.sounds.Select(s => s.Name)) + "; sort ticked: " + scene.sounds.sortAlphabetically);

        Console.WriteLine("-- Second load of the scene");
        // PlayerPrefs live for the whole run, so the tests expect this second tutorial to see
        // tutorialDone and hide its hints, and its audio scripts to be destroyed while Instance
        // stays the first.
        var second = new Scene();
        second.Load();
        Console.WriteLine("Copies alive: " + (second.player && second.sounds && second.music));
        Console.WriteLine("Instances still the first: " + (SoundPlayerScript.Instance == scene.player && SoundsScript.Instance == scene.sounds && SoundtrackScript.Instance == scene.music));
        Console.WriteLine("New tutorial's hints shown: " + second.hintParent.activeSelf);

        Console.WriteLine("-- CopyAllTo");
        var copy = new Sound();
        scene.sounds.GetSound("explosion").CopyAllTo(copy);
        Console.WriteLine("Copied sound: " + copy.Name + ", clip " + copy.Clip.name + ", volume " + copy.Volume);
    }

    private static void PrintMusic(Scene scene, string when)
    {
        var source = scene.music.soundtrackAudioSource;
        Console.WriteLine("Music " + when + ": clip " + source.clip.name + ", volume " + source.volume);
    }

    private static void PrintHint(Scene scene, string when)
    {
        var shown = scene.hints.Where(hint => hint.activeSelf).Select(hint => hint.name).ToList();
        Console.WriteLine("Hint " + when + ": " + (shown.Count == 0 ? "none" : string.Join(", ", shown)));
    }
}
