/*
 * Generates the valley of the second landscape. It then checks the sector count, each sector's
 * child objects, LOD groups and obstacles, and the terrain grid size, and confirms that rebuilding
 * the continuation keeps the same sector count.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RiverStrike.Tests {
public class EnvironmentTests : SceneTest
{
    [Fact]
    public void GenerateBuildsTheWholeValley()
    {
        Start();
        var environment = Game.landscapes[1].GetComponent<RiverEnvironment>();
        environment.Generate();
        var sectors = environment.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("Valley sector ")).ToArray();
        Assert.Equal(17, sectors.Length);
        // Three of the 17 sectors sit under the portrait horizon continuation object.
        Assert.Equal(3, environment.transform.Find("Portrait horizon continuation").GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("Valley sector ")));
        foreach (var sector in sectors)
        {
            Assert.NotNull(sector.Find("Sculpted valley"));
            Assert.NotNull(sector.Find("Living river"));
            Assert.NotNull(sector.Find("Broken foam ripples"));
            Assert.NotEmpty(sector.GetComponentsInChildren<LODGroup>(true));
            Assert.True(sector.GetComponent<RiverFlightObstacles>().Count > 0);
        }
        // The valley mesh is a 131 by 71 vertex grid, 9301 vertices.
        Assert.Equal(131 * 71, sectors[0].Find("Sculpted valley").GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        environment.GenerateContinuation();
        // The count is still 17 after GenerateContinuation, so the continuation sectors are
        // replaced rather than added to.
        Assert.Equal(17, environment.GetComponentsInChildren<Transform>(true).Count(t => t.name.StartsWith("Valley sector ")));
    }
}
}
