/*
 * Tests the XDebug logging: each test catches errors and warnings in lists through the override
 * delegates and captures console output. The checks cover call-site text, level filtering, Verify
 * results, the fatal-error flag and format failures. Two tests run a stand-alone client stepped
 * through EngineLoop: one checks that a logged error is posted to a local HttpListener set as the
 * crash report host, and one reads the performance tracker's frame-rate and memory text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using Xunit;

public class LoggingTests : IDisposable
{
	private readonly List<string> errors = new List<string>();
	private readonly List<string> warnings = new List<string>();
	private readonly TextWriter console = Console.Out;
	private readonly StringWriter output = new StringWriter();

	/// <summary>
	/// xUnit creates a new instance for each test, so every test starts with fresh lists and a
	/// fresh console capture.
	/// </summary>
	public LoggingTests()
	{
		XDebug.LogErrorOverride = errors.Add;
		XDebug.LogWarningOverride = warnings.Add;
		XDebug.LogInstance.Level = LogLevel.Verbose;
		Console.SetOut(output);
	}

	/// <summary>
	/// Puts the static logger state and Console.Out back so that later tests see the defaults.
	/// </summary>
	public void Dispose()
	{
		Console.SetOut(console);
		XDebug.LogErrorOverride = null;
		XDebug.LogWarningOverride = null;
		XDebug.LogInstance.Level = LogLevel.Verbose;
	}

	[Fact]
	public void XDebugLogsEachLevelToItsTargetWithTheCallSite()
	{
		XDebug.Log("deck {0} loaded", "Starter");
		XDebug.LogWarning("low on {0}", "mana");
		XDebug.LogError("card {0} missing from {1}", 7, "library");

		// Console output carries the call site as the file name followed by "@".
		Assert.Contains("LoggingTests.cs@", output.ToString());
		Assert.Contains(": deck Starter loaded", output.ToString());
		Assert.EndsWith(": low on mana", Assert.Single(warnings));
		Assert.EndsWith(": card 7 missing from library", Assert.Single(errors));
	}

	[Fact]
	public void MessagesBelowTheSetLevelAreDropped()
	{
		// Below Warning, both Log and an explicit Info message are dropped; the warning goes to
		// the override list, so the console stays empty.
		XDebug.LogInstance.Level = LogLevel.Warning;

		XDebug.Log("not shown");
		XDebug.LogWarning("shown");
		XDebug.LogInstance.Log(LogLevel.Info, "not shown either");

		Assert.Equal("", output.ToString());
		Assert.Single(warnings);
	}

	[Fact]
	public void VerifyReturnsTheConditionAndLogsAnErrorWhenItFails()
	{
		Assert.True(XDebug.Verify(true, "fine"));
		Assert.False(XDebug.Verify(false, "lane {0} out of range", 9));
		// With no message, VerifyWarn logs the default text "Verify warn failed".
		Assert.False(XDebug.LogInstance.VerifyWarn(false));

		Assert.EndsWith(": lane 9 out of range", Assert.Single(errors));
		Assert.EndsWith(": Verify warn failed", Assert.Single(warnings));
	}

	[Fact]
	public void AnErrorReachingTheEngineLogMarksAFatalError()
	{
		// With no override set, the error takes the engine's log path, which writes "Error: " to
		// the console and sets the fatal flag.
		XDebug.LogErrorOverride = null;
		XDebug.FatalErrorDetected = false;

		XDebug.LogError("unhandled state");

		Assert.True(XDebug.FatalErrorDetected);
		Assert.Contains("Error: ", output.ToString());
	}

	[Fact]
	public void ABadFormatIsReportedInsteadOfThrown()
	{
		// Placeholder {1} needs two arguments but only one is given, so the formatting fails and
		// the result is text rather than a FormatException.
		Assert.StartsWith("Failed to format {1}", XDebug.SafeFormatArgs("{1}", 1));
	}

	// The crash report host comes with the game settings (the server's change of CrashReportHost); an error the game
	// logs afterwards is posted as a form to that host's /ClientError/ by the reporter the client started.
	[Fact]
	public void AnErrorTheGameLogsIsPostedToTheCrashReportHostOfTheGameSettings()
	{
		EngineLoop.Reset();
		XDebug.LogErrorOverride = null;
		// Port 0 lets the system pick a free port; the socket is closed so HttpListener can bind
		// to that port.
		var port = new TcpListener(IPAddress.Loopback, 0);
		port.Start();
		string host = "http://localhost:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
		port.Stop();
		using (var listener = new HttpListener())
		{
			listener.Prefixes.Add(host);
			listener.Start();
			var client = TestHost.StartStandAloneClient();
			client.GameSettingsHandle.ApplyChanges(new List<SettingChanged> { new SettingChanged { Path = "CrashReportHost", Value = "\"" + host + "\"" } });

			// errors that the reporter leaves out by their words use up none of its reports
			for (int ignored = 0; ignored < 3; ++ignored)
			{
				XDebug.LogError("Something in FMOD hasn't been implemented when it should be! contact support!");
			}
			XDebug.LogError("deck {0} lost", 42);

			string form = null;
			// Reads up to four posts until one holds the error; form encoding turns its spaces
			// into '+'.
			for (int request = 0; request < 4 && (form == null || !form.Contains("deck+42+lost")); ++request)
			{
				Task<HttpListenerContext> received = listener.GetContextAsync();
				// Steps up to 600 frames of 1/60 s, waiting 5 ms for a request between frames.
				for (int frame = 0; frame < 600 && !received.Wait(5); ++frame)
				{
					EngineLoop.Step(1f / 60f);
				}
				Assert.True(received.IsCompleted, "no report reached the host");
				Assert.Equal("POST /ClientError/", received.Result.Request.HttpMethod + " " + received.Result.Request.Url.AbsolutePath);
				form = new StreamReader(received.Result.Request.InputStream).ReadToEnd();
				// Closing the response completes the reporter's request so that it can send the
				// next one.
				received.Result.Response.Close();
			}
			Assert.Contains("LogType=Error", form);
			Assert.Contains("deck+42+lost", form);
		}
	}

	// The tracker (the first scene's, shown from the options' "show FPS" toggle) samples the frame rate each second and
	// shows the current, lowest and highest rate of its history and the memory in use.
	[Fact]
	public void ThePerformanceTrackerShowsTheFrameRateOfTheFramesPlayed()
	{
		EngineLoop.Reset();
		TestHost.FreshData("PerformanceTracker");
		TestHost.StartStandAloneClient();
		var tracker = PerformanceTracker.Instance;
		// 60 frames at 1/30 s give 2 s at 30 fps, and 130 frames at 1/60 s give about 2.2 s at 60
		// fps, so the history holds a low near 30 and a high near 60.
		for (int frame = 0; frame < 190; ++frame)
		{
			EngineLoop.Step(frame < 60 ? 1f / 30f : 1f / 60f);
		}

		// the memory in use may change meanwhile (other threads allocate, the collector runs)
		long before = GC.GetTotalMemory(false) / 1024 / 1024;
		GlobalSingleton<PerformanceTracker>.Instance.SetVisible(true);
		long after = GC.GetTotalMemory(false) / 1024 / 1024;

		Assert.True(tracker.IsVisible());
		Assert.InRange(int.Parse(tracker.MinFps.text), 28, 30);
		Assert.InRange(int.Parse(tracker.MaxFps.text), 58, 60);
		// The latest frames ran at 60 fps, so the current text begins with the same number as the
		// maximum, followed by a size tag.
		Assert.StartsWith(tracker.MaxFps.text + "<size=12>", tracker.CurFps.text);
		Assert.InRange(long.Parse(tracker.CurMem.text), Math.Min(before, after), Math.Max(before, after));
		Assert.Empty(errors);
	}
}
