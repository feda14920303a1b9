using Csbehere.Data.Other;
using MilaLio.Data;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Csbehere.Modules.MonthOverview
{
    /// <summary>
    /// Draws a PersonDayVM (its DataContext) as a bar over the day: shifts outlined, block presence
    /// below the pass presence, the day's processed time as text. A click on a presence edits it, a
    /// click elsewhere inserts a presence there; the right button adds a vacation for the selected days.
    /// </summary>
    public class PersonDayVisualHost : FrameworkElement
    {
        private static readonly Brush PassBrush = Brushes.SteelBlue, OpenBrush = Brushes.LightSkyBlue, BlockBrush = Brushes.Orange, NotAuthBrush = Brushes.Red;

        public PersonDayVisualHost()
        {
            Height = 24;
            DataContextChanged += (s, e) => InvalidateVisual();
        }

        private PersonDayVM Day => DataContext as PersonDayVM;

        private double X(System.DateTime t) => ActualWidth * ((t - Day.Day.From).Ticks / (double)(Day.Day.To - Day.Day.From).Ticks);

        private Rect Bar(Interval i, double top, double height) => new Rect(X(i.From), top, System.Math.Max(1, X(i.To) - X(i.From)), height);

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (Day == null)
                return;
            var h = ActualHeight;
            foreach (var s in Day.ShiftTime ?? Enumerable.Empty<Interval>())
                dc.DrawRectangle(null, new Pen(Brushes.Gray, 1), Bar(s.Intersect(Day.Day), 0, h));
            foreach (var p in Day.Holidays)
                dc.DrawRectangle(p.PersonPresence.AuthorizationState == AuthState.NotAuthorized ? NotAuthBrush : BlockBrush, null, Bar(p.IntervalInDay, h / 2, h / 2));
            foreach (var p in Day.Presence)
                dc.DrawRectangle(p.IsRightOpen ? OpenBrush : PassBrush, null, Bar(p.IntervalInDay, 2, h / 2 - 2));
            dc.DrawText(new FormattedText(Day.ProcessedPresenceInDayStr, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), 10, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip), new Point(2, h / 2));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Day == null || ActualWidth <= 0)
                return;
            var x = e.GetPosition(this).X;
            var hit = Day.Presence.Cast<PersonDayPresence>().Concat(Day.Holidays).FirstOrDefault(p => X(p.IntervalInDay.From) <= x && x <= X(p.IntervalInDay.To));
            if (hit != null)
                hit.Edit();
            else
                Day.ShowInsertDialog(x / ActualWidth);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            if (Day == null)
                return;
            var day = Day;
            DependencyObject grid = this;
            while (grid != null && !(grid is DataGrid))
                grid = VisualTreeHelper.GetParent(grid);
            var selected = (grid as DataGrid)?.SelectedItems as ObservableCollection<object>;
            if (selected != null && !selected.All(i => i is GridDayRowVM))
                selected = null;
            var item = new MenuItem { Header = "Přidat blokovou prezenci" };
            item.Click += (s, a) => day.AddVacation.Execute(selected);
            new ContextMenu { Items = { item }, PlacementTarget = this, IsOpen = true };
            e.Handled = true;
        }
    }
}
