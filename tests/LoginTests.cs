using UnityEngine;
using Xunit;
using static Harness;

public class LoginTests
{
    [Fact]
    public void L1_StartShowsLoginModeAfterIntroAndCheatOpensCanvas()
    {
        Start();
        Assert.Contains("ScreenLoginMode", Show());
        Assert.StartsWith("error", Engine.Command("click ScreenLoginMode.OnClickLoginEmail"));
        Engine.Wait(3.5f);
        for (int i = 0; i < 11; i++) Do("click Cheat.OnClickCheat");
        Engine.Wait(0.1f);
        Assert.Contains("CanvasCheat", Show());
        Do("click ScreenLoginMode.OnClickLoginEmail");
        AssertShows("ScreenLogin ");
    }
}
