using System;
using System.IO;
using Xunit;

// The host drives the engine stand-ins' static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DungeonGuide.Tests;

// Runs a host script in a fresh temporary config folder and returns what it printed.
internal static class HostHarness
{
    public static string Run(string script, out string configDir)
    {
        configDir = Path.Combine(Path.GetTempPath(), "dungeonguide-" + Guid.NewGuid().ToString("N"));
        var output = new StringWriter();
        global::DungeonGuide.Example.Program.Run(new StringReader(script), output, configDir);
        return output.ToString();
    }
}
