using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as a player does: the start (GameHost) in its own process, fed a script of
/// commands, with its own data folder that survives between runs of one test.
/// </summary>
public sealed class GameRun : IDisposable
{
    public readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    public readonly Dictionary<string, string> settings = new Dictionary<string, string>();
    Process server;

    public GameRun()
    {
        Directory.CreateDirectory(dataFolder);
        settings["GAME_DATA"] = Path.Combine(dataFolder, "game");
        settings["GAME_SERVER"] = "http://127.0.0.1:1/";
    }

    /// <summary>Starts the server stand-in on a free port; the game is pointed at it.</summary>
    public string StartServer()
    {
        int port = FreePort();
        string folder = Path.Combine(dataFolder, "server");
        Directory.CreateDirectory(folder);
        server = Start("Server.dll", port + " " + folder);
        string url = "http://127.0.0.1:" + port + "/";
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", port)) break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        settings["GAME_SERVER"] = url;
        return folder;
    }

    /// <summary>Runs the start with these commands, then quits; returns all it printed.</summary>
    public string Play(params string[] commands)
    {
        Process game = Start("GameHost.dll", "");
        var output = new System.Text.StringBuilder();
        game.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
        game.BeginOutputReadLine();
        foreach (string command in commands)
        {
            game.StandardInput.WriteLine(command);
        }
        game.StandardInput.WriteLine("quit");
        game.StandardInput.Close();
        Assert.True(game.WaitForExit(120000), "the game did not quit");
        game.WaitForExit();
        lock (output) return output.ToString();
    }

    Process Start(string dll, string arguments)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + " " + arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
            WorkingDirectory = dataFolder,
        };
        foreach (var setting in settings) info.Environment[setting.Key] = setting.Value;
        return Process.Start(info);
    }

    /// <summary>One script of commands from commands and scripts, nested at will.</summary>
    public static string[] Script(params object[] parts)
    {
        return parts.SelectMany(p => p as string[] ?? (p is string s ? new[] { s } : Script(((System.Collections.IEnumerable)p).Cast<object>().ToArray()))).ToArray();
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        if (server != null && !server.HasExited) server.Kill();
        try { Directory.Delete(dataFolder, true); } catch (IOException) { }
    }
}
