using UnityEngine;
using Xunit;

// The game's small scripts with a job of their own, run on the engine stand-in as Unity runs them.
public class EngineScriptsTests
{
    public EngineScriptsTests()
    {
        NewRun.Start();
    }

    static GameObject Scene(string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (System.Type type in components)
        {
            go.AddComponent(type);
        }
        return go;
    }

    [Fact]
    public void TriggerDisablesItsObjectsWhileSomethingIsInsideAndRestoresThemAfter()
    {
        var lamp = new GameObject("Lamp");
        GameObject zone = Scene("Zone", typeof(BoxCollider2D), typeof(DisableOnTriggerEnter));
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        zone.GetComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        zone.GetComponent<DisableOnTriggerEnter>()._objects = new[] { lamp };
        zone.SetActive(true);
        var player = new GameObject("Player", typeof(Rigidbody2D), typeof(CircleCollider2D));
        player.GetComponent<Rigidbody2D>().gravityScale = 0f;
        player.transform.position = new Vector3(5f, 0f, 0f);

        EngineHost.Step(3);
        Assert.True(lamp.activeSelf);

        player.transform.position = Vector3.zero;
        EngineHost.Step(3);
        Assert.False(lamp.activeSelf);

        player.transform.position = new Vector3(5f, 0f, 0f);
        EngineHost.Step(3);
        Assert.True(lamp.activeSelf);
    }

    [Fact]
    public void DelayedToggleFlipsItsObjectsOnceTheDelayHasPassed()
    {
        var door = new GameObject("Door");
        GameObject toggler = Scene("Toggler", typeof(ToggleObjectsOnEnableDelayed));
        var toggle = toggler.GetComponent<ToggleObjectsOnEnableDelayed>();
        toggle._gameObjects = new[] { door };
        toggle._delay = 0.5f;
        toggle._onlyToggleOnce = true;
        toggler.SetActive(true);

        EngineHost.Run(0.4f);
        Assert.True(door.activeSelf);
        EngineHost.Run(0.2f);
        Assert.False(door.activeSelf);
        Assert.False(toggle.enabled);
    }
}
