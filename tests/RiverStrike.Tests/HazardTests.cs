using System.Linq;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class HazardTests : SceneTest
{
    [Fact]
    public void ShoreCueReturnAssistCrashesRespawnShieldAndGameOver()
    {
        Start();
        Press(KeyCode.Return);
        StandIn.Hold(KeyCode.D);
        Frames(200, () => Game.ShoreNotice != "");
        Frames(6);
        StandIn.Release(KeyCode.D);
        Assert.StartsWith("ALÇAK UÇUŞ · NEHRE DÖN", Game.ShoreNotice);
        Frames(1);
        Assert.Contains("NEHRE DÖN", Screen);
        Frames(150, () => Game.ReturningToRiver);
        Assert.Equal("ROTAYA DÖNÜŞ DESTEĞİ", Game.ShoreNotice);
        Frames(150, () => Game.ShoreNotice == "");
        Assert.True(RiverRoute.Safe(Game.Player.position.x, Game.Distance, 0f));
        Assert.Equal(3, Game.Lives);

        StandIn.Hold(KeyCode.D);
        Frames(300, () => Game.Lives < 3);
        StandIn.Release(KeyCode.D);
        Assert.Equal("Yüksek araziye çarptın", Game.Notice);
        Frames(60);
        Assert.True(Game.Protected);
        Assert.Contains("KORUMA AKTİF", Screen);
        Frames(300, () => !Game.Protected);

        var boat = Targets("Patrol boat").Where(t => t.gameObject.activeSelf && t.position.z > Game.Distance + 40).OrderBy(t => t.position.z).First();
        Assert.True(Hunt(boat, () => Game.Lives < 2, false));
        Assert.Equal("Tekneye çarptın", Game.Notice);
        Assert.False(boat);
        Frames(400, () => !Game.IsCrashing && !Game.Protected);

        // The bridge tank's first shell brings the span down on desktop, so the approach starts
        // 10 short of the intact bridge, from a restored flight (no jump shield).
        var snapshot = Game.CaptureFlight();
        snapshot.position = RiverRoute.Point(Game.Mission.Bridge - 10f);
        snapshot.route = snapshot.position.z - snapshot.offset;
        Assert.True(Game.RestoreFlight(snapshot));
        Frames(60, () => Game.Lives < 1);
        Assert.Equal("Köprü sağlam — yeniden yaklaş", Game.Notice);
        Frames(60);
        Assert.Equal(FlightState.Lost, Game.State);
        foreach (var text in new[] { "UÇUŞ SONA ERDİ", "Köprü sağlam", "TEKRAR UÇ", "GÖREV SEÇİMİ", "AYARLAR" }) Assert.Contains(text, Screen);
        Click("TEKRAR UÇ");
        Assert.Equal(FlightState.Flying, Game.State);
        Assert.Equal(3, Game.Lives);
    }

    /// <summary>Each hazard costs an airframe with its own notice: a flight restored at the given
    /// level, distance and x flies on, steering right for the given frames, slowing when asked. An x
    /// over land is moved to safe water with a short shield, as RestoreFlight does.</summary>
    [Theory]
    [InlineData(1, 382f, 15.03f, 0, false, "Ada kayalığına çarptın")]
    [InlineData(41, 300f, 60f, 0, false, "Yüksek ağaca çarptın")]
    [InlineData(1, 640f, 8.12f, 40, false, "Yüksek engele çarptın")]
    [InlineData(1, 660f, -20.87f, 0, false, "Tank topu patlaması")]
    [InlineData(1, 141f, -5.92f, 0, true, "Düşman ateşi")]
    public void EachHazardHasItsOwnNotice(int level, float z, float x, int steer, bool slow, string notice)
    {
        Start();
        Assert.True(Game.StartDeveloperLevel(level));
        var snapshot = Game.CaptureFlight();
        snapshot.position = new Vector3(x, 7f, z);
        snapshot.route = z - snapshot.offset;
        Assert.True(Game.RestoreFlight(snapshot));
        if (slow) StandIn.Hold(KeyCode.S);
        StandIn.Hold(KeyCode.D);
        Frames(steer);
        StandIn.Release(KeyCode.D);
        Frames(400, () => Game.Lives < 3);
        Assert.Equal(2, Game.Lives);
        Assert.Equal(notice, Game.Notice);
    }
}
}
