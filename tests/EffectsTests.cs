using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Evrivo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Harness;
using Object = UnityEngine.Object;

public class EffectsTests : IDisposable
{
    public void Dispose() => GameServer.MatchSeconds = 60;

    [Fact]
    public void A2_DiscoveryHandsEachBroadcastToEveryHandler()
    {
        Start(servers: false);
        var discovery = Object.FindObjectOfType<CustomNetworkDiscovery>();
        var got = new List<string>();
        discovery.RegisterHandler((from, data) => got.Add("1 " + data));
        discovery.RegisterHandler((from, data) => got.Add("2 " + data + " " + from));
        Do("click CustomNetworkDiscovery.Initialize", "click CustomNetworkDiscovery.StartAsClient");
        using var udp = new UdpClient { EnableBroadcast = true };
        var msg = Encoding.UTF8.GetBytes("Sala7");
        udp.Send(msg, msg.Length, new IPEndPoint(IPAddress.Loopback, discovery.broadcastPort));
        // The pool task that receives it may be slow on a busy machine: frames run until both handlers have it.
        for (int i = 0; i < 50 && got.Count < 2; i++) Engine.Wait(0.1f);
        Assert.Equal(new[] { "1 Sala7", "2 Sala7 127.0.0.1" }, got);
        // A broadcast on the LAN, sent again while none arrives (UDP may drop it), as the discovery server does.
        msg = Encoding.UTF8.GetBytes("Sala8");
        for (int i = 0; i < 10 && got.Count < 4; i++)
        {
            udp.Send(msg, msg.Length, new IPEndPoint(IPAddress.Broadcast, discovery.broadcastPort));
            Engine.Wait(0.2f);
        }
        Assert.Equal("1 Sala8", got[2]);
        Assert.StartsWith("2 Sala8 ", got[3]);
    }

    [Fact]
    public void A3_EffectsComputeAsTheScenesHoldThem()
    {
        using var bot = EndGameTests.Match("TESTER01", "TEST_PASSWORD_1", true, seconds: 20);
        // The level's sphere is turned inside out.
        var mesh = Object.FindObjectOfType<GameManager>().modelLevel3d.GetComponentInChildren<SkinnedMeshRenderer>(true).sharedMesh;
        Assert.Equal(Vector3.forward, mesh.normals[0]);
        Assert.Equal(new[] { 1, 0, 2 }, mesh.triangles);
        // The video image fits the hero's aspect, published when the match starts.
        var video = Object.FindObjectOfType<ScaleToAspect>().rect;
        Assert.Equal(new Vector2(1920f, 1080f), video.sizeDelta);
        Do("click ScaleToAspect.Scale 1.5");
        Assert.Equal(new Vector2(1920f, 2880f), video.sizeDelta);
        // The arms follow the camera; a shot straight down reaches the floor: that arm is reset; the longest reach is kept.
        Do("gyro 0 90 0");
        Engine.Wait(0.5f);
        Assert.Equal(Camera.main.transform.rotation, Object.FindObjectOfType<ArmRoot>().transform.rotation);
        Do("gyro 0 0 0");
        Engine.Wait(0.5f);
        var measure = Object.FindObjectOfType<MaxDistMeasure>();
        Assert.InRange(measure.maxDistance, 0.9f, 1.1f);
        var arms = Object.FindObjectOfType<GameManager>().armsController[0].arms;
        Do("tap 540 960");
        bot.Until(() => arms.Any(a => a.animator.GetCurrentAnimatorStateInfo(0).IsName("Return")), 2f);
        Assert.True(measure.maxDistance > 5f);
        // The alert ring: alternating colours, shown and hidden.
        var alert = Object.FindObjectOfType<CircleAlphaAlert>();
        Do("click CircleAlphaAlert.SetColors", "click CircleAlphaAlert.Show");
        Assert.Equal(10, alert.fuses.Count);
        for (int i = 0; i < 10; i++) Assert.Equal((Color)(i % 2 == 0 ? alert.evenColor : alert.oddColor), alert.fuses[i].color);
        Engine.Wait(1f);
        Assert.Equal(Vector3.one, alert.transform.localScale);
        Do("click CircleAlphaAlert.Hide");
        Engine.Wait(1f);
        Assert.Equal(Vector3.zero, alert.transform.localScale);
        // Sound off in the settings is applied to the mixer when the game starts again.
        var mixer = Object.FindObjectOfType<AudioManager>().audioMixer;
        Assert.True(mixer.GetFloat("volumeSFX", out var volume) && volume == 0f);
        Do("click GameManager.OnClickSettings", "click ScreenSettingsGame.OnClickSfx");
        mixer.SetFloat("volumeSFX", 0f);
        Engine.Reset();
        SceneManager.LoadScene("Login");
        Engine.Wait(0.2f);
        Assert.True(Object.FindObjectOfType<AudioManager>().audioMixer.GetFloat("volumeSFX", out volume) && volume == -80f);
    }
}
