using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FrameworkTests : EngineRun
{
    // A scene that runs the game's 2D touch dispatch each frame, as TitleScene does with its MainTouch target.
    class TouchScene : LocalScene
    {
        protected override void OnPlayerUpdate() { base.OnPlayerUpdate(); TouchProcess2D("MainTouch"); }
    }

    [Fact]
    public void TapOnColliderReachesRegisteredTouchProc()
    {
        var cam = MainCamera();
        new GameObject("scene").AddComponent<TouchScene>();
        var button = new GameObject("button");
        button.transform.position = new Vector3(1, 2, 0);
        button.AddComponent<BoxCollider2D>();
        var events = new List<TouchProcessEvent>();
        button.AddComponent<LocalMono>().RegisterTouchProc("MainTouch", (e, finger) => events.Add(e));

        Input.Tap(cam.WorldToScreenPoint(new Vector3(-2, -3, 0)));
        Frames.Step(3);
        Assert.Empty(events);

        Input.Tap(cam.WorldToScreenPoint(button.transform.position));
        Frames.Step(3);
        Assert.Equal(new[] { TouchProcessEvent.Down, TouchProcessEvent.Up }, events);
    }

    [Fact]
    public void PoolHandsOutReleasedObjectAgain()
    {
        var scene = new GameObject("scene").AddComponent<LocalScene>();
        var pool = scene.GetComponent<LocalUnityGameObjectPool>();
        var prefab = new GameObject("effect");
        prefab.AddComponent<LocalMonoPooled>();
        int id = pool.RegisterPrefav(prefab);
        scene.ObjectPool = pool;

        var first = scene.InstantiatePooledGameObject<LocalMonoPooled>(id, o => { });
        var other = scene.InstantiatePooledGameObject<LocalMonoPooled>(id, o => { });
        Assert.NotSame(first, other);

        first.ReleaseOnLastUpdate();
        Frames.Step();
        Assert.False(first.gameObject.activeSelf);

        var again = scene.InstantiatePooledGameObject<LocalMonoPooled>(id, o => { });
        Assert.Same(first, again);
        Assert.True(again.gameObject.activeSelf);
    }

    [Fact]
    public void DroppedCoinBouncesToRestOnTheGround()
    {
        // the motion DunCoinScript and Treasure give a drop: it falls, bounces lower each time and stops on the ground
        var coin = new ReboundGravity2DNumber(0.5f, 40f);
        bool stopped = false;
        coin.OnMoveStoped = () => stopped = true;
        coin.SetParameters(new Vector3(0, 200, 0), new Vector3(3, 10, 0));
        int frames = 0;
        for (; coin.IsMoving && frames < 1000; frames++) coin.OnFrame();
        Assert.True(stopped);
        Assert.Equal(40f, coin.CurrentValue.y);
        Assert.True(coin.CurrentValue.x > 0);
        Assert.True(frames > 20);
    }
}

