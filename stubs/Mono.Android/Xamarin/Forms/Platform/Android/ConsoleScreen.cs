// Stands in for the Xamarin.Forms Android renderers: instead of drawing the page it writes it as
// text, one line per visible element (title, toolbar, tabs, labels, entries, pickers, switches,
// check boxes, radio buttons, buttons, activity and progress, list rows with their bound values,
// alerts and action sheets), and notes what can be tapped, typed into or toggled.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>What a command can act on.</summary>
    internal enum ControlKind
    {
        Tap,
        Field,
        Toggle
    }

    /// <summary>One element a command can reach, with the texts that name it.</summary>
    internal sealed class ScreenControl
    {
        public ControlKind Kind;
        public Element Element;
        public List<string> Names = new List<string>();
        public Action<string> Act;

        /// <summary>Matches one of its names, or the element's x:Name.</summary>
        public bool IsNamed(string name, bool exact)
        {
            foreach (string own in Names)
            {
                if (string.IsNullOrWhiteSpace(own))
                {
                    continue;
                }
                if (exact ? string.Equals(own.Trim(), name, StringComparison.OrdinalIgnoreCase)
                          : own.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return exact && Element != null && HasXName(Element, name);
        }

        static bool HasXName(Element element, string name)
        {
            for (Element scopeOwner = element; scopeOwner != null; scopeOwner = scopeOwner.Parent)
            {
                INameScope scope = NameScope.GetNameScope(scopeOwner);
                if (scope != null && ReferenceEquals(scope.FindByName(name), element))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>The text of one screen and the controls on it.</summary>
    internal sealed class ConsoleScreen
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<ScreenControl> Controls = new List<ScreenControl>();

        /// <summary>A caption this part showed that the part before it wrote as a label.</summary>
        string takenCaption;

        /// <summary>The label after this part on its row, whose text this part showed as its caption.</summary>
        Label takenNextLabel;

        public string Text
        {
            get { return string.Join(System.Environment.NewLine, Lines); }
        }

        /// <summary>Writes the page the user sees (leaf of the chain), and the alert on top of it.</summary>
        public static ConsoleScreen Of(IList<Page> chain, object alert)
        {
            ConsoleScreen screen = new ConsoleScreen();
            if (chain.Count == 0)
            {
                screen.Lines.Add("== (no page) ==");
            }
            else
            {
                screen.WritePage(chain);
            }
            if (alert != null)
            {
                screen.WriteAlert(alert);
            }
            return screen;
        }

        void WritePage(IList<Page> chain)
        {
            Page page = chain[chain.Count - 1];
            string title = string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title.Trim();
            bool canGoBack = chain.OfType<NavigationPage>().Any(n => n.Navigation.NavigationStack.Count > 1)
                             || (chain[0].Navigation.ModalStack.Count > 0);
            Lines.Add("== " + title + " ==" + (canGoBack ? "  (back)" : ""));

            foreach (Page container in chain)
            {
                if (container is MultiPage<Page> tabs)
                {
                    WriteTabs(tabs);
                }
            }

            List<ToolbarItem> toolbar = chain.Reverse().SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
            {
                List<string> shown = new List<string>();
                foreach (ToolbarItem item in toolbar)
                {
                    string icon = (item.IconImageSource as FileImageSource)?.File;
                    string text = !string.IsNullOrEmpty(item.Text) ? item.Text : icon ?? item.AutomationId ?? "?";
                    shown.Add("[" + text + "]" + (item.IsEnabled ? "" : " (disabled)"));
                    ToolbarItem target = item;
                    AddControl(ControlKind.Tap, item, _ => ((IMenuItemController)target).Activate(), item.Text, icon, item.AutomationId);
                }
                Lines.Add("toolbar: " + string.Join(" ", shown));
            }

            if (page.IsBusy)
            {
                Lines.Add("(busy)");
            }

            if (page is ContentPage content && content.Content != null)
            {
                Write(content.Content);
            }
        }

        void WriteTabs(MultiPage<Page> tabs)
        {
            List<string> shown = new List<string>();
            foreach (Page tab in tabs.Children)
            {
                string title = tab.Title ?? tab.GetType().Name;
                shown.Add(ReferenceEquals(tab, tabs.CurrentPage) ? "[*" + title + "*]" : "[" + title + "]");
                Page target = tab;
                AddControl(ControlKind.Tap, tab, _ => tabs.CurrentPage = target, title);
            }
            Lines.Add("tabs: " + string.Join(" ", shown));
        }

        void WriteAlert(object alert)
        {
            if (alert is AlertArguments a)
            {
                Lines.Add("-- alert: " + a.Title + " --");
                if (!string.IsNullOrEmpty(a.Message))
                {
                    Lines.Add(a.Message);
                }
            }
            else
            {
                Lines.Add("-- choose: " + ((ActionSheetArguments)alert).Title + " --");
            }
            Lines.Add("answer: " + string.Join(" ", AnswersOf(alert).Select(b => "[" + b + "]")));
        }

        /// <summary>The buttons of an alert or action sheet, and the result each gives.</summary>
        public static IEnumerable<string> AnswersOf(object alert)
        {
            if (alert is AlertArguments a)
            {
                return new[] { a.Accept, a.Cancel }.Where(b => b != null);
            }
            ActionSheetArguments s = (ActionSheetArguments)alert;
            return (s.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null);
        }

        ScreenControl AddControl(ControlKind kind, Element element, Action<string> act, params string[] names)
        {
            ScreenControl control = new ScreenControl { Kind = kind, Element = element, Act = act };
            control.Names.AddRange(names.Where(n => !string.IsNullOrWhiteSpace(n)));
            Controls.Add(control);
            return control;
        }

        void Write(Element element)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }
            int firstLine = Lines.Count;
            switch (element)
            {
                case Label label:
                    string text = TextOf(label);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        Lines.Add(text);
                    }
                    break;
                case InputView input:
                    WriteInput(input);
                    break;
                case Picker picker:
                    WritePicker(picker);
                    break;
                case Switch toggle:
                    WriteToggle(toggle, toggle.IsToggled, () => toggle.IsToggled = !toggle.IsToggled);
                    break;
                case CheckBox check:
                    WriteToggle(check, check.IsChecked, () => check.IsChecked = !check.IsChecked);
                    break;
                case RadioButton radio:
                    string option = radio.Content?.ToString();
                    Lines.Add("(" + (radio.IsChecked ? "o" : " ") + ") " + option + Disabled(radio));
                    AddControl(ControlKind.Tap, radio, _ => radio.IsChecked = true, option, radio.AutomationId);
                    AddControl(ControlKind.Toggle, radio, _ => radio.IsChecked = true, option, radio.AutomationId);
                    break;
                case Button button:
                    Lines.Add("<" + button.Text + ">" + Disabled(button));
                    AddControl(ControlKind.Tap, button, _ => Click(button), button.Text, button.AutomationId);
                    break;
                case ImageButton imageButton:
                    string name = imageButton.AutomationId ?? (imageButton.Source as FileImageSource)?.File ?? "image";
                    Lines.Add("<" + name + ">" + Disabled(imageButton));
                    AddControl(ControlKind.Tap, imageButton, _ => Click(imageButton), name);
                    break;
                case ActivityIndicator activity:
                    if (activity.IsRunning)
                    {
                        Lines.Add("(working...)");
                    }
                    break;
                case ProgressBar progress:
                    Lines.Add("progress " + Math.Round(progress.Progress * 100) + "%");
                    break;
                case ListView list:
                    WriteListView(list);
                    break;
                case ItemsView items:
                    WriteItemsView(items);
                    break;
                case ScrollView scroll:
                    Write(scroll.Content);
                    break;
                case ContentView contentView:
                    Write(contentView.Content);
                    break;
                case Grid grid:
                    foreach (IGrouping<int, View> row in grid.Children.GroupBy(Grid.GetRow).OrderBy(r => r.Key))
                    {
                        WriteRow(row.OrderBy(Grid.GetColumn));
                    }
                    break;
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    WriteRow(stack.Children);
                    break;
                case Layout<View> layout:
                    foreach (View child in layout.Children)
                    {
                        Write(child);
                    }
                    break;
                case Layout other:
                    foreach (Element child in ((IElementController)other).LogicalChildren)
                    {
                        Write(child);
                    }
                    break;
            }

            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                List<string> names = Lines.Skip(firstLine).ToList();
                names.Add(view.AutomationId);
                AddControl(ControlKind.Tap, view, _ =>
                {
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(view);
                    }
                }, names.ToArray());
            }
        }

        /// <summary>Views side by side: when each gives at most one line, they share one line.</summary>
        void WriteRow(IEnumerable<View> views)
        {
            List<ConsoleScreen> parts = new List<ConsoleScreen>();
            foreach (View view in views)
            {
                ConsoleScreen part = new ConsoleScreen();
                part.Write(view);
                if (parts.Count > 0 && ReferenceEquals(parts[parts.Count - 1].takenNextLabel, view))
                {
                    part.Lines.Clear();
                }
                if (part.takenCaption != null && parts.Count > 0 && parts[parts.Count - 1].Lines.SequenceEqual(new[] { part.takenCaption }))
                {
                    parts[parts.Count - 1].Lines.Clear();
                }
                parts.Add(part);
            }
            if (parts.All(p => p.Lines.Count <= 1))
            {
                List<string> texts = parts.SelectMany(p => p.Lines).ToList();
                if (texts.Count > 0)
                {
                    Lines.Add(string.Join(" | ", texts));
                }
            }
            else
            {
                Lines.AddRange(parts.SelectMany(p => p.Lines));
            }
            Controls.AddRange(parts.SelectMany(p => p.Controls));
        }

        void WriteInput(InputView input)
        {
            string caption = CaptionOf(input);
            string label = FirstOf(input.Placeholder, caption, input.AutomationId, input.GetType().Name.ToLowerInvariant());
            TakeCaption(input, caption, label);
            string value = input.Text ?? "";
            if (input is Entry entry && entry.IsPassword)
            {
                value = new string('*', value.Length);
            }
            Lines.Add(label + ": [" + value + "]" + Disabled(input));
            AddControl(ControlKind.Field, input, typed => input.Text = typed, input.Placeholder, caption, input.AutomationId);
        }

        void WritePicker(Picker picker)
        {
            string caption = CaptionOf(picker);
            string label = FirstOf(picker.Title, caption, picker.AutomationId, "picker");
            TakeCaption(picker, caption, label);
            string selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
            Lines.Add(label + ": [" + selected + "] choices: " + string.Join(" | ", picker.Items) + Disabled(picker));
            AddControl(ControlKind.Field, picker, typed =>
            {
                // A real Android picker offers its items in a dialog and takes no typed text; here
                // the text is matched first as a whole item and then as part of one, ignoring
                // case, and the picker throws when no item matches.
                int index = IndexOfText(picker.Items, typed);
                if (index < 0)
                {
                    throw new ArgumentException("no choice \"" + typed + "\"");
                }
                picker.SelectedIndex = index;
            }, picker.Title, caption, picker.AutomationId);
        }

        void WriteToggle(View view, bool on, Action flip)
        {
            string caption = CaptionOf(view);
            string label = FirstOf(caption, view.AutomationId, view.GetType().Name.ToLowerInvariant());
            TakeCaption(view, caption, label);
            Lines.Add("[" + (on ? "x" : " ") + "] " + label + Disabled(view));
            AddControl(ControlKind.Toggle, view, _ => flip(), caption, view.AutomationId);
        }

        void WriteListView(ListView list)
        {
            IListViewController controller = list;
            Write(controller.HeaderElement);
            ITemplatedItemsList<Cell> cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = cells.GetGroup(g);
                    string header = group.HeaderContent is TextCell headerCell ? headerCell.Text : group.Name;
                    if (!string.IsNullOrWhiteSpace(header))
                    {
                        Lines.Add("# " + header);
                    }
                    for (int i = 0; i < group.Count; i++)
                    {
                        int groupIndex = g, index = i;
                        Cell cell = group[i];
                        WriteCell(cell, () => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                {
                    int index = i;
                    Cell cell = cells[i];
                    WriteCell(cell, () => list.NotifyRowTapped(index, cell));
                }
            }
            Write(controller.FooterElement);
        }

        /// <summary>One list row: "- " and the values its cell shows.</summary>
        void WriteCell(Cell cell, Action tapRow)
        {
            ConsoleScreen part = new ConsoleScreen();
            switch (cell)
            {
                case TextCell text:
                    part.Lines.Add(string.IsNullOrEmpty(text.Detail) ? text.Text : text.Text + " | " + text.Detail);
                    break;
                case SwitchCell toggle:
                    part.Lines.Add("[" + (toggle.On ? "x" : " ") + "] " + toggle.Text);
                    part.AddControl(ControlKind.Toggle, toggle, _ => toggle.On = !toggle.On, toggle.Text);
                    break;
                case EntryCell entry:
                    part.Lines.Add(FirstOf(entry.Label, entry.Placeholder, "entry") + ": [" + entry.Text + "]");
                    part.AddControl(ControlKind.Field, entry, typed => entry.Text = typed, entry.Label, entry.Placeholder);
                    break;
                case ViewCell viewCell:
                    part.Write(viewCell.View);
                    break;
            }
            AddListRow(part, cell, cell.IsEnabled ? tapRow : null, cell.IsEnabled ? "" : " (disabled)");
        }

        void WriteItemsView(ItemsView items)
        {
            List<object> source = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            // Only a string EmptyView is shown; a view or template given as EmptyView shows
            // nothing here, where CollectionView on Android displays it.
            if (source.Count == 0 && items.EmptyView is string empty)
            {
                Lines.Add(empty);
            }
            foreach (object item in source)
            {
                DataTemplate template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                ConsoleScreen part = new ConsoleScreen();
                if (template?.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    view.Parent = items;
                    part.Write(view);
                }
                else
                {
                    part.Lines.Add(item?.ToString() ?? "");
                }
                Action select = null;
                if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                {
                    select = () => selectable.SelectedItem = item;
                }
                AddListRow(part, items, select, "");
            }
        }

        /// <summary>
        /// One list row: "- " and the texts part wrote, with part's controls; tap, when given, is
        /// named by each of the texts and by the whole row. A part without text gives no row.
        /// </summary>
        void AddListRow(ConsoleScreen part, Element element, Action tap, string suffix)
        {
            List<string> texts = part.Lines.Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
            if (texts.Count == 0)
            {
                return;
            }
            string row = string.Join(" | ", texts);
            Lines.Add("- " + row + suffix);
            Controls.AddRange(part.Controls);
            if (tap != null)
            {
                List<string> names = new List<string>(texts) { row };
                AddControl(ControlKind.Tap, element, _ => tap(), names.ToArray());
            }
        }

        /// <summary>
        /// When the control is shown with the caption of the label before it, that label's own
        /// line (just written, here or in the part beside it) is dropped; when with the caption of
        /// the label after it on its row, that label is not written (WriteRow).
        /// </summary>
        void TakeCaption(View view, string caption, string shownAs)
        {
            if (caption == null || caption != shownAs)
            {
                return;
            }
            if (LabelBefore(view) == null)
            {
                takenNextLabel = LabelAfter(view);
            }
            else if (Lines.Count > 0 && Lines[Lines.Count - 1] == caption)
            {
                Lines.RemoveAt(Lines.Count - 1);
            }
            else
            {
                takenCaption = caption;
            }
        }

        static void Click(VisualElement button)
        {
            // Throws for a disabled button, where a disabled native Android button ignores the tap
            // without an error.
            if (!button.IsEnabled)
            {
                throw new InvalidOperationException("it is disabled");
            }
            ((IButtonController)button).SendClicked();
        }

        static string Disabled(VisualElement element)
        {
            return element.IsEnabled ? "" : " (disabled)";
        }

        static string TextOf(Label label)
        {
            if (label.FormattedText != null)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }
            return label.Text;
        }

        /// <summary>
        /// The text of the label just before the element in its layout, else of the label just
        /// after it on the same row (a switch with its text on the right), if any.
        /// </summary>
        static string CaptionOf(View view)
        {
            Label label = LabelBefore(view) ?? LabelAfter(view);
            return label == null ? null : TextOf(label);
        }

        static Label LabelBefore(View view)
        {
            if (view.Parent is Layout<View> layout)
            {
                int index = layout.Children.IndexOf(view);
                if (index > 0 && layout.Children[index - 1] is Label label && label.IsVisible)
                {
                    return label;
                }
            }
            return null;
        }

        /// <summary>The label next after the element on its row, as WriteRow orders the row.</summary>
        static Label LabelAfter(View view)
        {
            List<View> row;
            switch (view.Parent)
            {
                case StackLayout stack when stack.Orientation == StackOrientation.Horizontal:
                    row = stack.Children.ToList();
                    break;
                case Grid grid:
                    row = grid.Children.Where(c => Grid.GetRow(c) == Grid.GetRow(view)).OrderBy(Grid.GetColumn).ToList();
                    break;
                default:
                    return null;
            }
            int index = row.IndexOf(view);
            return index + 1 < row.Count && row[index + 1] is Label label && label.IsVisible ? label : null;
        }

        static string FirstOf(params string[] texts)
        {
            return texts.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
        }

        internal static int IndexOfText(IList<string> options, string text)
        {
            for (int i = 0; i < options.Count; i++)
            {
                if (string.Equals(options[i], text, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            for (int i = 0; i < options.Count; i++)
            {
                if (options[i] != null && options[i].IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
