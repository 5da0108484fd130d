using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PlayTests : GameTest {
    /// <summary>
    /// The parent that matched hands are moved under.
    /// </summary>
    static Transform Pile => Find("LevelCanvas/LevelMover/CompletePile").transform;

    [Fact]
    public void PlayDealsThreeRowsOfEachFiguresParts() {
        Run("wait 12", "press StartGameClicked", "wait 0.1");
        Assert.Equal("NEW GAME", Get<Text>("MenuCanvas/MenuMover/MenuItems/BtnPlay/Text").text);
        Assert.Equal("0:00", Get<Text>("LevelCanvas/LevelMover/Timer").text);
        // A tenth of a second after the deal starts, the button already reads NEW GAME, the timer
        // shows 0:00 and no MiddleStartParent remains.
        Assert.Null(Find("MiddleStartParent"));

        Run("wait 4");
        List<Card> cards = Cards();
        Assert.Equal(15, cards.Count);
        Assert.All(cards, c => Assert.Equal("deck_ballooneers", c.GetComponent<Image>().sprite.name));
        Assert.All(cards.GroupBy(c => Face(c).figure), g => Assert.Equal(new[] { "bot", "mid", "top" }, g.Select(c => Face(c).section).OrderBy(s => s)));
        // Heights are rounded to hundredths before being counted so float noise does not split a
        // row: y = 1.234 gives floor(123.9) = 123 and y = 1.236 gives floor(124.1) = 124.
        Assert.Equal(3, cards.Select(c => Mathf.FloorToInt(c.transform.position.y * 100 + 0.5f)).Distinct().Count());
        Assert.Equal("1000", ScoreText);
        Run("wait 2");
        // The timer is only required to show somewhere from 3 to 6 seconds, allowing for when it
        // started.
        Assert.Matches("^0:0[3-6]$", Get<Text>("LevelCanvas/LevelMover/Timer").text);
    }

    [Fact]
    public void PickedCardGrowsFliesToFrameAndScores() {
        StartGame();
        Card top = Cards().First(c => Face(c).section == "top");
        Click(top);
        Run("wait 1.5");
        // The first top card picked lands on Frame1, to three decimal places, grown to 1.25 times
        // its size.
        Assert.Equal(Find("LevelCanvas/LevelMover/Frame1").transform.position.x, top.transform.position.x, 3);
        Assert.Equal(1.25f, top.transform.localScale.x, 3);
        Assert.Equal("+50", Find("LevelCanvas/LevelMover/BoardCards").GetComponentInChildren<ScoreFloater>().GetComponentInChildren<Text>().text);
        // One pick adds 50 to the starting 1000.
        Assert.Equal("1050", ScoreText);
    }

    [Fact]
    public void MatchedFiguresAreSortedAndGoToThePileSideBySide() {
        StartGame();
        List<string> figures = FiguresOnBoard();
        Card top = Pick(figures[0], "top"), middle = Pick(figures[0], "mid"), bottom = Pick(figures[0], "bot");
        // The hand is clicked bottom, top, middle; the assert below shows the cards are stacked
        // top over middle over bottom all the same.
        PlayHand((figures[0], "bot"), (figures[0], "top"), (figures[0], "mid"));
        PlayWholeFigure(figures[1]);
        Run("wait 2");

        Assert.Equal(2, Pile.childCount);
        // The second matched hand lies 1.5 units to the right of the first in the pile.
        Assert.Equal(1.5f, Pile.GetChild(1).position.x - Pile.GetChild(0).position.x, 3);
        Assert.True(top.transform.position.y > middle.transform.position.y && middle.transform.position.y > bottom.transform.position.y);
        Assert.Contains("Bonus250", MasterAudio.soundsPlayed);
        // Two matched hands take 6 of the 15 cards, leaving 9.
        Assert.Equal(9, Cards().Count);
    }

    [Fact]
    public void EasyMatchesAnyThreeSections() {
        StartGame();
        List<string> figures = FiguresOnBoard();
        // In Easy, one top, one middle and one bottom from three different figures still match,
        // with the Bonus150 sound and not Bonus250.
        PlayHand((figures[0], "top"), (figures[1], "mid"), (figures[2], "bot"));
        Assert.Equal(1, Pile.childCount);
        Assert.Contains("Bonus150", MasterAudio.soundsPlayed);
        Assert.DoesNotContain("Bonus250", MasterAudio.soundsPlayed);
    }

    [Fact]
    public void ChallengeMatchesOnlyOneFiguresParts() {
        // Challenge is chosen on the menu before the deal, so it takes effect without a question.
        Run("wait 12", "press SetDifficultyToChallenge", "press StartGameClicked", "wait 4");
        List<string> figures = FiguresOnBoard();
        Card[] hand = { Pick(figures[0], "top"), Pick(figures[1], "mid"), Pick(figures[2], "bot") };
        Vector3[] places = hand.Select(c => c.transform.position).ToArray();
        PlayHand((figures[0], "top"), (figures[1], "mid"), (figures[2], "bot"));
        // The extra 1.5 s lets the cards of a failed hand go back; they end exactly where they
        // were dealt and at scale 1.
        Run("wait 1.5");
        Assert.Equal(0, Pile.childCount);
        Assert.Equal(places, hand.Select(c => c.transform.position));
        Assert.All(hand, c => Assert.Equal(1f, c.transform.localScale.x));

        PlayWholeFigure(figures[0]);
        Assert.Equal(1, Pile.childCount);
        Assert.Contains("Bonus250", MasterAudio.soundsPlayed);
    }

    [Fact]
    public void EachPickScoresBySelectCardsRules() {
        StartGame();
        List<string> figures = FiguresOnBoard();
        var floaters = new Dictionary<ScoreFloater, string>();
        // Steps 300 frames, 5 s of the fixed clock, itself and records each floater once, with the
        // text it first showed.
        void Play(params (string, string)[] hand) {
            foreach (var card in hand) Click(Pick(card.Item1, card.Item2));
            for (int frame = 0; frame < 300; frame++) {
                SceneLoop.Step();
                foreach (ScoreFloater floater in Find("LevelCanvas/LevelMover/BoardCards").GetComponentsInChildren<ScoreFloater>()) {
                    floaters.TryAdd(floater, floater.GetComponentInChildren<Text>().text);
                }
            }
        }
        Play((figures[0], "top"), (figures[0], "mid"), (figures[0], "bot"));
        Play((figures[1], "bot"), (figures[2], "mid"), (figures[3], "top"));
        Play((figures[1], "top"), (figures[2], "top"), (figures[3], "mid"));
        Play((figures[4], "top"), (figures[4], "mid"), (figures[1], "top"));
        Assert.Equal(new[] { "+50", "+100", "+300", "+50", "+50", "+50", "-50", "-50", "+50", "+100", "-50" },
            floaters.Values);
    }

    [Fact]
    public void ScoreRollsToItsTargetWithoutPassingIt() {
        StartGame();
        string figure = FiguresOnBoard()[0];
        foreach (string section in new[] { "top", "mid", "bot" }) Click(Pick(figure, section));
        var scores = new List<int>();
        // 480 frames make 8 s; the score is read every frame.
        for (int frame = 0; frame < 480; frame++) {
            SceneLoop.Step();
            scores.Add(int.Parse(ScoreText));
        }
        // The score ends at 1700, 1000 plus 700, of which the three picks' floaters account for
        // 450.
        Assert.Equal(1700, scores.Last());
        // Each frame's score is at least the previous one and at most 1700: it never falls back or
        // overshoots.
        Assert.All(scores.Zip(scores.Skip(1)), pair => Assert.InRange(pair.Second, pair.First, 1700));
    }

    [Fact]
    public void WinningSavesTheTallyAndAClickDealsAgain() {
        // These go straight into the in-memory settings, which StartGame leaves in place, so the
        // win below starts from a tally of 2 and a high score of 999999.
        PlayerPrefs.SetInt("EASYKEEP_SCORE5Complete", 2);
        PlayerPrefs.SetInt("EASYKEEP_SCORE5Score", 999999);
        StartGame();
        foreach (string figure in FiguresOnBoard()) PlayWholeFigure(figure);
        Run("wait 2");
        Assert.True(LevelManager.gameOver);
        Assert.Equal(1f, Find("LevelCanvas/GameOverPanel").transform.localScale.x);
        Assert.Equal("GameEndMusic", MasterAudio.playlistName);
        Assert.Equal(3, PlayerPrefs.GetInt("EASYKEEP_SCORE5Complete"));
        // The win raises the tally by one but keeps 999999, which this game's score did not beat.
        Assert.Equal(999999, PlayerPrefs.GetInt("EASYKEEP_SCORE5Score"));

        // With the stored score lowered to 1, the next win's score replaces it.
        PlayerPrefs.SetInt("EASYKEEP_SCORE5Score", 1);
        // A click on the panel after game over deals the default 15 cards again.
        Click("LevelCanvas/GameOverPanel");
        Run("wait 3");
        Assert.False(LevelManager.gameOver);
        Assert.Equal(15, Cards().Count);
        foreach (string figure in FiguresOnBoard()) PlayWholeFigure(figure);
        Assert.Equal(4, PlayerPrefs.GetInt("EASYKEEP_SCORE5Complete"));
        Assert.True(PlayerPrefs.GetInt("EASYKEEP_SCORE5Score") > 1000);
    }

    [Fact]
    public void GameOverPanelClickBeforeGameOverDoesNothing() {
        StartGame();
        List<Card> cards = Cards();
        // Before game over a click on the panel leaves the same cards on the board.
        Click("LevelCanvas/GameOverPanel");
        Run("wait 1");
        Assert.Equal(cards, Cards());
    }

    [Fact]
    public void NewGameMidGameAsksThenRestartsOrKeepsPlaying() {
        StartGame();
        List<Card> cards = Cards();
        Run("press StartGameClicked");
        // Starting a game while one is running asks RestartQuestion first.
        Assert.True(Find("MenuCanvas/RestartQuestion").activeSelf);
        Run("press KeepPlaying", "wait 1");
        Assert.False(Find("MenuCanvas/RestartQuestion").activeSelf);
        Assert.Equal(cards, Cards());

        Run("press StartGameClicked", "press RestartNewGame", "wait 3");
        Assert.False(Find("MenuCanvas/RestartQuestion").activeSelf);
        Assert.Equal(15, Cards().Count);
        // The new deal shares no Card objects with the old one.
        Assert.Empty(Cards().Intersect(cards));
    }

    [Fact]
    public void LeavingTheLevelClearsTheBoardAndMixesOnTheMenu() {
        StartGame();
        Run("press MoveLevelOut", "wait 3");
        Assert.Empty(Cards());
        Assert.False(Find("LevelCanvas").activeSelf);
        Assert.Equal("PLAY", Get<Text>("MenuCanvas/MenuMover/MenuItems/BtnPlay/Text").text);
        Assert.True(GameManager.IsRemixing());
        // Back on the menu the remix is running again, and MiddleStartParent, which is gone while
        // a game is under way, is back.
        Assert.NotNull(Find("MiddleStartParent"));
        Assert.Equal("StartupMusic", MasterAudio.playlistName);
    }
}
