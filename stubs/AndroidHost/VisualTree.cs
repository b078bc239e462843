// Stands in for the Android phone's screen: what is drawn from the Forms element tree, and where a finger lands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CyleRia.AndroidHost
{
    /// <summary>
    /// Walks the visible elements of a page in visual-tree order: for a page in a NavigationPage
    /// its title bar (TitleView, toolbar items) first, then its content. List cells and
    /// CollectionView items are made from their templates, as the list renderers would.
    /// </summary>
    internal sealed class VisualTree
    {
        /// <summary>
        /// Most list rows made per list; a phone shows a screenful and makes the rest on scrolling.
        /// </summary>
        private const int MaxRows = 200;

        private readonly ConditionalWeakTable<Cell, RowInfo> _rows = new ConditionalWeakTable<Cell, RowInfo>();

        private readonly ConditionalWeakTable<ItemsView, ItemViews> _itemViews = new ConditionalWeakTable<ItemsView, ItemViews>();

        private readonly ConditionalWeakTable<Element, ItemInfo> _items = new ConditionalWeakTable<Element, ItemInfo>();

        private readonly Action<Exception, string> _onError;

        private readonly HashSet<string> _reported = new HashSet<string>();

        /// <summary>
        /// onError hears (once per kind) what the app's templates throw while rows are made; the
        /// row is left out.
        /// </summary>
        public VisualTree(Action<Exception, string> onError)
        {
            _onError = onError;
        }

        /// <summary>
        /// What an Android renderer does when it is made for an element: marks it platform-enabled,
        /// so Forms measures and lays it out. Done for the element and everything under it.
        /// </summary>
        public static void MarkRendered(Element element)
        {
            if (element == null)
            {
                return;
            }

            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.IsPlatformEnabled = true;
            }

            if (element is Page page)
            {
                MarkRendered(NavigationPage.GetTitleView(page));
            }

            if (element is ViewCell viewCell)
            {
                MarkRendered(viewCell.View);
                return;
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                MarkRendered(child);
            }
        }

        /// <summary>
        /// The visible elements under the page, the page first.
        /// </summary>
        public List<Element> Walk(Page page)
        {
            var result = new List<Element>();

            if (page == null)
            {
                return result;
            }

            result.Add(page);

            if (page.Parent is NavigationPage)
            {
                var titleView = NavigationPage.GetTitleView(page);
                if (titleView != null)
                {
                    Add(titleView, result);
                }

                foreach (var item in page.ToolbarItems)
                {
                    result.Add(item);
                }
            }

            foreach (var child in Children(page))
            {
                Add(child, result);
            }

            return result;
        }

        public List<string> Texts(Page page)
        {
            var texts = new List<string>();

            foreach (var element in Walk(page))
            {
                var text = TextOf(element);
                if (!string.IsNullOrWhiteSpace(text))
                {
                    texts.Add(text);
                }
            }

            return texts;
        }

        /// <summary>
        /// The text an element shows: a label's text (its spans joined), a button's, an entry's or
        /// editor's text (or its placeholder while empty; dots for a password), a toolbar item's, a
        /// text cell's.
        /// </summary>
        public static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return NativeSize.LabelText(label);
                case Button button:
                    return button.Text;
                case Entry entry:
                    if (string.IsNullOrEmpty(entry.Text))
                    {
                        return entry.Placeholder;
                    }

                    return entry.IsPassword ? new string('•', entry.Text.Length) : entry.Text;
                case Editor editor:
                    return string.IsNullOrEmpty(editor.Text) ? editor.Placeholder : editor.Text;
                case SearchBar searchBar:
                    return string.IsNullOrEmpty(searchBar.Text) ? searchBar.Placeholder : searchBar.Text;
                case MenuItem menuItem:
                    return menuItem.Text;
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " / " + textCell.Detail;
                case SwitchCell switchCell:
                    return switchCell.Text;
                case EntryCell entryCell:
                    return entryCell.Label;
                case Picker picker:
                    return picker.SelectedItem?.ToString() ?? picker.Title;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Texts a tap may name on an element: what it shows, and a control's own Text property
        /// (e.g. a frame-built button whose label shows it upper-cased).
        /// </summary>
        public static IEnumerable<string> TapTexts(Element element)
        {
            var shown = TextOf(element);
            if (shown != null)
            {
                yield return shown;
            }

            if (element is Span span)
            {
                yield return span.Text;
            }

            if (!(element is Label) && !(element is Button) && !(element is InputView) && !(element is MenuItem))
            {
                var property = element.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.PropertyType == typeof(string) && property.GetIndexParameters().Length == 0)
                {
                    yield return property.GetValue(element) as string;
                }
            }
        }

        /// <summary>
        /// The list row a cell was made for.
        /// </summary>
        public bool TryGetRow(Cell cell, out ListView listView, out int group, out int index)
        {
            if (_rows.TryGetValue(cell, out var row) && row.ListView.TryGetTarget(out listView))
            {
                group = row.Group;
                index = row.Index;
                return true;
            }

            listView = null;
            group = -1;
            index = -1;
            return false;
        }

        /// <summary>
        /// The CollectionView item an item view was made for.
        /// </summary>
        public bool TryGetItem(Element view, out ItemsView itemsView, out object item)
        {
            if (_items.TryGetValue(view, out var info) && info.ItemsView.TryGetTarget(out itemsView))
            {
                item = info.Item;
                return true;
            }

            itemsView = null;
            item = null;
            return false;
        }

        private void Add(Element element, List<Element> result)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                return;
            }

            result.Add(element);

            if (element is Label label && label.FormattedText != null)
            {
                foreach (var span in label.FormattedText.Spans)
                {
                    result.Add(span);
                }

                return;
            }

            foreach (var child in Children(element))
            {
                Add(child, result);
            }
        }

        private IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView listView:
                    return ListChildren(listView);
                case ItemsView itemsView:
                    return ItemsChildren(itemsView);
                case ViewCell viewCell:
                    return viewCell.View == null ? Enumerable.Empty<Element>() : new Element[] { viewCell.View };
                case Cell _:
                    return Enumerable.Empty<Element>();
                default:
                    return ((IElementController)element).LogicalChildren.ToList();
            }
        }

        private IEnumerable<Element> ListChildren(ListView listView)
        {
            var controller = (IListViewController)listView;
            var children = new List<Element>();

            if (controller.HeaderElement != null)
            {
                children.Add(controller.HeaderElement);
            }

            var templated = ((ITemplatedItemsView<Cell>)listView).TemplatedItems;
            var rows = 0;

            if (listView.IsGroupingEnabled)
            {
                for (var group = 0; group < templated.Count && rows < MaxRows; group++)
                {
                    var groupList = templated.GetGroup(group);
                    if (groupList == null)
                    {
                        continue;
                    }

                    if (groupList.HeaderContent != null)
                    {
                        children.Add(groupList.HeaderContent);
                    }

                    for (var index = 0; index < groupList.Count && rows < MaxRows; index++, rows++)
                    {
                        var cell = MakeRow(listView, () => groupList[index]);
                        if (cell != null)
                        {
                            Remember(cell, listView, group, index);
                            children.Add(cell);
                        }
                    }
                }
            }
            else
            {
                for (var index = 0; index < templated.Count && rows < MaxRows; index++, rows++)
                {
                    var cell = MakeRow(listView, () => templated[index]);
                    if (cell != null)
                    {
                        Remember(cell, listView, -1, index);
                        children.Add(cell);
                    }
                }
            }

            if (controller.FooterElement != null)
            {
                children.Add(controller.FooterElement);
            }

            return children;
        }

        /// <summary>
        /// A row as the list renderer makes it; what the app's template or bindings throw is
        /// reported, as Android's handler would log it, and the row is left out.
        /// </summary>
        private T MakeRow<T>(Element list, Func<T> make) where T : class
        {
            try
            {
                var made = make();
                MarkRendered(made as Element);
                return made;
            }
            catch (Exception exception)
            {
                var kind = list.GetType().FullName + ": " + exception.GetType().FullName + ": " + exception.Message;
                if (_reported.Add(kind))
                {
                    _onError?.Invoke(exception, "making a row of " + list.GetType().Name);
                }

                return null;
            }
        }

        private void Remember(Cell cell, ListView listView, int group, int index)
        {
            _rows.AddOrUpdate(cell, new RowInfo { ListView = new WeakReference<ListView>(listView), Group = group, Index = index });
        }

        private IEnumerable<Element> ItemsChildren(ItemsView itemsView)
        {
            var children = new List<Element>();

            // Only a Header that is itself a View is shown here, and the Footer below is handled
            // the same way. Xamarin.Forms on Android also shows a string Header or Footer as text,
            // and builds one from HeaderTemplate or FooterTemplate. Those cases are left out of
            // this walk.
            if (itemsView is StructuredItemsView structured && structured.Header is View header)
            {
                children.Add(header);
            }

            // ItemsSource is walked here as one flat list, and IsGrouped is not checked. For a
            // grouped CollectionView, each group becomes one item with no group header or footer.
            // The Forms Android renderer instead shows each group's header, then its items, then
            // its footer.
            var items = itemsView.ItemsSource?.Cast<object>().Take(MaxRows).ToList() ?? new List<object>();

            if (items.Count == 0)
            {
                // EmptyViewTemplate is not used here, so an EmptyView that is neither a View nor a
                // string adds nothing. Forms on Android builds such an empty view from
                // EmptyViewTemplate.
                if (itemsView.EmptyView is View emptyView)
                {
                    children.Add(emptyView);
                }
                else if (itemsView.EmptyView is string emptyText)
                {
                    children.Add(Made(itemsView, new Label { Text = emptyText }, null));
                }
            }
            else
            {
                children.AddRange(ItemViewsFor(itemsView, items));
            }

            if (itemsView is StructuredItemsView structuredFooter && structuredFooter.Footer is View footer)
            {
                children.Add(footer);
            }

            return children;
        }

        /// <summary>
        /// The views made for the items; made again when the items change.
        /// </summary>
        private IEnumerable<View> ItemViewsFor(ItemsView itemsView, List<object> items)
        {
            var cached = _itemViews.GetValue(itemsView, _ => new ItemViews());

            if (cached.Items != null && cached.Items.Count == items.Count && cached.Items.Zip(items, ReferenceEquals).All(same => same))
            {
                return cached.Views;
            }

            foreach (var old in cached.Views)
            {
                old.Parent = null;
            }

            cached.Items = items;
            cached.Views = items.Select(item => MakeRow(itemsView, () => MakeItemView(itemsView, item))).Where(v => v != null).ToList();
            return cached.Views;
        }

        private View MakeItemView(ItemsView itemsView, object item)
        {
            var template = itemsView.ItemTemplate;

            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, itemsView);
            }

            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return Made(itemsView, view, item);
        }

        private View Made(ItemsView itemsView, View view, object item)
        {
            view.Parent = itemsView;
            _items.AddOrUpdate(view, new ItemInfo { ItemsView = new WeakReference<ItemsView>(itemsView), Item = item });
            return view;
        }

        private class RowInfo
        {
            public WeakReference<ListView> ListView;
            public int Group;
            public int Index;
        }

        private class ItemViews
        {
            public List<object> Items;
            public List<View> Views = new List<View>();
        }

        private class ItemInfo
        {
            public WeakReference<ItemsView> ItemsView;
            public object Item;
        }
    }
}
