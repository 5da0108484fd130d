using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

// The game's managers are static singletons: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test launches the game afresh, as the example does: an empty scene and clock, the
/// scripts' static state cleared, its own settings file, then the scene from SceneBuilder.
/// </summary>
public abstract class GameTest : IDisposable {
    readonly string _settingsFile = Path.GetTempFileName();
    protected Host host;

    protected GameTest() {
        PlayerPrefs.path = _settingsFile;
        Launch();
    }

    public void Dispose() => File.Delete(_settingsFile);

    /// <summary>A new launch, which reads what the settings file holds.</summary>
    protected void Launch() {
        SceneLoop.Clear();
        foreach (FieldInfo field in typeof(GameManager).Assembly.GetTypes()
                     .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                     .Where(f => !f.IsLiteral && !f.IsInitOnly)) {
            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }
        MasterAudio.muted = false;
        MasterAudio.playlistVolume = 1f;
        MasterAudio.soundsPlayed.Clear();
        PlayerPrefs.path = _settingsFile;
        SceneBuilder.Build();
        host = new Host(TextWriter.Null);
    }

    protected void Run(params string[] commands) {
        foreach (string command in commands) host.Run(command);
    }

    /// <summary>Past the title, then a deal of the default five figures.</summary>
    protected void StartGame() => Run("wait 12", "press StartGameClicked", "wait 4");

    /// <summary>An object by its path from the scene's root, active or not; null if none.</summary>
    protected static GameObject Find(string path) {
        string[] names = path.Split('/');
        Transform found = SceneLoop.Roots.FirstOrDefault(r => r.gameObject.name == names[0]);
        foreach (string name in names.Skip(1)) found = found?.Find(name);
        return found?.gameObject;
    }

    protected static T Get<T>(string path) => Find(path).GetComponent<T>();

    protected static void Click(string path) {
        foreach (IPointerClickHandler handler in Find(path).GetComponents<IPointerClickHandler>()) {
            handler.OnPointerClick(new PointerEventData());
        }
    }

    protected static void Click(Card card) => card.OnPointerClick(new PointerEventData());

    protected static List<Card> Cards() => Find("LevelCanvas/LevelMover/BoardCards").GetComponentsInChildren<Card>().ToList();

    /// <summary>The figure and section a card shows, from its one enabled part: ("bri", "top").</summary>
    protected static (string figure, string section) Face(Card card) {
        string[] parts = card.gameObject.GetComponentsInChildren<SpriteRenderer>().Single(r => r.enabled).sprite.name.Split('_');
        return (parts[1], parts[2]);
    }

    protected static Card Pick(string figure, string section) => Cards().Single(c => Face(c) == (figure, section));

    protected static List<string> FiguresOnBoard() => Cards().Select(c => Face(c).figure).Distinct().OrderBy(f => f).ToList();

    /// <summary>Clicks the three cards of a hand, then lets CheckHand finish.</summary>
    protected void PlayHand(params (string figure, string section)[] cards) {
        foreach (var card in cards) Click(Pick(card.figure, card.section));
        Run("wait 2.5");
    }

    protected void PlayWholeFigure(string figure) => PlayHand((figure, "top"), (figure, "mid"), (figure, "bot"));

    protected static string ScoreText => Get<UnityEngine.UI.Text>("LevelCanvas/LevelMover/ScorePanel/Score").text;
}
