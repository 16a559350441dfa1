// The dungeon's joined parts: enemy routines, the stage clear and the level-up, run from the start.
using System;
using System.Collections.Generic;
using Xunit;

public class DungeonTests
{
    public const string ToStage1 = "frames 30\nclick btnstart\nframes 30\nclick uiSelectPlay\nframes 30\nclick btnstart\nframes 400\n";

    static float Flat(dynamic a, dynamic b) { return (float)Math.Sqrt(Math.Pow(a.x - b.x, 2) + Math.Pow(a.z - b.z, 2)); }

    [Fact]
    public void AnEnemyInTheStageWalksToTheHeroAndHurtsIt()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            dynamic hero = game.Call("Player", "GetMyPlayer");
            // A spawn point in the nearest room past the checkpoint's safe zone fires as MapManager fires it.
            string point = null;
            foreach (string key in game.Call("MapManager", "GetInstance").roomMap.Keys)
            {
                string[] xz = key.Split('_');
                float d = (float)Math.Sqrt(Math.Pow(float.Parse(xz[0]), 2) + Math.Pow(float.Parse(xz[1]), 2));
                if (d >= 16 && d <= 25) point = "ai_" + key;
            }
            game.Call("MapManager", "GetInstance").spawnerMap[point] = 0;
            game.Call("Common", "GetInstance").receiveSpawn(game.Call("Common", "getMyPlayerID"), point);
            dynamic zombie = game.Call("MapManager", "GetInstance").objectMap[point];
            game.Run("frames 20");
            float start = Flat(zombie.transform.position, hero.transform.position);
            for (int i = 0; i < 15 && hero.hp >= hero.maxHP; i++) game.Run("frames 60");
            Assert.True(hero.hp < hero.maxHP, "the hero was hurt");
            Assert.True(Flat(zombie.transform.position, hero.transform.position) < start - 2, "the zombie came closer");
        }
    }
}

public class StageClearTests
{
    [Fact]
    public void TheExitRoomClearsTheStageOnceItsBossIsDeadAndUnlocksTheNext()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(DungeonTests.ToStage1);
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic exit = game.Get("MapManager", "exitPos");
            dynamic room = game.Call("UnityEngine.GameObject", "Find", "enemybaker").transform.parent;
            // Just outside the boss room's entrance the baker wakes and registers as the boss.
            dynamic door = exit - room.forward * 11f;
            hero.transform.position = hero.pos = door;
            game.Run("frames 30");
            Assert.Equal(1, game.Get("GameUI", "bossList").Count);
            hero.transform.position = hero.pos = exit;
            string world = game.Run("frames 30\nworld");
            Assert.Contains("state GAME", world);

            dynamic baker = game.Get("GameUI", "bossList")[0];
            hero.damage = 9999f;
            baker.onHurt(hero);
            hero.transform.position = hero.pos = exit;
            world = game.Run("frames 5\nworld");
            Assert.Contains("state STAGECLEAR", world);
            Assert.Equal(2, game.Get("GameUI", "unlockedStageID")[0, 1]);

            // The panel shows how long the stage took, not the clock since the game started.
            string screen = game.Run("frames 500\nscreen");
            int time = game.Get("GameUI", "endTime") - game.Get("GameUI", "startTime");
            Assert.True(game.Get("GameUI", "startTime") > 0);
            Assert.Contains(string.Format("text clearTime \"{0:D2}'{1:D2}\"", time / 60000, time / 1000 % 60), screen);
        }
    }

    [Fact]
    public void EnoughXPRaisesTheLevelShowsTheBannerAndSaves()
    {
        string prefs;
        using (GameRun game = new GameRun())
        {
            game.Run(DungeonTests.ToStage1);
            game.Call("GameUI", "addXP", (float)game.Call("GameUI", "getMaxXP", 1) + 1f);
            string screen = game.Run("frames 2\nscreen\nworld");
            Assert.Contains("text levelUpText \"LEVEL UP! \\n", screen);
            Assert.Contains("level 2 xp 1", screen);
            prefs = game.Prefs;
        }
        using (GameRun again = new GameRun(prefs))
        {
            again.Run("frames 1");
            Assert.Equal(2, again.Get("GameUI", "myLevel")[2]);
        }
    }
}
