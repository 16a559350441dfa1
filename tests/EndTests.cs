// Pause, game over, stage clear, the ending story and the shop, run from the start through example/.
using System;
using Xunit;

public class EndTests
{
    const string ToStage1 = DungeonTests.ToStage1;

    /// <summary>The hero dies at an enemy's touch, once its start invulnerability is over.</summary>
    static void Die(GameRun game)
    {
        PlayTests.Kill(game);
        game.Run("frames 70");
        Assert.Equal(4, game.Get("GameUI", "state"));
    }

    [Fact]
    public void PauseShowsTheHerosLevelXPAndSkillsAndGoesBackOrQuits()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            game.Call("GameUI", "addXP", 500f);
            string screen = game.Run("click btnPause\nframes 2\nscreen");
            Assert.Contains("texture (270,120 187x167) uipauseedric", screen);
            Assert.Contains("label (500,232 100x30) \"Lv.2\"", screen);
            Assert.Contains("texture (490,235 57x33) uixpbar1", screen);
            Assert.Contains("button (280,350 115x115) skilledric1\n", screen);
            Assert.Equal(0f, game.Get("UnityEngine.Time", "timeScale"));
            screen = game.Run("click skilledric1\nframes 1\nscreen");
            Assert.Contains("\"Press [B] to deploy a turret\"", screen);
            screen = game.Run("click btnback\nframes 2\nscreen");
            Assert.DoesNotContain("uipausebg", screen);
            Assert.Equal(1f, game.Get("UnityEngine.Time", "timeScale"));
            game.Run("click btnPause\nframes 2\nclick btnquit\nframes 2");
            Assert.Equal(7, game.Get("GameUI", "state"));
        }
    }

    [Fact]
    public void GameOverOffersContinueForCoinsOrTheShopAndTheDailyReward()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1 + "frames 300");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            dynamic ground = hero.validPos;
            Die(game);
            string screen = game.Run("frames 2\nscreen");
            Assert.Contains("uibutton btnDailyReward", screen);
            Assert.Contains("uibutton btnContinueCoins", screen);
            Assert.Contains("text continueText \"CONTINUE !\"", screen);

            // The daily reward gives 50 coins once a day.
            screen = game.Run("click btnDailyReward\nframes 1\nscreen");
            Assert.Contains("text dailyCoins \"100\"", screen);
            screen = game.Run("click btnCollectReward\nframes 2\nscreen");
            Assert.Equal(150, game.Get("GameUI", "totalCoins"));
            Assert.DoesNotContain("btnDailyReward", screen);
            Assert.Contains("uibutton btnBuyCoins", screen);

            // Continue with coins takes 50 and puts the hero back on its last ground.
            game.Run("click btnContinueCoins\nframes 2");
            Assert.Equal(100, game.Get("GameUI", "totalCoins"));
            Assert.Equal(3, game.Get("GameUI", "state"));
            Assert.Equal(hero.maxHP, hero.hp);
            Assert.Equal((float)ground.x, (float)hero.transform.position.x, 1);

            // With too few coins the continue opens the shop.
            game.Set("GameUI", "totalCoins", 20);
            game.Run("frames 200");
            Die(game);
            screen = game.Run("frames 2\nclick btnContinueCoins\nframes 2\nscreen");
            Assert.Contains("uibutton btnBuy500", screen);
            Assert.Equal(4, game.Get("GameUI", "state"));
        }
    }

    [Fact]
    public void OnTheLastStageAContinueWithHeartsLandsTheHeroOnItsRoomsFloor()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(StageTests.Unlocked + "click mapbtn11\nframes 2\nclick btnstart\nframes 400");
            Die(game);
            int lives = game.Call("GameUI", "getLivesCount");
            game.Run("click btnContinueHearts\nframes 120");
            Assert.Equal(lives - 1, game.Call("GameUI", "getLivesCount"));
            // The last stage lands the hero at y 10 in its fixed box, from where it falls to the floor.
            dynamic at = game.Call("Player", "GetMyPlayer").transform.position;
            Assert.Equal(0f, (float)at.y, 1);
            Assert.InRange((float)at.z, 36f, 44f);
        }
    }

    [Fact]
    public void TheFreeGiftCratePaysFiftyToFiftyNineCoinsEveryFourHours()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1 + "frames 300");
            Die(game);
            dynamic over = game.Call("uiGameOver", "getInstance");
            Assert.True(over.isFreeGift());
            game.Run("frames 2\nclick btnFreeGift\nframes 2\nclick btnOpenCrate\nframes 200");
            int coins = game.Get("GameUI", "totalCoins");
            Assert.InRange(coins, 150, 159);
            Assert.False(over.isFreeGift());
            game.Set("uiGameOver", "lastFreeGiftTime", (int)game.Call("Common", "getUTCTime") - 4 * 60 * 60);
            Assert.True(over.isFreeGift());
            Assert.Contains("uibutton btnContinueCoins", game.Run("screen"));
        }
    }

    [Fact]
    public void ClearingAStageShowsItsPanelUnlocksTheNextAndTheLastPlaysTheEnding()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            dynamic hero = game.Call("Player", "GetMyPlayer");
            hero.transform.position = hero.pos = game.Get("MapManager", "exitPos");
            string screen = game.Run("frames 3\nscreen");
            Assert.Contains("\"EXIT FOUND!\"", screen);
            screen = game.Run("frames 480\nscreen");
            foreach (string part in new[] { "clearTime", "clearKills", "clearCoins", "clearScore", "clearKeys \"0/" })
                Assert.Contains("text " + part, screen);
            Assert.Contains("uibutton btnDone", screen);
            Assert.Equal(2, game.Call("UnityEngine.PlayerPrefs", "GetInt", "unlockedStageID0_1"));
            screen = game.Run("click btnDone\nframes 2\nscreen");
            Assert.Contains("mapbtn2\n", screen);

        }
        // The last stage's clear plays the ending story; skip goes back to the stage choice.
        using (GameRun game = new GameRun())
        {
            string screen = game.Run(StageTests.Unlocked + "click mapbtn11\nframes 2\nclick btnstart\nframes 400\nworld");
            Assert.Contains("state GAME stage 11", screen);
            // The prophet in the last stage's only room is its boss: while it lives, no clear.
            dynamic prophet = game.Get("GameUI", "bossList")[0];
            Assert.Equal("enemyprophet", (string)prophet.name);
            dynamic hero = game.Call("Player", "GetMyPlayer");
            hero.damage = 9999f;
            prophet.onHurt(hero);
            Assert.Contains("state STAGECLEAR stage 11", game.Run("frames 2\nworld"));
            screen = game.Run("frames 490\nclick btnDone\nframes 100\nscreen");
            Assert.Contains("btnskip", screen);
            Assert.Equal("endinganim", game.Call("UnityEngine.GameObject", "Find", "story4(Clone)").GetComponent("Animation").playing);
            screen = game.Run("frames 200\nscreen");
            Assert.Contains("\"The Prophet> OK you beat me!", screen);
            screen = game.Run("click btnskip\nframes 2\nscreen");
            Assert.Contains("mapbg", screen);
        }
    }

    [Fact]
    public void TheShopShowsTheBalanceSellsThroughTheStoreAndHidesTheAdButton()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(ToStage1);
            game.Call("GameUI", "GetInstance").showShop();
            string screen = game.Run("frames 2\nscreen");
            Assert.Contains("text shopCoins \"100\"", screen);
            Assert.DoesNotContain("btnShopAd", screen);
            Assert.Equal(0f, game.Get("UnityEngine.Time", "timeScale"));
            game.Run("click btnBuy500");
            Assert.Contains("BuyProductID FAIL. Not initialized.", game.Log);
            Assert.Equal(100, game.Get("GameUI", "totalCoins"));
            screen = game.Run("click btnCloseShop\nframes 2\nscreen");
            Assert.DoesNotContain("btnBuy500", screen);
            Assert.Equal(1f, game.Get("UnityEngine.Time", "timeScale"));
        }
    }
}
