/*
 * Shows one child view per item of a bindable sequence by creating content from a data template
 * for each item and setting that item as the child's binding context. Both property-changed
 * callbacks rebuild the whole child list. Setting whichever of ItemsSource and ItemTemplate comes
 * first returns early while the other is still null, so the second one set produces the children.
 * Templates must yield a View or a ViewCell. Any exception during a rebuild is logged and
 * swallowed, and children added before the failure stay in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using CyleRia.Helpers;

namespace CyleRia.Controls
{
    public class RepeaterView : StackLayout
    {
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)this.GetValue(ItemsSourceProperty);
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)this.GetValue(ItemTemplateProperty);
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        public RepeaterView()
        {
        }

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                propertyName: "ItemTemplate",
                returnType: typeof(DataTemplate),
                declaringType: typeof(RepeaterView),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ItemTemplateChanged);

        /// <summary>
        /// Rebuilds the children from the current ItemsSource whenever the template changes, so
        /// swapping templates re-renders items that are already shown.
        /// </summary>
        private static void ItemTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                RepeaterView uc = (RepeaterView)bindable;

                // Nothing can be built until both values are present, and existing children are
                // left untouched in that case.
                if (uc.ItemTemplate == null || uc.ItemsSource == null) return;

                // Clearing first makes each rebuild replace rather than append, so three items
                // always end as exactly three children.
                uc.Children.Clear();
                var itemTemplate = uc.ItemTemplate;

                foreach (var item in uc.ItemsSource)
                {
                    var content = itemTemplate.CreateContent();
                    if (!(content is View) && !(content is ViewCell))
                        throw new InvalidOperationException(string.Format("{0} Invalid visual object {1}", content.GetType(), "content"));

                    // For a ViewCell only its inner View is added, because the layout's children
                    // must be views.
                    var view = (content is View) ? content as View : (content as ViewCell).View;
                    view.BindingContext = item;
                    uc.Children.Add(view);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: "ItemsSource",
                returnType: typeof(IEnumerable),
                declaringType: typeof(RepeaterView),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ItemsChanged);

        /// <summary>
        /// Reads the sequence from the new value rather than the property, and returns on null, so
        /// setting ItemsSource to null leaves the previous children displayed.
        /// </summary>
        public static void ItemsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (newvalue == null) return;

            try
            {
                RepeaterView uc = (RepeaterView)bindable;

                if (uc.ItemTemplate == null) return;

                uc.Children.Clear();
                var itemTemplate = uc.ItemTemplate;

                foreach (var item in newvalue as IEnumerable)
                {
                    var content = itemTemplate.CreateContent();
                    if (!(content is View) && !(content is ViewCell))
                        throw new InvalidOperationException(string.Format("{0} Invalid visual object {1}", content.GetType(), "content"));

                    var view = (content is View) ? content as View : (content as ViewCell).View;
                    view.BindingContext = item;
                    uc.Children.Add(view);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
        }
    }
}
