/*
 * Drives a separate audience display process over a named pipe. Send starts the executable from
 * the AudienceDisplay folder only when no display is running, and passes it a pipe name made
 * unique by this process id. It then opens a new connection for each message and writes the
 * message as one JSON line. Close asks the display to exit and kills it if it is still running
 * shortly after.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using System.Windows;

namespace TriviaNightPlayer;

internal sealed class AudienceClient : IDisposable
{
    private readonly string _pipeName = $"QAndAPlayerAudience-{Environment.ProcessId}";
    private Process? _process;
    public bool IsRunning => _process is { HasExited: false };

    public bool Send(AudienceMessage message)
    {
        try
        {
            if (!IsRunning)
            {
                var executable = Path.Combine(AppContext.BaseDirectory, "AudienceDisplay", "QAndAAudienceDisplay.exe");
                // A missing executable is caught below and reported like any other failure.
                if (!File.Exists(executable)) throw new FileNotFoundException("Audience display executable is missing from the AudienceDisplay folder.", executable);
                _process?.Dispose();
                _process = null;
                _process = Process.Start(new ProcessStartInfo(executable, _pipeName) { UseShellExecute = false })
                    ?? throw new IOException("Audience display did not start.");
            }

            using var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out);
            // Waits up to 5000 ms for the display to open its end of the pipe; a timeout goes to
            // the catch block.
            pipe.Connect(5000);
            using var writer = new StreamWriter(pipe) { AutoFlush = true };
            writer.WriteLine(JsonSerializer.Serialize(message));
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show("Audience display could not be reached: " + ex.Message, "Q & A Player", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
    }

    public void Close()
    {
        if (!IsRunning) return;
        Send(new AudienceMessage("exit"));
        // Gives the display 1500 ms to exit after the "exit" message before killing it.
        if (_process != null && !_process.WaitForExit(1500)) _process.Kill();
        _process?.Dispose();
        _process = null;
    }
    public void Dispose() => Close();
}

public sealed record AudienceStanding(int Rank, string Name, int Total);
/// <summary>
/// By default the scoreboard shows seven teams per page and the timer is hidden at zero seconds.
/// </summary>
public sealed record AudienceMessage(string Command, string? ImagePath = null, List<AudienceStanding>? Standings = null, int ScoreboardTeamsPerPage = 7, int TimerSeconds = 0, bool TimerVisible = false);
