using System;
using LorriNor.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LorriNor.Tests
{
    /// <summary>Runs the host example's commands on a fresh copy of the sample workspace.</summary>
    internal static class TestHost
    {
        public static string Run(params string[] commands)
        {
            Environment.SetEnvironmentVariable("LORRINOR_WORKSPACE", null);
            HostSession.PrepareWorkspace();
            return HostSession.RunScript(commands);
        }

        /// <summary>The workspace folder of the last run.</summary>
        public static string Workspace
        {
            get { return Environment.GetEnvironmentVariable("LORRINOR_WORKSPACE"); }
        }
    }
}
