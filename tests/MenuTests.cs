// The menu jobs, run from the start through example/ as a player would.
using System.Collections;
using Xunit;

public class MenuTests
{
    [Fact]
    public void TitleShowsItsButtonsInitialisesTheSaveAndPlaysTheTitleMusic()
    {
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 30\nscreen\nworld");
            foreach (string button in new[] { "btnsettings", "btnhelp", "btnblackbook", "btnlogin", "btnstart" })
                Assert.Contains("button ", screen.Substring(screen.IndexOf(button) - 40, 40));
            Assert.Contains("state TITLE stage 0 coins 100 keys 0 lives", screen);
            Assert.Equal(new[] { 0, 1, 1, 1, 1 }, ((int[])game.Get("GameUI", "myLevel"))[0..5]);
            Assert.Contains("bgm0", (System.Collections.Generic.IEnumerable<string>)game.Get("UnityEngine.AudioSource", "played"));
        }
    }
}
