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
}
}
