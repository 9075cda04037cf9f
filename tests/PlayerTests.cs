using UnityEngine;
using Xunit;

public class PlayerTests
{
    [Fact]
    public void BootShowsTheLobbyAndSinglePlayerReachesTheSelector()
    {
        Player.Boot();
        Play.Run("3");
        Assert.NotNull(Play.Find("Controls"));
        Play.Run("1 dig", "20");
        Assert.Equal("game", Engine.ActiveScene.name);
        Assert.NotNull(Play.Find("CharacterSelector(Clone)"));
    }
}
