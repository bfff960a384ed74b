// Stand-in for the Tabalonia library's TabsControl: a TabControl with an add button and a close
// button on each tab, written from how CrossLangDevStudio uses it.
using System.Collections;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Tabalonia.Events;

namespace Tabalonia.Controls;

public class TabsControl : TabControl
{
    public static readonly StyledProperty<Func<object>?> NewItemFactoryProperty =
        AvaloniaProperty.Register<TabsControl, Func<object>?>(nameof(NewItemFactory));
    public static readonly StyledProperty<EventHandler<CloseLastTabEventArgs>?> LastTabClosedActionProperty =
        AvaloniaProperty.Register<TabsControl, EventHandler<CloseLastTabEventArgs>?>(nameof(LastTabClosedAction));
    public static readonly StyledProperty<EventHandler<TabClosingEventArgs>?> TabClosingProperty =
        AvaloniaProperty.Register<TabsControl, EventHandler<TabClosingEventArgs>?>(nameof(TabClosing));
    public static readonly StyledProperty<bool> ShowDefaultAddButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultAddButton));
    public static readonly StyledProperty<bool> ShowDefaultCloseButtonProperty =
        AvaloniaProperty.Register<TabsControl, bool>(nameof(ShowDefaultCloseButton));

    public Func<object>? NewItemFactory { get => GetValue(NewItemFactoryProperty); set => SetValue(NewItemFactoryProperty, value); }
    public EventHandler<CloseLastTabEventArgs>? LastTabClosedAction { get => GetValue(LastTabClosedActionProperty); set => SetValue(LastTabClosedActionProperty, value); }
    public EventHandler<TabClosingEventArgs>? TabClosing { get => GetValue(TabClosingProperty); set => SetValue(TabClosingProperty, value); }
    public bool ShowDefaultAddButton { get => GetValue(ShowDefaultAddButtonProperty); set => SetValue(ShowDefaultAddButtonProperty, value); }
    public bool ShowDefaultCloseButton { get => GetValue(ShowDefaultCloseButtonProperty); set => SetValue(ShowDefaultCloseButtonProperty, value); }

    protected override Type StyleKeyOverride => typeof(TabControl);

    public TabsControl()
    {
        // The tab strip here is a plain horizontal StackPanel, so tabs cannot be dragged to
        // reorder them, unlike Tabalonia, whose tabs can be dragged to a new position.
        Template = new FuncControlTemplate<TabsControl>((control, scope) =>
        {
            var add = new Button { Content = "+", VerticalAlignment = VerticalAlignment.Center, [!IsVisibleProperty] = control[!ShowDefaultAddButtonProperty] };
            add.Click += (_, _) => AddItem();
            var strip = new StackPanel { Orientation = Orientation.Horizontal };
            strip.Children.Add(new ItemsPresenter { Name = "PART_ItemsPresenter", [!ItemsPresenter.ItemsPanelProperty] = control[!ItemsPanelProperty] }.RegisterInNameScope(scope));
            strip.Children.Add(add);
            var content = new ContentPresenter
            {
                Name = "PART_SelectedContentHost",
                [!ContentPresenter.ContentProperty] = control[!SelectedContentProperty],
                [!ContentPresenter.ContentTemplateProperty] = control[!SelectedContentTemplateProperty],
            }.RegisterInNameScope(scope);
            var header = new ScrollViewer { Content = strip, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
            Grid.SetRow(content, 1);
            return new Grid { RowDefinitions = new RowDefinitions("Auto,*"), Children = { header, content } };
        });
    }

    /// <summary>
    /// Each tab shows its ItemTemplate header followed by a close button.
    /// </summary>
    protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
    {
        base.PrepareContainerForItemOverride(container, item, index);
        if (container is TabItem tab)
        {
            tab.HeaderTemplate = new FuncDataTemplate<object>((data, _) =>
            {
                var close = new Button { Content = "×", Margin = new Thickness(8, 0, 0, 0), Padding = new Thickness(6, 0), [!IsVisibleProperty] = this[!ShowDefaultCloseButtonProperty] };
                close.Click += (_, _) => CloseItem(close.DataContext);
                return new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { new ContentControl { [!ContentControl.ContentProperty] = new Binding(), ContentTemplate = ItemTemplate, VerticalAlignment = VerticalAlignment.Center }, close }
                };
            });
        }
    }

    /// <summary>
    /// Adds the item NewItemFactory makes to ItemsSource and selects it.
    /// </summary>
    public void AddItem()
    {
        if (NewItemFactory?.Invoke() is { } item && ItemsSource is IList list)
        {
            list.Add(item);
            SelectedItem = item;
        }
    }

    /// <summary>
    /// Asks TabClosing, then removes the item unless it was cancelled; closing the last one calls
    /// LastTabClosedAction.
    /// </summary>
    public void CloseItem(object? item)
    {
        var args = new TabClosingEventArgs(item);
        TabClosing?.Invoke(this, args);
        if (args.Cancel || ItemsSource is not IList list)
            return;
        list.Remove(item);
        if (list.Count == 0)
            LastTabClosedAction?.Invoke(this, new CloseLastTabEventArgs());
    }
}
