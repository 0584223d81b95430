/*
 * Drives the audience-facing window, which shows either a slide image with an optional countdown
 * badge or a ranked score list split into pages. ShowScores replaces the standings, resets to the
 * first page and starts a five-second timer only when there is more than one page; each tick
 * advances the page and redraws. ShowImage remembers the slide path so that CloseScores can return
 * to it. The badge is re-fitted to the displayed image whenever the slide or the surface size
 * changes. On construction the window covers the second monitor when one exists.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace TriviaNightPlayer
{
    public sealed record AudienceStanding(int Rank, string Name, int Total);

    public sealed record AudienceMessage(
        string Command,
        string? ImagePath = null,
        List<AudienceStanding>? Standings = null,
        int ScoreboardTeamsPerPage = 7,
        int TimerSeconds = 0,
        bool TimerVisible = false);

    public partial class AudienceWindow : Window
    {
        /// <summary>
        /// Started only by ShowScores, and only when the standings span more than one page.
        /// </summary>
        private readonly DispatcherTimer _scoreTimer = new() { Interval = TimeSpan.FromSeconds(5) };
        private IReadOnlyList<AudienceStanding> _standings = Array.Empty<AudienceStanding>();
        private string? _lastSlidePath;
        private int _scorePage;
        private int _teamsPerPage = 7;
        private bool _timerVisible;

        public AudienceWindow()
        {
            InitializeComponent();
            _scoreTimer.Tick += (_, _) =>
            {
                // Wraps back to the first page, e.g. with a page count of 3 the pages go 0, 1, 2,
                // 0.
                _scorePage = (_scorePage + 1) % ScorePaging.PageCount(_standings.Count, _teamsPerPage);
                RenderScorePage();
            };
            // Stops the timer so no further ticks try to redraw the closed window.
            Closed += (_, _) => _scoreTimer.Stop();

            var monitors = MonitorBounds.All();
            if (monitors.Count > 1)
            {
                // Uses the second entry in monitor enumeration order.
                var b = monitors[1];
                // The bounds are physical pixels; the window is placed in device-independent units.
                var dpi = VisualTreeHelper.GetDpi(this);
                Left = b.Left / dpi.DpiScaleX; Top = b.Top / dpi.DpiScaleY;
                Width = (b.Right - b.Left) / dpi.DpiScaleX; Height = (b.Bottom - b.Top) / dpi.DpiScaleY;
            }
            else
            {
                // With a single monitor, falls back to an ordinary bordered, resizable window.
                Width = 800; Height = 450;
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
            }
        }

        public void ShowScores(IReadOnlyList<AudienceStanding> standings, int teamsPerPage)
        {
            _scoreTimer.Stop();
            _standings = standings;
            _teamsPerPage = ScorePaging.NormalizePageSize(teamsPerPage);
            _scorePage = 0;
            SlideImage.Visibility = Visibility.Collapsed;
            TextPanel.Visibility = Visibility.Visible;
            TimerBadge.Visibility = Visibility.Collapsed;
            RenderScorePage();
            if (ScorePaging.PageCount(_standings.Count, _teamsPerPage) > 1) _scoreTimer.Start();
        }

        private void RenderScorePage()
        {
            Headline.Text = "Q & A Player Scores";
            var pages = ScorePaging.PageCount(_standings.Count, _teamsPerPage);
            ScorePageText.Text = pages > 1 ? $"Page {_scorePage + 1} of {pages}" : "";
            Lines.Items.Clear();
            var page = ScorePaging.Page(_standings, _teamsPerPage, _scorePage);
            // Before layout, ActualHeight is 0, so the window Height is used instead; the result
            // is never below 250.
            var boundedBodyHeight = Math.Max(250, TextPanel.ActualHeight > 0 ? TextPanel.ActualHeight - 100 : Height - 160);
            // Example: a 1000-high panel gives a body of 900, and 7 teams per page give
            // floor(900/7) - 4 = 124 per row; the font is 124 * 0.75 = 93, clamped to 88.
            var rowHeight = Math.Max(38, Math.Floor(boundedBodyHeight / Math.Max(1, _teamsPerPage)) - 4);
            var fontSize = Math.Clamp(rowHeight * 0.75, 30, 88);
            foreach (var standing in page)
            {
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
                var left = new TextBlock { Text = $"{standing.Rank}.", Foreground = Brushes.White, FontSize = fontSize, VerticalAlignment = VerticalAlignment.Center };
                var name = new TextBlock { Text = standing.Name, Foreground = Brushes.White, FontSize = fontSize, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
                var total = new TextBlock { Text = standing.Total.ToString(), Foreground = Brushes.White, FontSize = fontSize, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Right, VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(left, 0); Grid.SetColumn(name, 1); Grid.SetColumn(total, 2);
                grid.Children.Add(left); grid.Children.Add(name); grid.Children.Add(total);
                // Only ranks 1 to 3 get their own colour, and tied ranks share it; every other
                // rank shares one colour.
                var rowColor = standing.Rank switch { 1 => "#73572B", 2 => "#49424A", 3 => "#65402F", _ => "#3C2330" };
                Lines.Items.Add(new Border { Background = (Brush)new BrushConverter().ConvertFromString(rowColor)!, CornerRadius = new CornerRadius(6), Height = rowHeight, Padding = new Thickness(15,0,15,0), Margin = new Thickness(0,2,0,2), Child = grid });
            }
        }

        private void TextPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Redraws only while scores are shown, so the row heights follow the new panel size.
            if (TextPanel.Visibility == Visibility.Visible) RenderScorePage();
        }

        public void CloseScores()
        {
            _scoreTimer.Stop();
            // Returns to the last slide if its file still exists; otherwise it clears the whole
            // surface.
            if (_lastSlidePath != null && File.Exists(_lastSlidePath)) ShowImage(_lastSlidePath);
            else
            {
                SlideImage.Visibility = Visibility.Collapsed;
                TextPanel.Visibility = Visibility.Collapsed;
                TimerBadge.Visibility = Visibility.Collapsed;
            }
        }

        public void ShowImage(string path)
        {
            _scoreTimer.Stop();
            _lastSlidePath = path;
            var b = new BitmapImage();
            // OnLoad reads the whole file during EndInit, so the file is not kept open afterwards.
            b.BeginInit(); b.CacheOption = BitmapCacheOption.OnLoad; b.UriSource = new Uri(path); b.EndInit();
            SlideImage.Source = b;
            // Returns early if the surface has not been laid out yet; the surface SizeChanged
            // handler repositions the badge later.
            PositionTimerOverSlide();
            SlideImage.Visibility = Visibility.Visible;
            TextPanel.Visibility = Visibility.Collapsed;
            TimerBadge.Visibility = _timerVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowTimer(int seconds, bool visible)
        {
            _timerVisible = visible;
            TimerDisplay.Text = CountdownClock.Format(Math.Max(0, seconds));
            // While scores are shown, the badge stays hidden, but the stored flag lets ShowImage
            // restore it.
            TimerBadge.Visibility = visible && TextPanel.Visibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
        }
        private void AudienceSurface_SizeChanged(object sender, SizeChangedEventArgs e) => PositionTimerOverSlide();

        private void PositionTimerOverSlide()
        {
            if (SlideImage.Source is not BitmapSource image || AudienceSurface.ActualWidth <= 0 || AudienceSurface.ActualHeight <= 0
                || image.PixelWidth <= 0 || image.PixelHeight <= 0) return;
            // Computes the rectangle the image fills when scaled uniformly and centred, e.g. a
            // 1920x1080 image on a 1920x1200 surface gives scale 1 and a top offset of 60.
            var scale = Math.Min(AudienceSurface.ActualWidth / image.PixelWidth, AudienceSurface.ActualHeight / image.PixelHeight);
            var imageWidth = image.PixelWidth * scale;
            var imageHeight = image.PixelHeight * scale;
            var left = (AudienceSurface.ActualWidth - imageWidth) / 2;
            var top = (AudienceSurface.ActualHeight - imageHeight) / 2;
            // The badge sits at fixed fractions of the displayed image, so it keeps the same
            // relative spot at any size: 39% across, 1.8% down, 12% wide and 8.4% tall.
            TimerBadge.Margin = new Thickness(left + imageWidth * 0.39, top + imageHeight * 0.018, 0, 0);
            TimerBadge.Width = imageWidth * 0.12;
            TimerBadge.Height = imageHeight * 0.084;
            TimerDisplay.FontSize = imageHeight * 0.061;
            TimerBadge.CornerRadius = new CornerRadius(Math.Max(4, imageHeight * 0.012));
        }
    }

}
