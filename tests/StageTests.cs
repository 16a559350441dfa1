// The stage choice and the dungeon built for a stage, run from the start through example/.
using Xunit;

public class StageTests
{
    // Holding the mouse on the upper middle of the title unlocks every stage (job 5).
    public const string Unlocked = "frames 30\nmouse 600 200\nhold Mouse0 480\nframes 2\nclick btnstart\nframes 3\nclick uiSelectPlay\nframes 3\n";

    [Fact]
    public void TheStageChoiceShowsUnlockedStagesTheChosenOneAndStartsIt()
    {
        using (GameRun game = new GameRun())
        {
            string screen = game.Run("frames 30\nclick btnstart\nframes 3\nclick uiSelectPlay\nframes 3\nscreen");
            Assert.Matches("button \\(145,\\d+ 131x131\\) mapbtn1\n", screen);
            Assert.Contains("mapbtn2locked", screen);
            Assert.Contains("label (280,525 360x40) \"The Baker\"", screen);
            screen = game.Run("click mapbtn2locked\nframes 1\nscreen");
            Assert.Contains("\"The Baker\"", screen);
            Assert.Equal(1, game.Get("GameUI", "mapID"));
            game.Run("click btnback\nframes 2");
            Assert.Equal(8, game.Get("GameUI", "state"));

            screen = game.Run("click uiSelectPlay\nframes 2\nclick btnstart\nframes 2\nworld");
            Assert.Contains("state READY stage 1", screen);
        }
    }

    [Fact]
    public void EachStageIsBuiltWithItsBossRoomAndTheHeroOnTheGround()
    {
        // Map 1, and maps 4, 6 and 8, whose room pools were never loaded before.
        foreach (int map in new[] { 1, 4, 6, 8 })
            using (GameRun game = new GameRun())
            {
                string screen = game.Run(Unlocked + "click mapbtn" + map + "\nframes 2\nscreen\nclick btnstart\nframes 400\nworld");
                Assert.Contains("state GAME stage " + map, screen);
                Assert.Matches(map == 4 ? "specialroom2\\(Clone\\).*\n  enemy" : "bossroom\\d\\(Clone\\).*\n  enemy", screen);
                Assert.Matches("\nedric \\(0\\.0, 0\\.0, 0\\.0\\) hp 70", screen);
                Assert.DoesNotContain("Exception", game.Log);
            }
    }
}
