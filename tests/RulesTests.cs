// Static rules of the game's own code that need no scene.
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact]
    public void MaxXPGrowsByFiveHundredEachLevel()
    {
        Assert.Equal(300, GameUI.getMaxXP(1));
        Assert.Equal(800, GameUI.getMaxXP(2));
        Assert.Equal(3800, GameUI.getMaxXP(8));
    }

    [Fact]
    public void TurnToStepsTheShortWayAndSnapsWhenClose()
    {
        // A small difference snaps to the target.
        Assert.Equal(1.0f, Common.turnTo(0.95f, 1.0f, 0.1f), 4);
        // Turning from 0.1 to 6.2 goes backwards across 0.
        Assert.Equal(-0.1f, Common.turnTo(0.1f, 6.2f, 0.2f), 4);
        // A plain step forward.
        Assert.Equal(1.2f, Common.turnTo(1.0f, 2.0f, 0.2f), 4);
    }

    [Fact]
    public void MapPayloadEncryptionRoundTrips()
    {
        string text = "[{\"cmd\":\"mapData_save\",\"mapKey\":\"k1\",\"mapData\":\"room1_3;room1_4\"}]";
        string sealedText = LanrazoComm.Encrypt(text);
        Assert.NotEqual(text, sealedText);
        Assert.Equal(text, LanrazoComm.Decrypt(sealedText));
    }

    [Fact]
    public void LayerMasksIncludeOrExcludeTheNamedLayers()
    {
        int enemyAndPlayer = k.Layers.onlyIncluding(k.Layers.ENEMY, k.Layers.PLAYER);
        Assert.Equal((1 << 8) | (1 << 9), enemyAndPlayer);
        Assert.Equal(~enemyAndPlayer, k.Layers.everythingBut(k.Layers.ENEMY, k.Layers.PLAYER));
        Assert.Equal(0, k.Scenes.nextSceneIndex());
    }
}
