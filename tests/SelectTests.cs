// Hero select, the store and the draw, run from the start through example/.
using System.Linq;
using Xunit;

public class SelectTests
{
    /// <summary>
    /// The trailing newline lets tests append further commands straight after the hero select
    /// opens.
    /// </summary>
    const string ToSelect = "frames 30\nclick btnstart\nframes 3\n";

    /// <summary>
    /// The result is the number of heroes whose unlocked flag is true.
    /// </summary>
    static int Unlocked(GameRun game) { return ((bool[])game.Call("GameUI", "GetInstance").unlockedChars).Count(u => u); }

    [Fact]
    public void TheTavernScrollsShowsTheStoreForLockedHeroesTheSkillsAndGoesOn()
    {
        using (GameRun game = new GameRun())
        {
            string world = game.Run(ToSelect + "world\nscreen");
            Assert.Equal(8, world.Split('\n').Count(l => l.StartsWith("hero ")));
            // The centred hero stands at (0, 1, 0) at scale 1.5, and edric is there at the start.
            Assert.Contains("hero edric(Clone) (0.0, 1.0, 0.0) scale 1.5\n", world);
            Assert.Contains("uibutton uiSelectPlay", world);
            // Dragging left brings the locked first hero to the middle: the store replaces play.
            string screen = game.Run("drag 600 400 560 400 10\nframes 2\nworld\nscreen");
            Assert.Contains("hero duberry(Clone) (0.0, 1.0, 0.0) scale 1.5 dim", screen);
            Assert.Contains("uibutton btnBuyChar", screen);
            Assert.DoesNotContain("uiSelectPlay", screen);
            screen = game.Run("click btnhelp\nframes 1\nscreen\nclick uicharselectbishopskills\nframes 1\nscreen");
            Assert.Contains("uicharselectduberryskills", screen);
            // Only the text after the last echoed "> screen" is checked, so the skills panel must
            // be gone from the second dump.
            Assert.DoesNotContain("skills", screen.Substring(screen.LastIndexOf("> screen")));
            // Back to the one unlocked hero, and play goes on to the stage choice with it.
            game.Run("drag 560 400 580 400 10\nframes 2\nclick uiSelectPlay\nframes 2");
            Assert.Equal(9, game.Get("GameUI", "state"));
            Assert.Equal(2, game.Get("GameUI", "myCharID"));
            Assert.Contains("btnback", game.Run("screen"));
            // Two backs return first to hero select and then to state 7.
            game.Run("click btnback\nframes 2\nclick btnback\nframes 2");
            Assert.Equal(7, game.Get("GameUI", "state"));
        }
    }

    [Fact]
    public void PurchasesInARunEndUnpaidAndNothingIsGranted()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToSelect + "drag 600 400 560 400 10\nframes 2\nclick btnBuyChar");
            game.Call("GameUI", "GetInstance").showShop();
            game.Run("frames 1\nclick btnBuy500\nclick btnBuy1200");
            // The buy clicks on btnBuyChar, btnBuy500 and btnBuy1200 each log the failure once.
            // Splitting on the message gives one more part than it has occurrences.
            Assert.Equal(3, game.Log.Split("BuyProductID FAIL. Not initialized.").Length - 1);
            Assert.Equal(100, game.Get("GameUI", "totalCoins"));
            Assert.Equal(1, Unlocked(game));
        }
    }

    [Fact]
    public void AStoreSetUpByTheTestSellsCoinsAndHeroesAtItsPrices()
    {
        string prefs;
        using (GameRun game = new GameRun())
        {
            game.Run("frames 1");
            // The test store opens after the first frame. The remaining 29 frames make up the same
            // 30 that ToSelect waits.
            game.Call("UnityEngine.Purchasing.TestStore", "Open", "$0.99");
            string screen = game.Run("frames 29\nclick btnstart\nframes 3\ndrag 600 400 560 400 10\nframes 2\nscreen");
            Assert.Contains("text uiSelectPrice \"$0.99\"", screen);
            game.Run("click btnBuyChar");
            Assert.Equal("Complete", game.Get("UnityEngine.Purchasing.TestStore", "lastResult").ToString());
            Assert.True(game.Get("Purchaser", "isWhale"));
            game.Call("GameUI", "GetInstance").showShop();
            screen = game.Run("frames 1\nscreen\nclick btnBuy500\nframes 1");
            Assert.Contains("text price500 \"$0.99\"", screen);
            // The starting 100 coins plus the 500 pack make 600.
            Assert.Equal(600, game.Get("GameUI", "totalCoins"));
            game.Call("Purchaser", "getInstance").BuyContinues();
            Assert.Contains("BuyProductID: FAIL. Not purchasing product", game.Log);
            // The saved prefs seed the next run, which must load the coins and the whale flag from
            // them.
            prefs = game.Prefs;
        }
        using (GameRun later = new GameRun(prefs))
        {
            later.Run("frames 1");
            Assert.Equal(600, later.Get("GameUI", "totalCoins"));
            Assert.True(later.Get("Purchaser", "isWhale"));
        }
    }

    [Fact]
    public void TheDrawSpendsFiveHundredCoinsOnARandomLockedHero()
    {
        using (GameRun game = new GameRun())
        {
            string screen = game.Run(ToSelect + "click btnDraw\nframes 2\nscreen");
            // With only the starting 100 coins, the 500-coin draw is shown but cannot be pressed,
            // and the click below changes nothing.
            Assert.Contains("uibutton drawButton (not interactable)", screen);
            Assert.Contains("text Text \"500  \"", screen);
            game.Run("click drawButton\nframes 300");
            Assert.Equal(1, Unlocked(game));

            game.Set("GameUI", "totalCoins", 600);
            screen = game.Run("frames 1\nscreen\nclick drawButton\nframes 30");
            Assert.Contains("uibutton drawButton\n", screen);
            // Thirty frames after the draw no hero is unlocked yet. The unlock lands within the
            // next 270.
            Assert.Equal(1, Unlocked(game));
            game.Run("frames 270");
            Assert.Equal(2, Unlocked(game));
            // The draw leaves 600 - 500 = 100 coins and returns to hero select.
            Assert.Equal(100, game.Get("GameUI", "totalCoins"));
            Assert.Equal(8, game.Get("GameUI", "state"));
            Assert.Equal(100, game.Call("UnityEngine.PlayerPrefs", "GetInt", "totalCoins"));
        }
    }
}
