using System.Collections.Generic;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest {
    const string Settings = "MenuCanvas/SettingsMenu";

    /// <summary>
    /// A chosen option is marked by its button text turning Color.green, so this reads that text's
    /// colour.
    /// </summary>
    static Color Lit(string subMenu, string button) => Get<Text>($"{Settings}/{subMenu}/{button}/Text").color;

    [Fact]
    public void SettingsAreLitSavedAndUsedByTheNextDeal() {
        // The half-second wait lets the opened panels reach their full height before the rects are
        // measured.
        Run("wait 12", "press ToggleSettingsSubMenu", "press ToggleModeSubMenu", "wait 0.5");
        Assert.Equal(194f, Get<RectTransform>(Settings).rect.height);
        Assert.Equal(90f, Get<RectTransform>($"{Settings}/ModeMenu").rect.height);
        Assert.Equal(Color.green, Lit("ModeMenu", "BtnKeepScore"));

        Run("press SetModeToTimed", "press ToggleDifficultySubMenu", "press SetDifficultyToChallenge",
            "press ToggleLevelSubMenu", "press SetLevelMuddleCount 6", "wait 0.5");
        // After a level choice the level panel measures zero height.
        Assert.Equal(0f, Get<RectTransform>($"{Settings}/LevelMenu").rect.height);
        Run("press ToggleDeckSubMenu", "press SelectDeck 2", "wait 0.6");
        // Choosing a deck closes its panel completely; after 0.6 s it is inactive, not just
        // shrunk.
        Assert.False(Find($"{Settings}/DeckMenu").activeSelf);
        Run("press ToggleDeckSubMenu", "press ToggleModeSubMenu", "press ToggleLevelSubMenu", "wait 0.5");
        // The selector is moved onto the chosen deck, so both share an x position.
        Assert.Equal(Find($"{Settings}/DeckMenu/Deck2").transform.position.x, Find($"{Settings}/DeckMenu/DeckSelector").transform.position.x);
        Assert.Equal(Color.green, Lit("ModeMenu", "BtnTimed"));
        Assert.Equal(Color.green, Lit("LevelMenu", "Btn6"));
        // The mode choice is already in PlayerPrefs here, with no Save call yet.
        Assert.Equal("TIMED", PlayerPrefs.GetString("ModeSelection"));

        Run("press ToggleSettingsSubMenu", "press StartGameClicked", "wait 4");
        // Six figures with three sections each make 18 cards, against 15 for the default five.
        Assert.Equal(18, Cards().Count);
        Assert.All(Cards(), c => Assert.Equal("deck_patch_house", c.GetComponent<Image>().sprite.name));
        Assert.Equal(GameManager.Difficulty.CHALLENGE, GameManager.GetActiveDifficulty());
        // A timed game hides the score panel and shows the timer fully opaque.
        Assert.False(Find("LevelCanvas/LevelMover/ScorePanel").activeSelf);
        Assert.Equal(1f, Get<Text>("LevelCanvas/LevelMover/Timer").color.a);

        // A deck change mid-game takes effect at once, on the board's cards and the dealer deck
        // alike, unlike the difficulty and mode choices in the next test.
        Run("press ToggleSettingsSubMenu", "press ToggleDeckSubMenu", "press SelectDeck 4");
        Assert.All(Cards(), c => Assert.Equal("deck_buckle_crows_nest", c.GetComponent<Image>().sprite.name));
        Assert.Equal("deck_buckle_crows_nest", Get<Image>("LevelCanvas/LevelMover/DealerDeck/DeckTop").sprite.name);
    }

    [Fact]
    public void ChoicesMidGameWaitForRestartNewGame() {
        StartGame();
        List<Card> cards = Cards();
        Run("press ToggleSettingsSubMenu", "press ToggleDifficultySubMenu", "press SetDifficultyToChallenge");
        // Choosing a difficulty during a game brings up CancelQuestion instead of applying it.
        Assert.True(Find("MenuCanvas/CancelQuestion").activeSelf);
        Run("press KeepPlaying", "press ToggleSettingsSubMenu", "press ToggleModeSubMenu", "press SetModeToTimed", "press KeepPlaying", "wait 1");
        Assert.Equal(GameManager.Difficulty.EASY, GameManager.GetActiveDifficulty());
        Assert.Equal(GameManager.Mode.KEEP_SCORE, GameManager.GetActiveMode());
        // Equal on the two lists compares the same Card objects in the same order, so nothing was
        // dealt again.
        Assert.Equal(cards, Cards());

        Run("press ToggleSettingsSubMenu", "press ToggleLevelSubMenu", "press SetLevelMuddleCount 7", "press RestartNewGame", "wait 4");
        Assert.False(Find("MenuCanvas/CancelQuestion").activeSelf);
        Assert.Equal(GameManager.Difficulty.CHALLENGE, GameManager.GetActiveDifficulty());
        Assert.Equal(GameManager.Mode.TIMED, GameManager.GetActiveMode());
        // RestartNewGame applies all the waiting choices together: seven figures give 7 × 3 = 21
        // cards.
        Assert.Equal(21, Cards().Count);
    }

    [Fact]
    public void GalleryGoesRoundAllNineFigures() {
        Run("wait 12", "press ShowMeetTheMuddles");
        Transform holder = Find("MenuCanvas/MeetView/FigureHolder").transform;
        Assert.Equal("MeetTheMuddlesMusic", MasterAudio.playlistName);
        Assert.False(Find("MenuCanvas/MixHandler").activeSelf);
        // Reads the name of the one figure the holder shows.
        GameManager.Name Shown() => holder.GetChild(0).GetComponent<Character>().characterName;
        var seen = new List<GameManager.Name>();
        for (int i = 0; i < 9; i++) {
            Assert.Equal(1, holder.childCount);
            // The description is upper-cased before the figure's name is looked for in it.
            Assert.Contains(Shown().ToString(), Get<Text>("MenuCanvas/MeetView/Description/Text").text.ToUpper());
            seen.Add(Shown());
            Run("press MeetNextMuddle false");
        }
        Assert.Equal(9, seen.Distinct().Count());
        // Nine forward steps over nine different figures land back on the first, so the gallery
        // wraps round; `true` then steps back from the first to the last.
        Assert.Equal(seen[0], Shown());
        Run("press MeetNextMuddle true");
        Assert.Equal(seen[8], Shown());

        Run("press CloseMeetTheMuddles");
        Assert.False(Find("MenuCanvas/MeetView").activeSelf);
        Assert.True(Find("MenuCanvas/MixHandler").activeSelf);
        Assert.Equal("StartupMusic", MasterAudio.playlistName);
    }

    [Fact]
    public void GalleryClosedInAGameBringsBackTheLevel() {
        StartGame();
        Run("press ShowMeetTheMuddles", "wait 0.1");
        Assert.False(Find("LevelCanvas").activeSelf);
        Run("press CloseMeetTheMuddles", "wait 0.1");
        Assert.True(Find("LevelCanvas").activeSelf);
        Assert.False(Find("MenuCanvas/MixHandler").activeSelf);
        Assert.Equal("LevelMusic", MasterAudio.playlistName);
    }

    [Fact]
    public void CreditsAndBooksOpenAndClose() {
        Run("wait 12", "press ToggleCredits");
        Assert.True(Find("MenuCanvas/Credits").activeSelf);
        Assert.False(Find("MenuCanvas/MixHandler").activeSelf);
        Run("press CloseCredits", "press ToggleBooks");
        Assert.False(Find("MenuCanvas/Credits").activeSelf);
        Assert.True(Find("MenuCanvas/Books").activeSelf);
        Assert.Equal("MuddlesInBooksMusic", MasterAudio.playlistName);
        Run("press CloseBooks");
        Assert.False(Find("MenuCanvas/Books").activeSelf);
        Assert.True(Find("MenuCanvas/MixHandler").activeSelf);
        Assert.Equal("StartupMusic", MasterAudio.playlistName);

        TextWriter console = System.Console.Out;
        var printed = new StringWriter();
        System.Console.SetOut(printed);
        Run("press OpenURL http://localhost/books");
        System.Console.SetOut(console);
        Assert.Contains("http://localhost/books", printed.ToString());
    }

    [Fact]
    public void SoundSettingIsSavedAndRestoredAtLaunch() {
        Run("wait 12", "press ToggleSoundButton");
        Assert.True(MasterAudio.muted);
        Assert.Equal("sound_off", Get<Image>("MenuCanvas/SoundButton").sprite.name);

        // Save writes the settings file and Launch clears static state, unmutes MasterAudio and
        // reads that file again, so being muted afterwards can only come from the saved setting.
        PlayerPrefs.Save();
        Launch();
        Run("wait 0.1");
        Assert.True(MasterAudio.muted);
        Assert.Equal("sound_off", Get<Image>("MenuCanvas/SoundButton").sprite.name);
        Run("press ToggleSoundButton");
        Assert.False(MasterAudio.muted);
        Assert.Equal("sound_on", Get<Image>("MenuCanvas/SoundButton").sprite.name);
    }

    [Fact]
    public void AnOpenPanelAllButStopsPlay() {
        StartGame();
        Run("press ToggleSettingsSubMenu", "wait 0.1");
        float time = Time.time;
        Run("wait 1");
        // At this time scale each 1/60 s frame adds only 1/60 × 0.0001 s to Time.time, so a second
        // of frames moves it about 0.0001 s, well under the 0.001 bound.
        Assert.Equal(0.0001f, Time.timeScale);
        Assert.True(Time.time - time < 0.001f);
        Run("press ToggleSettingsSubMenu", "wait 0.1");
        Assert.Equal(1f, Time.timeScale);
    }
}
