/*
 * Tests the singleton bases against a stepped engine loop: a global one made on first use keeps
 * one instance across a scene load, a scene one ends with its scene, and the dispatcher runs
 * another thread's work only on a step.
 */
using System.Threading;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class UtilTests
{
	public UtilTests()
	{
		// xUnit makes a new instance for each test, so the loop resets before each one, as every
		// test's first assert expects no instance yet.
		EngineLoop.Reset();
	}

	private class TestSceneController : SceneSingleton<TestSceneController>
	{
	}

	[Fact]
	public void GlobalSingletonIsMadeOnFirstUseAndOutlivesASceneLoadAsTheOnlyOne()
	{
		Assert.False(CollectionSceneParameters.IsInstantiated);
		CollectionSceneParameters.Instance.Mode = CollectionSceneParameters.CollectionMode.ArtCollection;
		CollectionSceneParameters first = CollectionSceneParameters.Instance;

		SceneManager.LoadScene("Collection");
		var copyInNewScene = new GameObject("Copy").AddComponent<CollectionSceneParameters>();
		EngineLoop.Step();
		// Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
		// see.
		Assert.True(copyInNewScene == null);
		Assert.Same(first, CollectionSceneParameters.Instance);
		Assert.Equal(CollectionSceneParameters.CollectionMode.ArtCollection, first.Mode);

		// MainThreadDispatcher: made by its first use, it runs work handed over from another thread in its Update.
		Assert.True(MainThreadDispatcher.IsMainThread);
		int ranOn = -1;
		var worker = new Thread(() => GlobalSingleton<MainThreadDispatcher>.Instance.Dispatch(() => ranOn = Thread.CurrentThread.ManagedThreadId));
		worker.Start();
		worker.Join();
		// The worker only queued the action; it runs on this thread at the next Step.
		Assert.Equal(-1, ranOn);
		EngineLoop.Step();
		Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
	}

	[Fact]
	public void SceneSingletonIsTheScenesOwnAndGoesWithIt()
	{
		Assert.Null(TestSceneController.Instance);
		var controller = new GameObject("Controller").AddComponent<TestSceneController>();
		Assert.Same(controller, TestSceneController.Instance);
		var second = new GameObject("Second").AddComponent<TestSceneController>();
		// A second component does not replace the first.
		Assert.False(second.Awake());
		Assert.Same(controller, TestSceneController.Instance);

		SceneManager.LoadScene("Game");
		Assert.False(TestSceneController.IsInstantiated);
		Assert.Null(TestSceneController.Instance);
		Assert.NotNull(TestSceneController.GetOrCreateInstance());
		Assert.True(TestSceneController.IsInstantiated);
	}
}
