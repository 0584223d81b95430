using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

namespace TriviaNightPlayer;

/// <summary>
/// The host's controls. It creates the game data, the settings and the one audience client, and
/// joins each to its job.
/// </summary>
public sealed class MainWindow : Window
{
    private static readonly Brush Gold = new SolidColorBrush(Color.FromRgb(234, 201, 115));
    private readonly GameData _data;
    private readonly PlayerSettings _settings;
    private readonly string _settingsPath;
    private readonly AudienceClient _audience = new();
    private readonly ListBox _teams = new() { DisplayMemberPath = nameof(Team.Name), Height = 220 };
    private readonly ListBox _questions = new() { DisplayMemberPath = nameof(Round.Label), Height = 220 };
    private readonly TextBox _teamName = new(), _teamNumber = new(), _teamPlayers = new();
    private readonly CheckBox _teamHidden = Check("Hidden");
    private readonly TextBox _questionName = new(), _questionNumber = new(), _questionMaxScore = new();
    private readonly ListBox _preGameSlides, _gameSlides, _playlist;
    private readonly CountdownClock _clock;
    private readonly TextBox _timerSeconds = new();
    private readonly CheckBox _showTimer = Check("Show timer on screen");
    private readonly TextBlock _timeLeft = new() { FontSize = 40, FontWeight = FontWeights.Bold, Foreground = Gold };
    private readonly DispatcherTimer _ticker = new() { Interval = TimeSpan.FromMilliseconds(250) };
    private readonly MediaPlayer _player = new();
    private readonly TextBlock _nowPlaying = new() { Foreground = Gold, TextWrapping = TextWrapping.Wrap, Margin = new(0, 0, 0, 4) };
    private string? _playing;
    private ResultsEntryWindow? _results;
    private bool _scoresShown;
    private int _sentSeconds = -1;

    public MainWindow()
    {
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "QAndAPlayer");
        _data = new GameData(Path.Combine(folder, "game.db"));
        _settingsPath = Path.Combine(folder, "settings.json");
        _settings = PlayerSettings.Load(_settingsPath);
        _clock = new CountdownClock(_settings.TimerSeconds);
        Title = "Q & A Player"; Width = 1280; Height = 760; MinWidth = 800; MinHeight = 560;
        Background = new SolidColorBrush(Color.FromRgb(33, 13, 21)); Foreground = Brushes.White;
        var root = new DockPanel(); Content = root;
        var headerText = new TextBlock { Text = "Q & A PLAYER", FontSize = 25, FontWeight = FontWeights.Bold, Foreground = Gold, Margin = new(18, 15, 18, 8) };
        DockPanel.SetDock(headerText, Dock.Top);
        root.Children.Add(headerText);
        var sections = new StackPanel { Orientation = Orientation.Horizontal, Margin = new(6, 0, 6, 6) };
        root.Children.Add(new ScrollViewer { Content = sections, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto });

        var teams = Section(sections, "TEAMS");
        teams.Children.Add(_teams);
        Field(teams, "Name", _teamName); Field(teams, "Number", _teamNumber); Field(teams, "Players", _teamPlayers);
        teams.Children.Add(_teamHidden);
        teams.Children.Add(Buttons(("New", () => { _teams.SelectedItem = null; ShowTeam(null); }), ("Save", SaveTeam), ("Delete", DeleteTeam)));
        _teams.SelectionChanged += (_, _) => ShowTeam(_teams.SelectedItem as Team);

        var questions = Section(sections, "QUESTIONS");
        questions.Children.Add(_questions);
        Field(questions, "Name", _questionName); Field(questions, "Number", _questionNumber); Field(questions, "Max score", _questionMaxScore);
        questions.Children.Add(Buttons(("New", () => { _questions.SelectedItem = null; ShowQuestion(null); }), ("Save", SaveQuestion), ("Delete", DeleteQuestion)));
        questions.Children.Add(Buttons(("Enter Results", OpenResults)));
        _questions.SelectionChanged += (_, _) => ShowQuestion(_questions.SelectedItem as Round);

        var game = Section(sections, "SCOREBOARD");
        Field(game, "Teams per page", Bound(new TextBox(), TextBox.TextProperty, nameof(PlayerSettings.ScoreboardTeamsPerPage)));
        game.Children.Add(Buttons(("Show Scores", ShowScores), ("Close Scores", CloseScores)));
        game.Children.Add(Buttons(("Clear Scores", ClearScores)));
        game.Children.Add(Buttons(("Clear Teams and Scores", ClearTeamsAndScores)));
        Heading(game, "COUNTDOWN");
        _timerSeconds.Text = _settings.TimerSeconds.ToString();
        Field(game, "Seconds", _timerSeconds);
        game.Children.Add(Buttons(("Start/Pause", StartOrPause), ("Reset", ResetClock)));
        game.Children.Add(_showTimer);
        game.Children.Add(_timeLeft);
        _showTimer.Click += (_, _) => SendTimer();

        var slides = Section(sections, "PRE-GAME SLIDES");
        _preGameSlides = SlideList(slides, () => _settings.PreGameSlideFolder, x => _settings.PreGameSlideFolder = x, _settings.PreGameSlideSequence, nameof(PlayerSettings.RemoveShownPreGameSlides), false);
        Heading(slides, "GAME SLIDES");
        _gameSlides = SlideList(slides, () => _settings.SlideFolder, x => _settings.SlideFolder = x, _settings.SlideSequence, nameof(PlayerSettings.RemoveShownSlides), true);

        var music = Section(sections, "MUSIC");
        _playlist = FolderList(music, _settings.Playlist, () => _settings.MusicFolder, x => _settings.MusicFolder = x, ".mp3", ".wav", ".wma", ".m4a");
        music.Children.Add(Buttons(("Play", () => PlayTrack(SelectedOrFirst(_playlist))), ("Next", PlayNext), ("Stop", StopMusic)));
        music.Children.Add(_nowPlaying);
        Field(music, "Volume", Bound(new Slider { Minimum = 0, Maximum = 100 }, RangeBase.ValueProperty, nameof(PlayerSettings.Volume)));
        music.Children.Add(Bound(Check("Fade In"), ToggleButton.IsCheckedProperty, nameof(PlayerSettings.FadeIn)));
        music.Children.Add(Bound(Check("Fade Out"), ToggleButton.IsCheckedProperty, nameof(PlayerSettings.FadeOut)));
        music.Children.Add(Bound(Check("Remove Played"), ToggleButton.IsCheckedProperty, nameof(PlayerSettings.RemovePlayed)));
        Field(music, "Fade seconds", Bound(new TextBox(), TextBox.TextProperty, nameof(PlayerSettings.FadeSeconds)));
        _player.MediaEnded += (_, _) => PlayNext();

        LoadTeams(null);
        LoadQuestions(null);
        _ticker.Tick += (_, _) => OnTick();
        _ticker.Start();
        Closed += (_, _) =>
        {
            _ticker.Stop();
            _player.Stop();
            _player.Close();
            _audience.Close();
            _settings.Playlist = _playlist.Items.Cast<string>().ToList();
            _settings.PreGameSlideSequence = _preGameSlides.Items.Cast<string>().ToList();
            _settings.SlideSequence = _gameSlides.Items.Cast<string>().ToList();
            _settings.Save(_settingsPath);
        };
    }

    private static StackPanel Section(Panel parent, string title)
    {
        var section = new StackPanel { Width = 240, Margin = new(12, 0, 12, 0) };
        Heading(section, title);
        parent.Children.Add(section);
        return section;
    }

    private static void Heading(Panel parent, string title) =>
        parent.Children.Add(new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Gold, Margin = new(0, 8, 0, 6) });

    private static void Field(Panel parent, string label, Control box)
    {
        parent.Children.Add(new TextBlock { Text = label, Margin = new(0, 6, 0, 2) });
        parent.Children.Add(box);
    }

    // Check boxes take the system's dark text by default, which the dark window would hide.
    private static CheckBox Check(string text) => new() { Content = text, Foreground = Brushes.White, Margin = new(0, 6, 0, 0) };

    private static WrapPanel Buttons(params (string Text, Action Click)[] buttons)
    {
        var row = new WrapPanel { Margin = new(0, 6, 0, 0) };
        foreach (var (text, click) in buttons)
        {
            var button = new Button { Content = text, Padding = new(10, 3, 10, 3), Margin = new(0, 0, 6, 6) };
            button.Click += (_, _) => click();
            row.Children.Add(button);
        }
        return row;
    }

    /// <summary>
    /// Binds a control to a settings value, so the value is kept in the settings as it is edited.
    /// </summary>
    private T Bound<T>(T control, DependencyProperty property, string setting) where T : FrameworkElement
    {
        control.SetBinding(property, new Binding(setting) { Source = _settings, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        return control;
    }

    private static bool Ask(string question) =>
        MessageBox.Show(question, "Q & A Player", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    private static void Tell(string message) =>
        MessageBox.Show(message, "Q & A Player", MessageBoxButton.OK, MessageBoxImage.Information);

    private void LoadTeams(string? selectedId)
    {
        var teams = _data.Teams();
        _teams.ItemsSource = teams;
        _teams.SelectedItem = teams.FirstOrDefault(x => x.Id == selectedId);
    }

    private void ShowTeam(Team? team)
    {
        _teamName.Text = team?.Name ?? "";
        _teamNumber.Text = team?.Number ?? "";
        _teamPlayers.Text = team?.Players ?? "";
        _teamHidden.IsChecked = team?.Hidden == true;
    }

    private void SaveTeam()
    {
        // A team that is not in the list yet gets an id as GameData makes them.
        var id = (_teams.SelectedItem as Team)?.Id ?? Guid.NewGuid().ToString("N")[..26];
        _data.SaveTeam(new Team(id, _teamName.Text.Trim(), _teamNumber.Text.Trim(), _teamPlayers.Text.Trim(), _teamHidden.IsChecked == true));
        LoadTeams(id);
        _results?.RefreshCurrent();
    }

    private void DeleteTeam()
    {
        if (_teams.SelectedItem is not Team team || !Ask($"Delete the team {team.Name} and its results?")) return;
        _data.DeleteTeam(team.Id);
        LoadTeams(null);
        _results?.RefreshCurrent();
    }

    private void LoadQuestions(string? selectedId)
    {
        var rounds = _data.Rounds();
        _questions.ItemsSource = rounds;
        _questions.SelectedItem = rounds.FirstOrDefault(x => x.Id == selectedId);
    }

    private void ShowQuestion(Round? round)
    {
        _questionName.Text = round?.Name ?? "";
        _questionNumber.Text = round?.Number.ToString() ?? "";
        _questionMaxScore.Text = round?.MaxScore.ToString() ?? "";
    }

    /// <summary>
    /// Selects the question with this number, as the results window and the game slides ask.
    /// </summary>
    private void SelectQuestion(int number)
    {
        _questions.SelectedItem = (_questions.ItemsSource as IEnumerable<Round>)?.FirstOrDefault(x => x.Number == number);
        if (_questions.SelectedItem is not null) _questions.ScrollIntoView(_questions.SelectedItem);
    }

    private void SaveQuestion()
    {
        var editing = _questions.SelectedItem as Round;
        if (!int.TryParse(_questionNumber.Text.Trim(), out var number) || !int.TryParse(_questionMaxScore.Text.Trim(), out var maxScore))
        {
            Tell("The number and the max score must be whole numbers.");
            return;
        }
        if (_data.QuestionNumberExists(number, editing?.Id))
        {
            Tell($"Question {number} already exists.");
            return;
        }
        var id = editing?.Id ?? Guid.NewGuid().ToString("N")[..26];
        _data.SaveRound(new Round(id, _questionName.Text.Trim(), number, maxScore));
        LoadQuestions(id);
    }

    private void DeleteQuestion()
    {
        if (_questions.SelectedItem is not Round round || !Ask($"Delete {round.Label} and its results?")) return;
        _data.DeleteRound(round.Id);
        LoadQuestions(null);
        _results?.RefreshCurrent();
    }

    private void OpenResults()
    {
        if (_questions.SelectedItem is not Round question)
        {
            Tell("Select a question first.");
            return;
        }
        if (_results is not null)
        {
            _results.Activate();
            _results.SelectQuestion(question.Number);
            return;
        }
        _results = new ResultsEntryWindow(_data, question) { Owner = this };
        _results.QuestionChanged += SelectQuestion;
        _results.ResultsChanged += (_, _) => { if (_scoresShown) ShowScores(); };
        _results.Closed += (_, _) => _results = null;
        _results.Show();
    }

    private void ShowScores()
    {
        var standings = _data.Standings().Select(x => new AudienceStanding(x.Rank, x.Name, x.Total)).ToList();
        _scoresShown = _audience.Send(new AudienceMessage("scores", Standings: standings, ScoreboardTeamsPerPage: _settings.ScoreboardTeamsPerPage));
    }

    private void CloseScores()
    {
        _scoresShown = false;
        _audience.Send(new AudienceMessage("close-scores"));
    }

    private void ClearScores()
    {
        if (!Ask($"Clear all {_data.ResultCount()} results?")) return;
        _data.ClearScores();
        _results?.RefreshCurrent();
    }

    private void ClearTeamsAndScores()
    {
        if (!Ask("Clear all teams and their scores?")) return;
        var (teams, results) = _data.ClearTeamsAndScores();
        LoadTeams(null);
        _results?.RefreshCurrent();
        Tell($"Removed {teams} teams and {results} results.");
    }

    /// <summary>
    /// Lets the user pick a folder and fills the list with its files of these kinds, by name.
    /// </summary>
    private void ChooseFolder(ListBox list, string? folder, Action<string> setFolder, params string[] extensions)
    {
        var dialog = new OpenFolderDialog { InitialDirectory = folder ?? "" };
        if (dialog.ShowDialog(this) != true) return;
        setFolder(dialog.FolderName);
        list.Items.Clear();
        foreach (var file in Directory.EnumerateFiles(dialog.FolderName).Where(x => extensions.Contains(Path.GetExtension(x).ToLowerInvariant())).Order())
            list.Items.Add(Path.GetFileName(file));
    }

    /// <summary>
    /// An ordered list of file names, as the settings keep it, under the button that picks its folder.
    /// </summary>
    private ListBox FolderList(Panel parent, List<string> names, Func<string?> folder, Action<string> setFolder, params string[] extensions)
    {
        var list = new ListBox { Height = 160 };
        foreach (var name in names) list.Items.Add(name);
        parent.Children.Add(Buttons(("Folder…", () => ChooseFolder(list, folder(), setFolder, extensions))));
        parent.Children.Add(list);
        return list;
    }

    private static string? SelectedOrFirst(ListBox list) => (list.SelectedItem ?? list.Items.Cast<object>().FirstOrDefault()) as string;

    /// <summary>
    /// One slide sequence: its folder, its ordered list and its own "Remove shown" flag.
    /// </summary>
    private ListBox SlideList(Panel parent, Func<string?> folder, Action<string> setFolder, List<string> names, string removeShownSetting, bool gameSlides)
    {
        var list = FolderList(parent, names, folder, setFolder, ".png", ".jpg", ".jpeg", ".bmp");
        var removeShown = Bound(Check("Remove shown"), ToggleButton.IsCheckedProperty, removeShownSetting);
        void Show() => ShowSlide(list, folder(), removeShown.IsChecked == true, gameSlides);
        list.MouseDoubleClick += (_, _) => Show();
        parent.Children.Add(removeShown);
        parent.Children.Add(Buttons(("Show", Show)));
        return list;
    }

    private void ShowSlide(ListBox list, string? folder, bool removeShown, bool gameSlide)
    {
        if (SelectedOrFirst(list) is not { } name || folder is null) return;
        if (!_audience.Send(new AudienceMessage("image", Path.Combine(folder, name)))) return;
        // A slide takes the scoreboard's place on the display.
        _scoresShown = false;
        // A game slide such as 12a or 12b brings its question forward here and in the results window.
        if (gameSlide && GameSlideCue.FromFileName(name).QuestionNumber is { } number)
        {
            SelectQuestion(number);
            _results?.SelectQuestion(number);
        }
        // The same rules as the playlist: with removal on the shown slide leaves the list, and the
        // selection wraps at the end.
        list.SelectedItem = MusicPlaylistAdvance.Next(list.Items, name, list.SelectedIndex, removeShown);
    }

    private void StartOrPause()
    {
        if (_clock.IsRunning) _clock.Pause(DateTimeOffset.Now);
        else _clock.Start(DateTimeOffset.Now);
    }

    private void ResetClock()
    {
        try
        {
            _clock.Reset(int.TryParse(_timerSeconds.Text.Trim(), out var seconds) ? seconds : 0);
            _settings.TimerSeconds = _clock.DurationSeconds;
        }
        catch (ArgumentOutOfRangeException)
        {
            Tell("The countdown takes 10 to 3600 seconds.");
            _timerSeconds.Text = _clock.DurationSeconds.ToString();
        }
    }

    private void OnTick()
    {
        var now = DateTimeOffset.Now;
        _clock.Tick(now);
        var seconds = _clock.RemainingSeconds(now);
        _timeLeft.Text = CountdownClock.Format(seconds);
        // Only a display that is already up gets the seconds, so a running clock alone never
        // starts it.
        if (seconds != _sentSeconds && _audience.IsRunning) SendTimer();
        UpdateVolume();
    }

    private void SendTimer()
    {
        _sentSeconds = _clock.RemainingSeconds(DateTimeOffset.Now);
        _audience.Send(new AudienceMessage("timer", TimerSeconds: _sentSeconds, TimerVisible: _showTimer.IsChecked == true));
    }

    private void PlayTrack(string? name)
    {
        _player.Stop();
        _playing = null;
        _nowPlaying.Text = "";
        if (name is null || _settings.MusicFolder is null) return;
        _player.Open(new Uri(Path.Combine(_settings.MusicFolder, name)));
        _player.Play();
        _playing = name;
        _nowPlaying.Text = name;
        _playlist.SelectedItem = name;
    }

    private void PlayNext() =>
        PlayTrack(MusicPlaylistAdvance.Next(_playlist.Items, _playing, _playlist.SelectedIndex, _settings.RemovePlayed) as string);

    private void StopMusic()
    {
        // Read before Stop, which rewinds the track.
        var hasPlayed = _player.Position > TimeSpan.Zero;
        _player.Stop();
        if (_settings.RemovePlayed) MusicPlaylistAdvance.RemovePlayed(_playlist.Items, _playing, hasPlayed);
        _playing = null;
        _nowPlaying.Text = "";
    }

    /// <summary>
    /// The volume setting, faded in from the track's start and out over its end.
    /// </summary>
    private void UpdateVolume()
    {
        var volume = _settings.Volume / 100;
        var fade = TimeSpan.FromSeconds(_settings.FadeSeconds);
        var position = _player.Position;
        var length = _player.NaturalDuration.HasTimeSpan ? _player.NaturalDuration.TimeSpan : TimeSpan.Zero;
        _player.Volume = _settings.FadeOut && MusicFadeMath.IsInEndFade(position, length, fade) ? MusicFadeMath.Linear(volume, 0, position - (length - fade), fade)
            : _settings.FadeIn ? MusicFadeMath.Linear(0, volume, position, fade)
            : volume;
    }
}
