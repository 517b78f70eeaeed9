// Stands in for the phone's display and touch screen: reads the Forms page that Android would show
// and turns it into text lines, and keeps what can be touched on it (buttons, fields, list rows, ...)
// so that typed commands reach the same Forms members a platform renderer calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TradeCensus.Device
{
    /// <summary>A control drawn by a platform renderer instead of the plain Forms reading below.</summary>
    interface IControlHost
    {
        /// <summary>A new reading of the screen begins.</summary>
        void Begin();

        /// <summary>Shows <paramref name="view"/> on <paramref name="screen"/> if a renderer is registered for it.</summary>
        bool Show(View view, Screen screen, string indent);
    }

    sealed class Target
    {
        public string Name;
        public Action Act;
    }

    sealed class Field
    {
        public string[] Names;
        public Action<string> Type;
    }

    /// <summary>One reading of the screen: its text and what can be touched on it.</summary>
    sealed class Screen
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<Target> Taps = new List<Target>();
        public readonly List<Field> Fields = new List<Field>();
        public readonly List<Action> Items = new List<Action>();
        /// <summary>The pages on screen, root first (Android shows them through their renderers).</summary>
        public readonly List<Page> Pages = new List<Page>();
        public FlyoutPage Flyout;

        readonly IControlHost _host;
        string _lastLabel;
        readonly Stack<Action> _tapScopes = new Stack<Action>();

        Screen(IControlHost host) { _host = host; }

        public string Text => string.Join(Environment.NewLine, Lines);

        public void Line(string indent, string text) => Lines.Add(indent + text);

        public void AddTap(string name, Action act)
        {
            if (!string.IsNullOrWhiteSpace(name))
                Taps.Add(new Target { Name = name.Trim(), Act = act });
        }

        public int AddItem(Action act)
        {
            Items.Add(act);
            return Items.Count;
        }

        public static Screen Read(Application app, IControlHost host)
        {
            var screen = new Screen(host);
            host?.Begin();
            if (app == null)
            {
                screen.Lines.Add("(home screen: the app is not running)");
                return screen;
            }
            var root = app.MainPage;
            if (root == null)
            {
                screen.Lines.Add("(blank screen)");
                return screen;
            }
            var page = screen.Leaf(root);
            screen.ShowPage(page);
            return screen;
        }

        Page Leaf(Page page)
        {
            if (!Pages.Contains(page))
                Pages.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    Flyout = flyout;
                    if (flyout.Flyout != null)
                        Pages.Add(flyout.Flyout);
                    return flyout.Detail == null ? page : Leaf(flyout.Detail);
                case NavigationPage navigation:
                    return navigation.CurrentPage == null ? page : Leaf(navigation.CurrentPage);
                default:
                    return page;
            }
        }

        void ShowPage(Page page)
        {
            Lines.Add($"=== {page.GetType().Name}: {page.Title} ===");
            var bar = new List<string>();
            var navigation = page.Parent as NavigationPage;
            if (Flyout != null && Flyout.IsPresented)
            {
                Lines.Add("[menu open] ('menu' or 'back' closes it)");
                if (!string.IsNullOrEmpty(Flyout.Flyout?.Title))
                    Lines.Add(Flyout.Flyout.Title);
                ShowContent(Flyout.Flyout, "  ");
                return;
            }
            if (Flyout != null && (navigation == null || navigation.StackDepth <= 1))
                bar.Add("[menu]");
            if (navigation != null && navigation.StackDepth > 1 && NavigationPage.GetHasBackButton(page))
                bar.Add("[< back]");
            for (Element e = page; e != null; e = e.Parent)
            {
                if (e is Page p)
                    foreach (var item in p.ToolbarItems)
                    {
                        bar.Add($"[{item.Text}]{(item.IsEnabled ? "" : " (disabled)")}");
                        var menuItem = item;
                        AddTap(item.Text, () => ((IMenuItemController)menuItem).Activate());
                    }
            }
            if (bar.Count > 0)
                Lines.Add(string.Join(" ", bar));
            if (page.IsBusy)
                Lines.Add("(busy)");
            ShowContent(page, "  ");
        }

        void ShowContent(Page page, string indent)
        {
            if (page is ContentPage content)
            {
                if (content.Content != null)
                    Show(content.Content, indent);
            }
            else if (page != null)
            {
                ShowChildren(page, indent);
            }
        }

        /// <summary>Shows one element and what it holds.</summary>
        public void Show(Element element, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view && _host != null && _host.Show(view, this, indent))
                return;

            // A tap gesture on a view makes the labels and images inside it tappable by their text
            // or file name; because the scopes form a stack, the innermost gesture is the one that
            // runs.
            var tap = TapOf(element as View);
            if (tap != null)
                _tapScopes.Push(tap);
            try
            {
                ShowOne(element, indent);
            }
            finally
            {
                if (tap != null)
                    _tapScopes.Pop();
            }
        }

        static Action TapOf(View view)
        {
            var gesture = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (gesture == null)
                return null;
            return () => gesture.SendTapped(view);
        }

        string Off(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

        void ShowOne(Element element, string indent)
        {
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrWhiteSpace(text))
                        return;
                    if (_tapScopes.Count > 0)
                    {
                        Line(indent, $"[{text}]");
                        AddTap(text, _tapScopes.Peek());
                    }
                    else
                        Line(indent, text);
                    _lastLabel = text;
                    return;
                case Button button:
                    Line(indent, $"[button] {button.Text}{Off(button)}");
                    AddTap(button.Text, () => ((IButtonController)button).SendClicked());
                    return;
                case Entry entry:
                    ShowField(indent, "entry", entry, entry.Placeholder, entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text, t => entry.Text = t);
                    return;
                case Editor editor:
                    ShowField(indent, "editor", editor, editor.Placeholder, editor.Text, t => editor.Text = t);
                    return;
                case SearchBar search:
                    ShowField(indent, "search", search, search.Placeholder, search.Text, t =>
                    {
                        search.Text = t;
                        ((ISearchBarController)search).OnSearchButtonPressed();
                    });
                    return;
                case Picker picker:
                    Line(indent, $"[picker{(string.IsNullOrEmpty(picker.Title) ? "" : " " + picker.Title)}] {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)")}{Off(picker)}");
                    // Unlike Android, which lists a picker's items in a dialog when the picker is
                    // tapped, every item is printed under the picker at once and chosen with
                    // 'select <n>'; a disabled picker ignores the choice.
                    for (int i = 0; i < picker.Items.Count; i++)
                    {
                        var index = i;
                        var number = AddItem(() => { if (picker.IsEnabled) picker.SelectedIndex = index; });
                        Line(indent + "  ", $"{number}) {picker.Items[i]}");
                    }
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Line(indent, "(busy...)");
                    return;
                case Image image:
                    // An image outside a tap gesture is not printed at all; inside one it shows
                    // its file name, or 'image' when its source is not a file.
                    if (_tapScopes.Count > 0)
                    {
                        var file = (image.Source as FileImageSource)?.File ?? "image";
                        Line(indent, $"[image {file}]");
                        AddTap(System.IO.Path.GetFileNameWithoutExtension(file), _tapScopes.Peek());
                    }
                    return;
                case ListView list:
                    ShowList(list, indent);
                    return;
                case Grid grid:
                    // A grid's visible children are grouped by row in row order, and ShowRow
                    // orders each group by column; column spans and sizes play no part.
                    foreach (var row in grid.Children.Where(c => c.IsVisible).GroupBy(Grid.GetRow).OrderBy(g => g.Key))
                        ShowRow(row, indent);
                    return;
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    ShowRow(stack.Children, indent);
                    return;
                default:
                    ShowChildren(element, indent);
                    return;
            }
        }

        void ShowChildren(Element element, string indent)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Show(child, indent);
        }

        /// <summary>Shows side-by-side children on one line when each of them is one line.</summary>
        void ShowRow(IEnumerable<View> children, string indent)
        {
            var start = Lines.Count;
            var single = true;
            foreach (var child in children.OrderBy(Grid.GetColumn))
            {
                var before = Lines.Count;
                Show(child, indent);
                single &= Lines.Count - before <= 1;
            }
            if (single && Lines.Count - start > 1)
            {
                // For example, the labels 'Total' and '12' side by side would give two lines,
                // which are joined here into 'Total  12'.
                var added = Lines.Skip(start).Select(l => l.Trim()).ToList();
                Lines.RemoveRange(start, added.Count);
                Line(indent, string.Join("  ", added));
            }
        }

        public void ShowField(string indent, string kind, VisualElement field, string placeholder, string text, Action<string> type)
        {
            // A field is shown with its placeholder, else the label printed last before it, else
            // its kind; Names also holds its AutomationId, so 'type' can reach it by any of these.
            var name = placeholder ?? _lastLabel ?? kind;
            Line(indent, $"[{kind}] {name}: {text}{Off(field)}");
            Fields.Add(new Field
            {
                Names = new[] { placeholder, _lastLabel, field.AutomationId, kind }.Where(n => !string.IsNullOrWhiteSpace(n)).ToArray(),
                Type = t => { if (field.IsEnabled) type(t); }
            });
        }

        /// <summary>The text of a cell, its controls shown on one line.</summary>
        string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return string.IsNullOrEmpty(text.Detail) ? text.Text : $"{text.Text} | {text.Detail}";
                case ViewCell view:
                    return Inline(view.View);
                default:
                    return cell?.ToString();
            }
        }

        string Inline(Element element)
        {
            if (element == null)
                return "";
            var start = Lines.Count;
            Show(element, "");
            var added = Lines.Skip(start).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            Lines.RemoveRange(start, Lines.Count - start);
            return string.Join(" | ", added);
        }

        void ShowList(ListView list, string indent)
        {
            var controller = (IListViewController)list;
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < templated.Count; i++)
            {
                var cell = templated[i];
                int index = i;
                // A row tap goes through NotifyRowTapped, the same controller call a platform list
                // renderer makes on a click, so selection and tap events come from Forms itself.
                Row(indent, CellText(cell), () => controller.NotifyRowTapped(index, cell), list.SelectedItem != null && Equals(cell.BindingContext, list.SelectedItem));
            }
        }

        /// <summary>A numbered row: selected by its number, or tapped by its text.</summary>
        void Row(string indent, string text, Action tap, bool selected)
        {
            var number = AddItem(tap);
            AddTap(text, tap);
            Line(indent, $"{number}. {text}{(selected ? " (selected)" : "")}");
        }

        /// <summary>Finds what <paramref name="name"/> names: exact first, then the start, then anywhere in the text.</summary>
        public static T Find<T>(IEnumerable<T> candidates, Func<T, IEnumerable<string>> names, string name)
        {
            var list = candidates.ToList();
            name = name.Trim();
            Func<string, bool>[] tests =
            {
                n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase),
                n => n.StartsWith(name, StringComparison.OrdinalIgnoreCase),
                n => n.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0,
            };
            foreach (var test in tests)
            {
                var found = list.FirstOrDefault(c => names(c).Any(n => n != null && test(n)));
                if (found != null)
                    return found;
            }
            return default(T);
        }
    }
}
