/*
 * xUnit tests for the level's pieces and the share button, run through GameTest's Run commands.
 * They check the results through found components, activeSelf flags, logged lines and game time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The level's pieces, in the level that a joined room loads, and the share button.</summary>
public class LevelTests : GameTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every LevelTests test starts inside a joined
    /// random room, with one second of game time before the join and one after.
    /// </summary>
    public LevelTests()
    {
        Run("wait 1", "NetworkManager.JoinRandomGame", "wait 1");
    }

    [Fact]
    public void SafeAreaLineScalesTheRingAndKeepsItsLineSteady()
    {
        LineRenderer line = Find<LineRenderer>("SafeZoneLine");
        Run("SafeZone.SetRadius 8");
        // At radius 8 the ring's scale grows, but the line width stays 0.1 and the texture scale
        // 1, so the drawn line keeps its look.
        Assert.Equal(8, line.transform.lossyScale.x);
        Assert.Equal(0.1f, line.startWidth, 5);
        Assert.Equal(0.1f, line.endWidth, 5);
        Assert.Equal(1, line.sharedMaterial.GetTextureScale("_MainTex").x);
        Run("SafeZone.SetRadius 0");
        Assert.Equal(0, line.transform.lossyScale.x);
    }

    [Fact]
    public void SetRenderQueueSetsEveryMaterialOfItsRendererOnly()
    {
        Renderer building = Find<Renderer>("Building");
        // Renderer.materials hands back the renderer's own copies, which are set to queue 3000,
        // while the shared materials stay at 2000, so no other renderer using them changes.
        Assert.All(building.materials, m => Assert.Equal(3000, m.renderQueue));
        Assert.All(building.sharedMaterials, m => Assert.Equal(2000, m.renderQueue));
    }

    [Fact]
    public void RoofSelectDisablesEveryColliderUnderIt()
    {
        Assert.All(GameObject.Find("RoofSelect").GetComponentsInChildren<Collider>(), c => Assert.False(c.enabled));
        Assert.True(Find<Collider>("RoofPanel1").enabled);
    }

    [Fact]
    public void RoofHidesWhileTheLocalPlayerIsUnderIt()
    {
        Assert.Contains("Adding RoofPanel1", Log);
        Assert.Equal(1, Count(Log, "Adding RoofPanel1"));
        Assert.Contains("Found 2 roof panels", Log);
        GameObject[] panels = { GameObject.Find("RoofPanel1"), GameObject.Find("RoofPanel2") };

        // Only the player's body hides the panels, and an enemy leaving does not show them again.
        // After two exits in a row, one more entry must still hide them.
        Run("Roof.OnTriggerEnter EnemyBody");
        Assert.All(panels, p => Assert.True(p.activeSelf));
        Run("Roof.OnTriggerEnter PlayerBody");
        Assert.All(panels, p => Assert.False(p.activeSelf));
        Assert.True(Shown("FarRoof"));
        Run("Roof.OnTriggerExit EnemyBody");
        Assert.All(panels, p => Assert.False(p.activeSelf));
        Run("Roof.OnTriggerExit PlayerBody", "Roof.OnTriggerExit PlayerBody");
        Assert.All(panels, p => Assert.True(p.activeSelf));
        Run("Roof.OnTriggerEnter PlayerBody");
        Assert.All(panels, p => Assert.False(p.activeSelf));
    }
}

/// <summary>
/// Uses the level-free GameTest base, with no room joined before the test.
/// </summary>
public class ShareButtonTests : GameTest
{
    [Fact]
    public void ShareIsOnForFiveSecondsOfGameTime()
    {
        Run("Share.Share");
        Assert.True(ShareButton.isSharing);
        // At 4.9 s of game time sharing is still on, and 0.2 s more ends it, which brackets the
        // five-second limit.
        Run("wait 4.9");
        Assert.True(ShareButton.isSharing);
        Run("wait 0.2");
        Assert.False(ShareButton.isSharing);
    }
}
