/*
 * The race scene and its effects, played through the start: countdown, gauges, spectator cameras,
 * the slow-motion zone, and the small scripts that each do what their header says.
 */
using UnityEngine;
using Xunit;

public class RaceTests : GameTest
{
    /// <summary>
    /// Each test starts in the race, level 2, on the fresh Player made by the GameTest constructor.
    /// </summary>
    public RaceTests()
    {
        Play(2);
    }

    [Fact]
    public void CountdownGaugesAndSpectatorCameras()
    {
        Assert.False(Find("Countdown").activeSelf);
        // The countdown stays hidden until G is pressed, and then its own camera shows with it.
        p.Do("key G");
        Assert.True(Find("Countdown").activeSelf);
        Assert.True(Find("CountdownCamera").activeSelf);

        // At rest the speed label reads 0, the gauge fill is green and no smoke shows.
        Assert.Equal("0", Text("SpeedLabel"));
        Assert.Equal(Color.green, Get<UnityEngine.UI.Image>("Fill").color);
        Assert.False(Find("Smoke").activeSelf);

        // C moves the view from spectator camera 1 to camera 2.
        p.Do("key C");
        Assert.False(Find("SpecCam 1").activeSelf);
        Assert.True(Find("SpecCam 2").activeSelf);
    }

    [Fact]
    public void SlowMotionZoneSlowsTimeUntilLeftOrT()
    {
        // Putting the car at z 20 places it inside the slow-motion zone, which halves timeScale
        // and sets the physics step to 0.01, compared to 5 decimals.
        p.Do("put PlayerVehicle 0 0 20");
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);
        Assert.True(Find("Firework 1").activeSelf);

        // At z 0 the car is outside the zone again, so time is back to normal speed.
        p.Do("put PlayerVehicle 0 0 0");
        Assert.Equal(1f, Time.timeScale);

        p.Do("put PlayerVehicle 0 0 20");
        p.Do("key T");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void RotatorsLookAtAndAnimatorKeys()
    {
        float yaw = Find("Windmill").transform.eulerAngles.y;
        p.Wait(0.5f);
        // The windmill turns 45 degrees in 0.5 s. The modulo handles wrapping: a start yaw of 340
        // should read 25.
        Assert.Equal((yaw + 45f) % 360f, Find("Windmill").transform.eulerAngles.y, 1);

        p.Do("key J");
        Assert.Equal(90f, Find("Turntable").transform.eulerAngles.y, 1);

        p.Do("key M");
        Assert.True(Get<Animator>("Mechanic").GetCurrentAnimatorStateInfo(0).IsName("walk"));

        Transform cam = Find("SpecCam 1").transform;
        Vector3 toCar = (Find("PlayerVehicle").transform.position - cam.position).normalized;
        // A dot product above 0.999 allows the camera to point up to about 2.6 degrees away from
        // the car.
        Assert.True(Vector3.Dot(cam.forward, toCar) > 0.999f);
    }

    [Fact]
    public void TimedEffectsRunOnTheirTimers()
    {
        p.Do("click Btn_Banner");
        Assert.True(Find("Banner").activeSelf);
        p.Wait(3.5f);
        // The banner shown by the button has hidden itself by 3.5 s.
        Assert.False(Find("Banner").activeSelf);

        Assert.NotEqual(1f, Get<Light>("BlueLight").intensity);
        Assert.NotEqual(1f, Get<Light>("RedLight").intensity);
        p.Wait(2);
        // After 2 s the flicker component has removed itself from the blue light.
        Assert.Null(Get<BlueLightFlicker>("BlueLight"));
    }
}
