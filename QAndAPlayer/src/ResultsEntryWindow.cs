/*
 * A results-entry window that pairs a question picker with a read-only team grid and a footer
 * count. Choosing a question rebuilds the grid from the GameData standings for that question and
 * raises QuestionChanged with its number. Double-clicking a row opens ScoreDialogWindow with the
 * team's stored score, saves the dialog's values through GameData, rebuilds the grid with that
 * team still selected and raises ResultsChanged. SelectQuestion and RefreshCurrent let the owner
 * move the picker or redraw after outside changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace TriviaNightPlayer;

public sealed class ResultsEntryWindow : Window
{
    private readonly GameData _data;
    private readonly ComboBox _questions;
    private readonly DataGrid _teams;
    private readonly TextBlock _counts;
    public event EventHandler? ResultsChanged;
    public event Action<int>? QuestionChanged;

    /// <summary>
    /// One grid row of display strings; Status is "✓" when the team has a non-blank round score and
    /// empty otherwise, and the footer counts entered results by that length.
    /// </summary>
    private sealed record EntryRow(string TeamId, string Status, string Name, string Number, string Score, string DoublePoints, int Total);

    public ResultsEntryWindow(GameData data, Round question)
    {
        _questions = new() { Width = 180, DisplayMemberPath = nameof(Round.Label), Margin = new(10, 0, 0, 0) };
        _teams = new() { IsReadOnly = true, AutoGenerateColumns = false, SelectionMode = DataGridSelectionMode.Single, Margin = new(12), FontSize = 15, RowHeight = 32 };
        _counts = new() { Foreground = Brushes.White, Margin = new(18, 7, 18, 7), FontWeight = FontWeights.SemiBold };
        _data = data;
        Title = "Enter Results"; Width = 820; Height = 590; MinWidth = 650; MinHeight = 420;
        Background = new SolidColorBrush(Color.FromRgb(33, 13, 21)); Foreground = Brushes.White;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        var root = new DockPanel(); Content = root;

        var headerText = new TextBlock
        {
            Text = "ENTER RESULTS", FontSize = 25, FontWeight = FontWeights.Bold,
            Foreground = new SolidColorBrush(Color.FromRgb(234, 201, 115)), Margin = new(18, 15, 18, 8)
        };
        DockPanel.SetDock(headerText, Dock.Top);
        root.Children.Add(headerText);

        var header = new StackPanel
        { Orientation = Orientation.Horizontal, Margin = new(18, 4, 18, 6) };
        header.Children.Add(new TextBlock
        { Text = "Question", VerticalAlignment = VerticalAlignment.Center, FontSize = 16 });
        header.Children.Add(_questions);
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        var foot = new StackPanel
        { Orientation = Orientation.Horizontal, Margin = new(9, 0, 9, 7) };
        foot.Children.Add(_counts);
        foot.Children.Add(new TextBlock
        {
            Text = "Double-click a team to enter or change its score.",
            Foreground = new SolidColorBrush(Color.FromRgb(234, 201, 115)),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new(12, 0, 0, 0)
        });
        DockPanel.SetDock(foot, Dock.Bottom);
        root.Children.Add(foot);
        _teams.Columns.Add(new DataGridTextColumn { Header = "✓", Binding = new Binding(nameof(EntryRow.Status)), Width = 38 });
        _teams.Columns.Add(new DataGridTextColumn { Header = "Team Name", Binding = new Binding(nameof(EntryRow.Name)), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        _teams.Columns.Add(new DataGridTextColumn { Header = "Team #", Binding = new Binding(nameof(EntryRow.Number)), Width = 90 });
        _teams.Columns.Add(new DataGridTextColumn { Header = "Score", Binding = new Binding(nameof(EntryRow.Score)), Width = 80 });
        _teams.Columns.Add(new DataGridTextColumn { Header = "Double Points", Binding = new Binding(nameof(EntryRow.DoublePoints)), Width = 120 });
        _teams.Columns.Add(new DataGridTextColumn { Header = "Total Points", Binding = new Binding(nameof(EntryRow.Total)), Width = 110 });
        _teams.MouseDoubleClick += (_, _) => EditSelectedScore();
        root.Children.Add(_teams);
        _questions.ItemsSource = _data.Rounds();
        // Because this handler is attached before SelectQuestion runs below, the initial selection
        // already raises QuestionChanged during construction, before any caller can subscribe.
        _questions.SelectionChanged += (_, _) => { Refresh(); if (_questions.SelectedItem is Round selected) QuestionChanged?.Invoke(selected.Number); };
        SelectQuestion(question.Number);
    }

    public void SelectQuestion(int number)
    {
        // A number with no matching round clears the selection, and Refresh then returns early,
        // leaving the previous rows in the grid.
        _questions.SelectedItem = (_questions.ItemsSource as IEnumerable<Round>)?.FirstOrDefault(x => x.Number == number);
        // Called explicitly because selecting the question that is already selected raises no
        // SelectionChanged, so the grid would not otherwise be rebuilt.
        Refresh();
    }

    public void RefreshCurrent() => Refresh();

    private void Refresh(string? selectedTeamId = null)
    {
        if (_questions.SelectedItem is not Round question) return;
        // Teams with numeric numbers sort by value and all others go last via int.MaxValue, with
        // name breaking ties; for example "2", "10", "A" order as 2, 10, A, whereas string order
        // would put "10" before "2".
        var rows = _data.Standings(question.Id, true)
            .OrderBy(x => int.TryParse(x.Number, out var number) ? number : int.MaxValue)
            .ThenBy(x => x.Name)
            .Select(x => new EntryRow(x.TeamId, string.IsNullOrWhiteSpace(x.RoundScore) ? "" : "✓", x.Name, x.Number, x.RoundScore ?? "", x.Joker ? "Y" : "N", x.Total))
            .ToList();
        _teams.ItemsSource = rows;
        _counts.Text = $"Results Entered {rows.Count(x => x.Status.Length > 0)}     Total Teams {rows.Count}";
        // The new rows are new objects, so the earlier selection is lost; it is restored by
        // matching TeamId when one is given.
        if (selectedTeamId is not null) _teams.SelectedItem = rows.FirstOrDefault(x => x.TeamId == selectedTeamId);
    }

    private void EditSelectedScore()
    {
        if (_teams.SelectedItem is not EntryRow row || _questions.SelectedItem is not Round question) return;
        // Fetches the stored score and double-points flag so the dialog opens pre-filled.
        var (existingScore, existingDoublePoints) = _data.Score(row.TeamId, question.Id);
        var dialog = new ScoreDialogWindow(row.Name, existingScore, existingDoublePoints) { Owner = this };
        // A cancelled or closed dialog returns without saving, redrawing or raising
        // ResultsChanged.
        if (dialog.ShowDialog() != true) return;
        _data.SaveScore(row.TeamId, question.Id, dialog.Score, dialog.DoublePoints);
        // The grid is rebuilt before ResultsChanged fires, so it already shows the saved score
        // when listeners react.
        Refresh(row.TeamId);
        ResultsChanged?.Invoke(this, EventArgs.Empty);
    }
}
