// Stand-in for CarouselView.FormsPlugin.Abstractions: a carousel that builds one view per item from its ItemTemplate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).SourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).Build());
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).PositionSelected?.Invoke(b, new PositionSelectedEventArgs { NewValue = (int)n }));
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty IndicatorsTintColorProperty = BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), Color.Silver);
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty = BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Gray);

        readonly List<View> itemViews = new List<View>();

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public Color IndicatorsTintColor { get => (Color)GetValue(IndicatorsTintColorProperty); set => SetValue(IndicatorsTintColorProperty, value); }
        public Color CurrentPageIndicatorTintColor { get => (Color)GetValue(CurrentPageIndicatorTintColorProperty); set => SetValue(CurrentPageIndicatorTintColorProperty, value); }

        // One view per item, in order; the view at Position is the one shown.
        public IReadOnlyList<View> ItemViews => itemViews;

        void SourceChanged(INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (oldSource != null) oldSource.CollectionChanged -= OnItemsChanged;
            if (newSource != null) newSource.CollectionChanged += OnItemsChanged;
            Build();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

        void Build()
        {
            foreach (var v in itemViews) v.Parent = null;
            itemViews.Clear();
            if (ItemsSource != null && ItemTemplate != null)
                foreach (var item in ItemsSource)
                {
                    var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                    var content = template.CreateContent();
                    if (!(content is View view)) view = (content as ViewCell)?.View;
                    if (view == null) continue;
                    view.BindingContext = item;
                    view.Parent = this;
                    itemViews.Add(view);
                }
            int last = Math.Max(0, itemViews.Count - 1);
            if (Position > last) Position = last;
        }
    }
}
