/*
 * Checks the observer notification center. A post reaches observers registered with a parameter
 * callback, in the order the arguments were posted, and observers registered with a parameterless
 * callback. It reaches an observer only until that observer is removed or its GameObject is
 * destroyed. Each test first resets the engine host to a shared temp folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CoreTests
{
    public CoreTests()
    {
        EngineHost.Reset(Path.Combine(Path.GetTempPath(), "core-tests"));
    }

    [Fact]
    public void NotificationsReachParamsAndActionObserversUntilRemoved()
    {
        var center = ObserverNotificationCenter.Instance;
        object paramsObserver = new object(), actionObserver = new object(), removed = new object();
        var received = new List<object[]>();
        int actions = 0, removedCalls = 0;
        center.AddObserver(paramsObserver, "CoreTest", args => received.Add(args));
        center.AddObserver(actionObserver, "CoreTest", () => actions++);
        center.AddObserver(removed, "CoreTest", () => removedCalls++);
        center.RemoveObserver(removed, "CoreTest");

        center.PostNotify("CoreTest", 1.5f, "text");

        Assert.Single(received);
        Assert.Equal(new object[] { 1.5f, "text" }, received[0]);
        Assert.Equal(1, actions);
        Assert.Equal(0, removedCalls);
        // The center is a shared singleton, so these observers are removed here; otherwise later
        // posts of the same name would still call them.
        center.RemoveObserver(paramsObserver, "CoreTest");
        center.RemoveObserver(actionObserver, "CoreTest");
    }

    [Fact]
    public void NotificationsDropDestroyedObservers()
    {
        var go = new GameObject("observer");
        var component = go.AddComponent<WaitController>();
        int calls = 0;
        ObserverNotificationCenter.Instance.AddObserver(component, "CoreTestDestroyed", () => calls++);
        UnityEngine.Object.Destroy(go);
        // Destroy only takes effect once a frame has run. Without this frame the observer would
        // still be alive when the notification is posted.
        EngineHost.RunFrames(1);

        ObserverNotificationCenter.Instance.PostNotify("CoreTestDestroyed");

        Assert.Equal(0, calls);
    }
}
