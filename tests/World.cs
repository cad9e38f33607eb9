using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx;
using ExampleHost;
using RoR2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JJBADio.Tests
{
    /// <summary>
    /// One host a test run, loaded as the README's start command loads it: the plugins beside the tests, then the
    /// game's content. Each test gets a fresh stage with Dio on it and reads what the host printed since.
    /// </summary>
    public abstract class HostTest
    {
        private static readonly StringWriter output = new StringWriter();
        protected static readonly Host host = new Host(output);
        protected static readonly List<PluginInfo> loaded = host.LoadPlugins(AppContext.BaseDirectory);

        protected HostTest()
        {
            host.StartStage();
            // Dio's 1% crit would double a figure now and then; other rolls repeat from run to run.
            UnityEngine.Random.InitState(0);
            Dio.baseCrit = 0f;
            Dio.RecalculateStats();
            output.GetStringBuilder().Clear();
        }

        protected static CharacterBody Dio => host.Player;

        /// <summary>Runs the commands and returns the lines printed while they ran.</summary>
        protected static string[] Run(params string[] commands)
        {
            output.GetStringBuilder().Clear();
            foreach (string command in commands) host.Execute(command);
            return output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray();
        }

        protected static float[] Damage(string[] lines, string victim) => lines
            .Where(l => l.StartsWith("damage: ") && l.Contains($"-> {victim} "))
            .Select(l => float.Parse(l.Split(' ')[4], System.Globalization.CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Starts the host program itself on a plugin folder and returns what it printed.</summary>
        protected static string RunProgram(string pluginFolder, string input)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ExampleHost.dll")}\" \"{pluginFolder}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using Process process = Process.Start(start);
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string text = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return text;
        }
    }
}
