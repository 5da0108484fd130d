/*
 * Drives the title screen and mix feature through scripted waits, presses and clicks, then checks
 * the resulting scene. Helpers walk from a side's start parent to the figure standing there and to
 * the sprites on its body parts. The tests cover the title fade, three figures rebuilt with
 * swapped parts, starting and stopping a mix from the background, a sub menu absorbing that click,
 * the question asked during a game, and settings read from PlayerPrefs at launch.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleAndMixTests : GameTest {
    /// <summary>
    /// Takes the first child of the side's start parent, so "Left" reads child 0 of
    /// LeftStartParent.
    /// </summary>
    static Transform Muddle(string side) => Find(side + "StartParent").transform.GetChild(0);

    static string Figure(string side) => Muddle(side).GetComponent<Character>().characterName.ToString().ToLower();

    /// <summary>
    /// Starts at the figure's Body and steps down one Find per slash-separated name, so the bottom
    /// path reads Body/Middle/BottomAttachPoint/Bottom.
    /// </summary>
    static string Part(string side, string path) {
        Transform part = Muddle(side).Find("Body");
        foreach (string name in path.Split('/')) part = part.Find(name);
        return part.GetComponent<SpriteRenderer>().sprite.name;
    }

    [Fact]
    public void TitleFadesOutAndThreeFiguresAreRebuiltCrosswise() {
        Run("wait 1");
        Assert.Equal(0f, Get<Text>("Title/Tagline").color.a);
        Assert.True(Get<Image>("Title/Logo").color.a > 0.9f);

        Run("wait 11");
        Assert.Null(Find("Title"));
        Assert.True(Find("CloudCanvas").activeSelf);
        // Every menu item text must sit at y 4.2, to three decimal places.
        Assert.All(Find("MenuCanvas/MenuMover/MenuItems").GetComponentsInChildren<Text>(), t => Assert.Equal(4.2f, t.transform.position.y, 3));
        Assert.Equal(1f, Get<Image>("MenuCanvas/SoundButton").color.a);
        Assert.True(Find("MenuCanvas/QuitText").activeSelf);
        Assert.Equal(1f, Get<Text>("MenuCanvas/QuitText").color.a);
        // The marker's x must match the world x of the top-right viewport corner, to one decimal
        // place.
        Assert.Equal(Camera.main.ViewportToWorldPoint(new Vector3(1, 1, 0)).x, Find("MenuCanvas/MenuBackground/LimitMarker").transform.position.x, 1);

        string left = Figure("Left"), middle = Figure("Middle"), right = Figure("Right");
        // The names must be distinct, or the crosswise checks below could not tell which figure
        // each part came from.
        Assert.Equal(3, new[] { left, middle, right }.Distinct().Count());
        const string bottom = "Middle/BottomAttachPoint/Bottom";
        // Each figure takes its top from the next figure to its right and its bottom from the one
        // after, wrapping around: Middle gets Right's top and Left's bottom.
        Assert.Equal($"tex_{right}_top", Part("Middle", "Top"));
        Assert.Equal($"tex_{left}_bot", Part("Middle", bottom));
        Assert.Equal($"tex_{middle}_top", Part("Left", "Top"));
        Assert.Equal($"tex_{right}_bot", Part("Left", bottom));
        Assert.Equal($"tex_{left}_top", Part("Right", "Top"));
        Assert.Equal($"tex_{middle}_bot", Part("Right", bottom));
    }

    [Fact]
    public void BackgroundClickMixesUntilClickedAgain() {
        Run("wait 12");
        // Kept from before the click; Unity's == null is true once the object is destroyed, which
        // shows the click replaced it.
        GameObject titleMix = Find("MiddleStartParent");
        Click("MenuCanvas/MixHandler");
        Assert.Equal("MixMuddlesMusic", MasterAudio.playlistName);
        Assert.True(titleMix == null);

        GameObject firstMix = Find("MiddleStartParent");
        // The first mix's figure is gone 7.1 seconds later without another click, so mixing keeps
        // going.
        Run("wait 7.1");
        Assert.True(firstMix == null);

        Click("MenuCanvas/MixHandler");
        GameObject lastMix = Find("MiddleStartParent");
        Run("wait 10");
        // After the second click the same figure stays for 10 seconds, so the mix has stopped.
        Assert.Same(lastMix, Find("MiddleStartParent"));
        Assert.Equal($"tex_{Figure("Right")}_top", Part("Middle", "Top"));
    }

    [Fact]
    public void BackgroundClickWithASubMenuOpenOnlyClosesIt() {
        Run("wait 12", "press ToggleSettingsSubMenu", "wait 0.5");
        Click("MenuCanvas/MixHandler");
        Run("wait 0.5");
        Assert.False(GameManager.IsRemixing());
        // The click only collapses the settings sub menu to zero height.
        Assert.Equal(0f, Get<RectTransform>("MenuCanvas/SettingsMenu").rect.height);
    }

    [Fact]
    public void MixDuringAGameAsksFirst() {
        StartGame();
        Run("press RemixMuddles");
        Assert.True(Find("MenuCanvas/MixQuestion").activeSelf);
        Run("press DontRestartMix");
        Assert.False(Find("MenuCanvas/MixQuestion").activeSelf);
        Assert.True(GameManager.IsGameInProgress());

        // Confirming ends the game, hides the level canvas and starts the mix and its music.
        Run("press RemixMuddles", "press EndGameRestartMix");
        Assert.False(GameManager.IsGameInProgress());
        Assert.False(Find("LevelCanvas").activeSelf);
        Assert.True(GameManager.IsRemixing());
        Assert.Equal("MixMuddlesMusic", MasterAudio.playlistName);
    }

    [Fact]
    public void SavedSettingsAreReadAtLaunch() {
        // Saved before Launch so that startup reads them; deck 3 is expected to come back as
        // PATCH_SHIP.
        PlayerPrefs.SetInt("DeckSelection", 3);
        PlayerPrefs.SetString("DifficultySelection", "CHALLENGE");
        PlayerPrefs.SetString("ModeSelection", "TIMED");
        PlayerPrefs.SetInt("CharacterCountSelection", 6);
        PlayerPrefs.Save();
        Launch();
        Run("wait 0.1");
        Assert.Equal(GameManager.Deck.PATCH_SHIP, GameManager.GetActiveDeck());
        Assert.Equal(GameManager.Difficulty.CHALLENGE, GameManager.GetActiveDifficulty());
        Assert.Equal(GameManager.Mode.TIMED, GameManager.GetActiveMode());
        Assert.Equal(6, GameManager.GetActiveCharacterCount());
    }
}
