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
            // Every Run starts on a fresh copy, so changes from earlier runs are gone; RunAgain
            // keeps them.
            NewWorkspace();
            return RunAgain(commands);
        }

        /// <summary>A fresh copy of the sample workspace for the next run.</summary>
        public static void NewWorkspace()
        {
            // Cleared so that preparing the workspace does not pick up the previous run's folder.
            Environment.SetEnvironmentVariable("LORRINOR_WORKSPACE", null);
            HostSession.PrepareWorkspace();
        }

        /// <summary>Runs commands again on the workspace of the last run.</summary>
        public static string RunAgain(params string[] commands)
        {
            return HostSession.RunScript(commands);
        }

        /// <summary>The workspace folder of the last run.</summary>
        public static string Workspace
        {
            // This is a process-wide variable, which is why the assembly turns test
            // parallelization off.
            get { return Environment.GetEnvironmentVariable("LORRINOR_WORKSPACE"); }
        }
    }
}
