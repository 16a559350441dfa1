// The jobs that go through the stand-in web server: the account, the cross-promotion panel and
// the map service.
using System;
using System.Collections.Generic;
using Xunit;

public class ServiceTests
{
    [Fact]
    public void SignupSavesProgressToTheServerAndALoginOnAFreshStartLoadsIt()
    {
        // The random eight-character suffix gives each run its own account name, so the signup is
        // not refused by an account that an earlier run left on the server.
        string user = "hero" + Guid.NewGuid().ToString("N").Substring(0, 8);
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 30\nclick btnlogin\nframes 1\nclick btnloginsignup\nframes 1\ntype newUserName " + user
                + "\ntype newPassword secret\nclick btnsignup\nframes 3\nscreen");
            Assert.Contains("btnlogout", screen);
            // Unlocking everything saves the progress, and a logged-in save goes to the server too.
            game.Run("mouse 600 200\nhold Mouse0 480\nframes 3");
            Assert.Contains("save success", game.Log);
            game.Run("click btnlogout\nframes 1");
            // The empty stored token shows that logout removes the server session, not just the
            // button.
            Assert.Equal("", game.Call("UnityEngine.PlayerPrefs", "GetString", "serverToken"));
        }
        // A second GameRun stands for a fresh start, and the first game logged out, so the
        // progress checked below has to come back through the login.
        using (GameRun fresh = new GameRun())
        {
            string screen = fresh.Run("frames 30\nclick btnlogin\nframes 1\ntype userName " + user + "\ntype password wrong\nclick btnlogin\nframes 3\nscreen");
            Assert.Contains("\"Wrong username or password\"", screen);
            // Typing userName with nothing after it empties that field while the wrong password
            // stays, which is what turns the message into the required-fields one.
            screen = fresh.Run("click btnok\ntype userName \nclick btnlogin\nframes 3\nscreen");
            Assert.Contains("\"Username and password are required\"", screen);
            fresh.Run("click btnok\ntype userName " + user + "\ntype password secret\nclick btnlogin\nframes 3");
            // These are the values the unlock hold saved in the first game, now read back after
            // login.
            Assert.Equal(12, fresh.Get("GameUI", "unlockedStageID")[0, 1]);
            Assert.Equal(8, fresh.Get("GameUI", "myLevel")[2]);
        }
    }

    [Fact]
    public void AnUnreachableServerShowsTheErrorBoxAndLeavesTheHeroLoggedOut()
    {
        using (GameRun game = new GameRun())
        {
            game.Run("frames 30\nclick btnlogin\nframes 1\nclick btnloginsignup\nframes 1");
            // Nothing listens on port 1 of this machine.
            Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1");
            // The address is changed only once the signup panel is open, so the signup request
            // itself has to pick up the unreachable server.
            string screen = game.Run("type newUserName nobody\ntype newPassword secret\nclick btnsignup\nframes 3\nscreen");
            Assert.Contains("\"Signup error\"", screen);
            Assert.False(game.Get("GameUI", "isLogin"));
        }
    }

    [Fact]
    public void ThePromotionPanelShowsTheServersAppsOpensItsStoreAndCloses()
    {
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 5\nscreen");
            Assert.Contains("uibutton btnPromote0 image http://cdn.example/crossPromotion/promo1.png 4x2", screen);
            Assert.Contains("uibutton btnPromote1 image http://cdn.example/crossPromotion/promo2.png 2x3", screen);
            game.Run("click btnPromote1");
            // openedURLs collects every URL the run opened, so index 0 is the store page from this
            // click.
            Assert.Equal("https://play.google.com/store/apps/details?id=com.example.other", ((List<string>)game.Get("UnityEngine.Application", "openedURLs"))[0]);
            screen = game.Run("click btnClosePromote\nscreen");
            Assert.DoesNotContain("btnPromote0", screen);
        }
    }

    [Fact]
    public void AMapSavedToTheMapServiceLoadsBackUnderItsKey()
    {
        using (GameRun game = new GameRun())
        {
            game.Run("frames 2");
            // dynamic lets saveMap, loadMap and StartCoroutine bind at run time on whatever object
            // the call returns.
            dynamic comm = game.Call("LanrazoComm", "getInstance");
            string key = "map" + Guid.NewGuid().ToString("N");
            comm.StartCoroutine(comm.saveMap(key, "room1_3;room1_4"));
            string loaded = null;
            // loaded stays null until the callback runs, and the coroutines only advance during
            // the frames stepped next.
            comm.StartCoroutine(comm.loadMap(key, (Action<string>)(data => loaded = data)));
            game.Run("frames 2");
            Assert.Equal("room1_3;room1_4", loaded);
        }
    }
}
