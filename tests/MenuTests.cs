// The menu jobs, run from the start through example/ as a player would.
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class MenuTests
{
    static List<string> URLs(GameRun game) { return (List<string>)game.Get("UnityEngine.Application", "openedURLs"); }

    [Fact]
    public void TitleShowsItsButtonsInitialisesTheSaveAndPlaysTheTitleMusic()
    {
        string prefs;
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 30\nscreen\nworld");
            foreach (string button in new[] { "btnsettings", "btnhelp", "btnblackbook", "btnlogin", "btnstart" })
                Assert.Contains("button ", screen.Substring(screen.IndexOf(button) - 40, 40));
            Assert.Contains("coins 100 keys 0", screen);
            Assert.Equal(new[] { 0, 1, 1, 1, 1 }, ((int[])game.Get("GameUI", "myLevel"))[0..5]);
            Assert.Contains("bgm0", (IEnumerable<string>)game.Get("UnityEngine.AudioSource", "played"));
            prefs = game.Prefs;
            game.Call("GameUI", "GetInstance").saveRecord();
        }
        using (GameRun later = new GameRun(prefs))
        {
            // A later start reads the save instead of initialising it again.
            later.Run("frames 1");
            Assert.DoesNotContain("init record", later.Log);
            Assert.Equal(100, later.Get("GameUI", "totalCoins"));
        }
    }

    [Fact]
    public void SettingsAreChangedKeptByBackAndReadOnTheNextStart()
    {
        string prefs;
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 30\nclick btnsettings\nclick btnsfx\nclick btnmusic\nclick 500 280\nframes 2\nscreen");
            Assert.Contains("btnsfx (alpha 0.3)", screen);
            Assert.Contains("btnmusic (alpha 0.3)", screen);
            Assert.Contains("texture (520,300 82x82) btngraphics", screen);
            game.Run("click btnmoregames\nclick btncomposer\nclick btnrestore\nclick btnback\nframes 2");
            Assert.Contains("RestorePurchases FAIL. Not initialized.", game.Log);
            Assert.Equal(2, URLs(game).Count);
            Assert.Contains("composer", URLs(game)[1]);
            prefs = game.Prefs;
        }
        using (GameRun later = new GameRun(prefs))
        {
            string screen = later.Run("frames 30\nclick btnsettings\nframes 1\nscreen");
            Assert.Contains("btnsfx (alpha 0.3)", screen);
            Assert.Contains("btnmusic (alpha 0.3)", screen);
            Assert.Contains("texture (520,300 82x82) btngraphics", screen);
        }
    }

    [Fact]
    public void HelpAndBlackBookOpenAndGoBackAndTheBookScrollsWithTheMouse()
    {
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 30\nclick btnhelp\nframes 1\nscreen\nclick btnback\nframes 1\nscreen");
            Assert.Contains("uihelpios", screen);
            Assert.Contains("btnstart", screen.Substring(screen.LastIndexOf("> screen")));
            screen = game.Run("click btnblackbook\nmouse 0 300\nframes 2\nscreen\nmouse 600 300\nframes 2\nscreen");
            Assert.Contains("texture (50,120 3886x510) blackbookenemies", screen);
            Assert.Contains("texture (-1343,120 3886x510) blackbookenemies", screen);
            screen = game.Run("click btnback\nframes 1\nscreen");
            Assert.Contains("btnstart", screen);
        }
    }

    [Fact]
    public void TheTenthStartPressAsksForARating()
    {
        using (GameRun game = new GameRun())
        {
            game.Run("frames 30\n" + string.Concat(Enumerable.Repeat("click btnstart\nframes 1\nclick btnback\nframes 1\n", 9)));
            string screen = game.Run("click btnstart\nframes 1\nscreen");
            Assert.Contains("Perhaps Sir would give", screen);
            screen = game.Run("click btncancel\nframes 1\nscreen");
            Assert.DoesNotContain("Perhaps Sir", screen);
            Assert.Contains("btnstart", screen);
            // The twentieth press asks again; ok marks the game rated, saves and opens the store.
            game.Run(string.Concat(Enumerable.Repeat("click btnstart\nframes 1\nclick btnback\nframes 1\n", 9)) + "click btnstart\nframes 1\nclick btnok\nframes 1");
            Assert.True(game.Get("GameUI", "hasRated"));
            Assert.Contains("itunes.apple.com", URLs(game).Single());
        }
    }

    [Fact]
    public void HoldingTheMouseOnTheTitleUnlocksOrErases()
    {
        using (GameRun game = new GameRun())
        {
            game.Run("frames 30\nmouse 600 200\nhold Mouse0 480\nframes 1");
            Assert.Equal(12, game.Get("GameUI", "unlockedStageID")[0, 1]);
            Assert.Equal(8, game.Get("GameUI", "myLevel")[3]);
            game.Run("mouse 600 650\nhold Mouse0 480\nframes 1");
            Assert.Equal(1, game.Get("GameUI", "unlockedStageID")[0, 1]);
            Assert.Equal(1, game.Get("GameUI", "myLevel")[3]);
        }
    }
}
