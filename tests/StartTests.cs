using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void DownScalingDividesTheScreenResolution() => Isolated.Run(static () =>
    {
        var config = ScriptableObject.CreateInstance<GameConfig>();
        config.resolutionDownScaling = GameConfig.DownScalingType.ByOneAndAHalf;
        config.Initialize();
        Assert.Equal((720, 1280), (Screen.width, Screen.height));
        Assert.False(Debug.unityLogger.logEnabled);
    });
}
