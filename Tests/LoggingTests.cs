using System;
using System.Collections.Generic;
using System.IO;
using BrisaTec;
using Xunit;

public class LoggingTests : IDisposable
{
	private readonly List<string> errors = new List<string>();
	private readonly List<string> warnings = new List<string>();
	private readonly TextWriter console = Console.Out;
	private readonly StringWriter output = new StringWriter();

	public LoggingTests()
	{
		XDebug.LogErrorOverride = errors.Add;
		XDebug.LogWarningOverride = warnings.Add;
		XDebug.LogInstance.Level = LogLevel.Verbose;
		Console.SetOut(output);
	}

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

		Assert.Contains("LoggingTests.cs@", output.ToString());
		Assert.Contains(": deck Starter loaded", output.ToString());
		Assert.EndsWith(": low on mana", Assert.Single(warnings));
		Assert.EndsWith(": card 7 missing from library", Assert.Single(errors));
	}

	[Fact]
	public void MessagesBelowTheSetLevelAreDropped()
	{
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
		Assert.False(XDebug.LogInstance.VerifyWarn(false));

		Assert.EndsWith(": lane 9 out of range", Assert.Single(errors));
		Assert.EndsWith(": Verify warn failed", Assert.Single(warnings));
	}

	[Fact]
	public void AnErrorReachingTheEngineLogMarksAFatalError()
	{
		XDebug.LogErrorOverride = null;
		XDebug.FatalErrorDetected = false;

		XDebug.LogError("unhandled state");

		Assert.True(XDebug.FatalErrorDetected);
		Assert.Contains("Error: ", output.ToString());
	}

	[Fact]
	public void ABadFormatIsReportedInsteadOfThrown()
	{
		Assert.StartsWith("Failed to format {1}", XDebug.SafeFormatArgs("{1}", 1));
	}
}
