/*
 * Shows a WPF window that is driven by commands read from a named pipe. Main continues only when
 * given exactly one argument with the expected prefix, and that argument becomes the pipe name.
 * Listening starts once the window has loaded. The listener allows a single server instance, reads
 * newline-delimited JSON messages and runs each display command on the window's dispatcher. An
 * "exit" message shuts the application down. Any error is appended to a temp-folder log, and the
 * loop then builds a new server after a short pause.
 */
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Windows;

namespace TriviaNightPlayer;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        // Any other argument shape returns before a window exists, so the process exits without
        // showing anything.
        if (args.Length != 1 || !args[0].StartsWith("QAndAPlayerAudience-", StringComparison.Ordinal))
        {
            return;
        }

        var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
        var window = new AudienceWindow();
        app.MainWindow = window;

        // The returned task is discarded, so the listener must catch its own exceptions; the catch
        // block below does this.
        window.Loaded += (_, _) => _ = ListenAsync(args[0], window, app);
        window.Show();
        app.Run();
    }

    private static async Task ListenAsync(string pipeName, AudienceWindow window, Application app)
    {
        while (true)
        {
            try
            {
                using var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await server.WaitForConnectionAsync();
                using var reader = new StreamReader(server);
                // A null line means the client disconnected. The using scope then disposes the
                // pipe, and the outer loop waits for a fresh connection.
                while (await reader.ReadLineAsync() is { } line)
                {
                    // A malformed line throws here, and the catch below drops the whole connection
                    // rather than skipping only that line.
                    var message = JsonSerializer.Deserialize<AudienceMessage>(line);
                    if (message is null)
                    {
                        continue;
                    }
                    if (message.Command == "exit")
                    {
                        await app.Dispatcher.InvokeAsync(app.Shutdown);
                        return;
                    }
                    await window.Dispatcher.InvokeAsync(() =>
                    {
                        switch (message.Command)
                        {
                            // Image commands whose path is null or missing on disk match no case
                            // and are ignored, as are unknown commands.
                            case "image" when message.ImagePath is not null && File.Exists(message.ImagePath):
                                window.ShowImage(message.ImagePath);
                                break;
                            case "scores":
                                window.ShowScores(
                                    message.Standings ?? new List<AudienceStanding>(),
                                    message.ScoreboardTeamsPerPage);
                                break;
                            case "close-scores":
                                window.CloseScores();
                                break;
                            case "timer":
                                window.ShowTimer(
                                    message.TimerSeconds,
                                    message.TimerVisible);
                                break;
                        }
                    });
                }
            }
            catch (Exception error)
            {
                try { File.AppendAllText(Path.Combine(Path.GetTempPath(), "QAndAAudienceDisplay.log"), $"{DateTime.Now:s} {error}\n"); } catch { }
                // The pause keeps a pipe that fails repeatedly from spinning in a tight loop.
                await Task.Delay(200);
            }
        }
    }
}
