// The controller, the multiplayer plumbing and the small parts, run from the start through example/.
using System;
using Xunit;

public class PartsTests
{
    [Fact]
    public void AControllerWalksTheMenusIntoAStageMovesShootsAndPauses()
    {
        using (GameRun game = new GameRun())
        {
            // The pointer starts on the first button; UP wraps it to start.
            string screen = game.Run("frames 30\npad UP 1\nframes 1\nscreen");
            Assert.Contains("texture (600,498 70x70) pointer", screen);
            game.Run("pad BtnA 1\nframes 5");
            Assert.Equal(8, game.Get("GameUI", "state"));
            // On the hero select BtnA presses play, with the pointer moved off back.
            game.Run("pad UP 1\npad BtnA 1\nframes 5");
            Assert.Equal(9, game.Get("GameUI", "state"));
            string world = game.Run("pad BtnA 1\nframes 400\nworld");
            Assert.Contains("state GAME stage 1", world);

            dynamic hero = game.Call("Player", "GetMyPlayer");
            game.Run("pad Horizontal 1 60");
            Assert.True(hero.pos.x > 3f, "the stick moves the hero");
            Assert.Contains("weapon24", game.Run("pad BtnA 20\nworld"));
            Assert.Contains("uipausebg", game.Run("pad PAUSE 1\nframes 1\nscreen"));
            Assert.DoesNotContain("uipausebg", game.Run("pad PAUSE 1\nframes 1\nscreen"));
        }
    }

    [Fact]
    public void TheLobbyJoinsARoomSeatsThePlayerAndItsMessagesArriveLocally()
    {
        using (GameRun game = new GameRun())
        {
            game.Run("frames 30\nclick btnstart\nframes 3");
            dynamic lobby = game.Call("PhotonMenu", "getInstance");
            Assert.Equal(0, lobby.playerList.Count);
            // Nothing in the game enters multiplayer; the test does, and play then goes to the lobby.
            game.Set("GameUI", "isMulti", true);
            game.Run("click uiSelectPlay\nframes 3");
            Assert.Equal(9, game.Get("GameUI", "state"));
            Assert.Equal(1, lobby.playerList.Count);
            Assert.Equal(0, lobby.mySeatID());
            Assert.True(game.Get("PhotonNetwork", "connected"));

            // Common's send/receive pairs deliver to this player through its view.
            dynamic common = game.Call("Common", "GetInstance");
            common.sendGotKey("ai_4_20", 2);
            Assert.Equal(2, game.Get("GameUI", "keyCount"));
            common.sendScore();
            common.sendChooseMap(1, 42);
            Assert.Equal(1, game.Get("GameUI", "mapID"));
            Assert.Equal(5, game.Get("GameUI", "state"));
            game.Run("frames 120");
            dynamic hero = game.Call("Player", "GetMyPlayer");
            game.Set("GameUI", "myPetID1", 1);
            common.sendUpdatePlayer();
            Assert.Equal(1, (int)hero.petType1);
            // An update for a player not spawned here yet is dropped.
            GameRun.Send(common, "receiveUpdatePlayer", "p9", 21, 1, 0, 0, 0);
            // A joiner spawns the players of the host's status; a name may hold an underscore, the list may be empty.
            game.Set("Common", "hasGameStatus", false);
            GameRun.Send(common, "receiveGameStatus", 1, 42, "", "", "", "p9_Sir_Lance_3", hero.pos);
            dynamic other = game.Call("MapManager", "GetInstance").objectMap["p9"];
            Assert.Equal("Sir_Lance", (string)other.nickName);
            Assert.Equal(3, (int)other.skinID);
            game.Set("Common", "hasGameStatus", false);
            GameRun.Send(common, "receiveGameStatus", 1, 42, "", "", "", "", hero.pos);
            // The host's clear of the last map plays the ending and chooses no next map.
            game.Set("GameUI", "mapID", 11);
            game.Call("GameUI", "GetInstance").onDoneClearStage();
            Assert.Equal(15, game.Get("GameUI", "state"));

            lobby.Disconnect();
            Assert.Equal(0, lobby.playerList.Count);
            Assert.False(game.Get("PhotonNetwork", "connected"));
        }
    }

    [Fact]
    public void TheDialogBoxShowsAMessageAndCloses()
    {
        using (GameRun game = new GameRun())
        {
            game.Run("frames 2");
            dynamic box = game.Call("GameUI", "GetInstance").uiDialogBox.GetComponent("uiDialogBox");
            box.setMessage("Stage saved");
            box.show();
            string screen = game.Run("frames 1\nscreen");
            Assert.Contains("text dialogMessage \"Stage saved\"", screen);
            Assert.DoesNotContain("dialogMessage", game.Run("click btnDialogClose\nscreen"));
        }
    }

    [Fact]
    public void TheHerosDeathShakesTheCameraThenItSettles()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(DungeonTests.ToStage1);
            dynamic camera = game.Call("UnityEngine.GameObject", "Find", "Main Camera").transform;
            dynamic rest = camera.localPosition;
            dynamic hero = game.Call("Player", "GetMyPlayer");
            PlayTests.Kill(game);
            game.Run("frames 10");
            Assert.NotEqual((float)rest.x, (float)camera.localPosition.x);
            game.Run("frames 120");
            Assert.Equal((float)rest.x, (float)camera.localPosition.x, 3);
            Assert.Equal((float)rest.y, (float)camera.localPosition.y, 3);
        }
    }

    [Fact]
    public void RoomPartsTurnCarryFollowAndTheGreenArrowBobsAndGoes()
    {
        using (GameRun game = new GameRun())
        {
            game.Run(DungeonTests.ToStage1);
            dynamic wall = game.Call("UnityEngine.GameObject", "Find", "movingwall").transform;
            dynamic platform = game.Call("UnityEngine.GameObject", "Find", "platform").transform;
            float turned = wall.eulerAngles.y;
            for (int i = 0; i < 22 && Math.Abs(wall.eulerAngles.y - turned) < 1f; i++) game.Run("frames 60");
            Assert.True(Math.Abs(wall.eulerAngles.y - turned) >= 1f, "the wall turns");

            // Standing on the platform, the hero is carried with it.
            dynamic hero = game.Call("Player", "GetMyPlayer");
            hero.transform.position = hero.pos = platform.position + platform.forward * 1f;
            game.Run("frames 2");
            Assert.Equal("platform", (string)hero.transform.parent.name);

            // The knight's flail leaves its owner and follows it.
            dynamic knight = PlayTests.Spawn(game, 5, 6, 6);
            game.Run("frames 3");
            dynamic flail = game.Call("UnityEngine.GameObject", "Find", "flail");
            Assert.Equal("MAP", (string)flail.transform.parent.name);
            knight.transform.position = knight.transform.position + platform.forward * 2f;
            game.Run("frames 3");
            Assert.Equal((float)knight.transform.position.z, (float)flail.transform.position.z, 3);

            // The green arrow bobs along its facing and removes itself after nine seconds.
            dynamic arrow = game.Call("UnityEngine.Object", "Instantiate", game.Call("MapManager", "GetInstance").spawnList[14], hero.transform.position, game.Get("UnityEngine.Quaternion", "identity"));
            game.Run("frames 10");
            float z = arrow.transform.position.z;
            game.Run("frames 7");
            Assert.NotEqual(z, (float)arrow.transform.position.z);
            for (int i = 0; i < 6; i++)
            {
                hero.hp = hero.maxHP; // the hero outlives the wait, so the game's frame count runs on
                game.Run("frames 90");
            }
            Assert.Null(game.Call("UnityEngine.GameObject", "Find", "arrowgreen(Clone)"));
        }
    }
}
