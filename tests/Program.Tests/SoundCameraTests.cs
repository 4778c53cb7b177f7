/*
 * Tests that drive the game from its start through NewRun and EngineHost and then check level
 * music, a level object's shake and sound, and the exploration camera. The constructor starts a
 * run and a game and steps one frame, so each test begins with the start's managers, player and
 * camera rig already in place. The helpers build clips and music objects, load a level through the
 * LevelTransitioner and then run engine time, and collect the sources under the music manager that
 * are currently playing. Music tests register scenes whose load callback builds that level's music
 * object.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The music manager and the camera controller, run in the start's managers and camera rig over levels loaded by the LevelTransitioner.
public class SoundCameraTests
{
    public SoundCameraTests()
    {
        NewRun.Start();
        NewRun.StartGame();
        EngineHost.Step();
    }

    /// <summary>
    /// The 120-second length is far longer than the few seconds any test runs, so a clip never ends
    /// by itself during a test.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name, length = 120f };

    // A level with its settings and its music.
    static ManagedMusic Music(string name, AudioClip clip)
    {
        new GameObject("LevelSettings", typeof(LevelSettings));
        var go = new GameObject(name);
        // The component is added while the object is inactive and is only enabled once its fields
        // are set, so its enabling code already sees the clip and the fade time.
        go.SetActive(false);
        var music = go.AddComponent<ManagedMusic>();
        music._clip = clip;
        music._fadeTime = 1f;
        go.SetActive(true);
        return music;
    }

    static void LoadLevel(string level, float seconds)
    {
        LevelTransitioner.GetInstance().CleanLoadLevel(level);
        // Callers run two seconds, which is twice the one-second fade, so fade-ins and fade-outs
        // have finished before anything is asserted.
        EngineHost.Run(seconds);
    }

    /// <summary>
    /// A source that has faded out and stopped is left out, so a single result means only one track
    /// is audible.
    /// </summary>
    static AudioSource[] Playing() => GameUtil.MusicManager.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToArray();

    [Fact]
    public void LevelChangeSwitchesToTheNewLevelsMusicAndFadesTheOldOneOut()
    {
        AudioClip meadow = Clip("Meadow"), harbour = Clip("Harbour");
        SceneManager.RegisterScene("Meadow", () => Music("MeadowMusic", meadow));
        SceneManager.RegisterScene("Harbour", () => Music("HarbourMusic", harbour));

        LoadLevel("Meadow", 2f);
        AudioSource meadowSource = Assert.Single(Playing());
        Assert.Same(meadow, meadowSource.clip);
        // Full volume after two seconds shows that the fade-in of one second has completed.
        Assert.Equal(1f, meadowSource.volume, 3);

        LoadLevel("Harbour", 2f);
        AudioSource harbourSource = Assert.Single(Playing());
        Assert.Same(harbour, harbourSource.clip);
        Assert.Equal(1f, harbourSource.volume, 3);
        // The old source must be stopped, not just silent, which is why Single above finds only
        // the new one.
        Assert.False(meadowSource.isPlaying);
    }

    [Fact]
    public void SameClipInTheNextLevelKeepsPlayingWithoutRestarting()
    {
        AudioClip theme = Clip("Theme");
        SceneManager.RegisterScene("Meadow", () => Music("MeadowMusic", theme));
        SceneManager.RegisterScene("Harbour", () => Music("HarbourMusic", theme));
        LoadLevel("Meadow", 2f);
        AudioSource source = Assert.Single(Playing());
        // The play position is recorded so the test can show the track kept advancing instead of
        // restarting at zero.
        float time = source.time;

        LoadLevel("Harbour", 2f);

        Assert.Same(source, Assert.Single(Playing()));
        Assert.True(source.time > time);
        Assert.Equal(1f, source.volume, 3);
    }

    [Fact]
    public void LatestRequestOfALayerIsHeardAndWithdrawingItFallsBackToTheEarlierOne()
    {
        AudioClip theme = Clip("Theme"), cave = Clip("Cave");
        // Both requests are made in the current scene without loading a level, and the cave one is
        // made last, so it is the one heard.
        Music("LevelMusic", theme);
        ManagedMusic caveMusic = Music("CaveMusic", cave);
        EngineHost.Run(2f);
        Assert.Same(cave, Assert.Single(Playing()).clip);

        // Deactivating the cave object withdraws its request, and after the fade the theme
        // requested earlier is heard again.
        caveMusic.gameObject.SetActive(false);
        EngineHost.Run(2f);
        Assert.Same(theme, Assert.Single(Playing()).clip);
    }

    // A level object as the level enables it: its screen shake and a sound of its bundle, played over the camera rig's listener.
    [Fact]
    public void LevelObjectShakesTheScreenAndPlaysItsSoundWithoutAnError()
    {
        var errors = new List<string>();
        // Only errors and exceptions are collected, and the handler is removed before the final
        // assert.
        System.Action<string, LogType> onLogged = (message, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                errors.Add(message);
            }
        };
        EngineHost.Logged += onLogged;
        var rockfall = new GameObject("Rockfall");
        rockfall.SetActive(false);
        var audio = rockfall.AddComponent<AudioManager>();
        Program.LinkAssets(audio);
        // The sound is added to the bundle after LinkAssets and before the object is enabled.
        audio._soundBundle.soundsList.Add(new AudioSound { name = "Rumble", clips = { Clip("Rumble") } });
        var shake = rockfall.AddComponent<ScreenShake>();
        rockfall.SetActive(true);
        audio.PlaySound("Rumble");
        EngineHost.Step(2);

        Assert.NotEqual(Vector2.zero, shake.screenshakeDisplacement);
        Assert.True(Assert.Single(rockfall.GetComponentsInChildren<AudioSource>()).isPlaying);
        // 1.2 seconds after the two frames, the shake has ended and the displacement is back at
        // zero.
        EngineHost.Run(1.2f);
        Assert.Equal(Vector2.zero, shake.screenshakeDisplacement);
        EngineHost.Logged -= onLogged;
        Assert.Empty(errors);
    }

    [Fact]
    public void CameraFollowsThePlayerRunningThroughTheLevel()
    {
        Transform player = GameUtil.PlayerObject.transform;
        // Player 0 holds right for 1.5 seconds, then lets go, and three more seconds let the
        // camera settle on the player to one decimal.
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 1f);
        EngineHost.Run(1.5f);
        ReInput.Host.SetAxis(0, (int)InputType.HORIZONTAL, 0f);
        EngineHost.Run(3f);

        Vector3 camera = GameUtil.ExplorationCamera.transform.position;
        Assert.True(player.position.x > 5f);
        Assert.Equal(player.position.x, camera.x, 1);
        Assert.Equal(player.position.y, camera.y, 1);
    }

    [Fact]
    public void PlayerRunningFasterThanTheCameraFollowsIsKeptOnScreenWhileForced()
    {
        Transform player = GameUtil.PlayerObject.transform;
        var controller = Object.FindObjectOfType<CameraController>();

        for (int frame = 0; frame < 30; frame++)
        {
            // 3 units per frame moves the player far faster than the camera follows, so only
            // forcing keeps the player in view.
            player.position += new Vector3(3f, 0f, 0f);
            EngineHost.Step();
            Assert.True(controller.IsObjectInCamera(player, false));
        }

        controller.forcePlayerInCamera = false;
        // After 30 more frames the player is 90 units further on, beyond what the camera reaches
        // without forcing.
        for (int frame = 0; frame < 30; frame++)
        {
            player.position += new Vector3(3f, 0f, 0f);
            EngineHost.Step();
        }
        Assert.False(controller.IsObjectInCamera(player, false));
    }
}
