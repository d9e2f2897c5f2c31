// Stand-in for CarouselView.FormsPlugin.Abstractions: an item control (one view per item from ItemTemplate) showing one item at Position.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : ItemsView, IItemsHost
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).PositionSelected?.Invoke(b, new PositionSelectedEventArgs { NewValue = (int)n }));
        public static readonly BindableProperty ShowIndicatorsProperty = BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false);
        public static readonly BindableProperty IndicatorsTintColorProperty = BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), Color.Silver);
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty = BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Gray);

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public Color IndicatorsTintColor { get => (Color)GetValue(IndicatorsTintColorProperty); set => SetValue(IndicatorsTintColorProperty, value); }
        public Color CurrentPageIndicatorTintColor { get => (Color)GetValue(CurrentPageIndicatorTintColorProperty); set => SetValue(CurrentPageIndicatorTintColorProperty, value); }

        // The item views built by ItemsView are this control's logical children, each bound to its item.
        IReadOnlyList<BindableObject> IItemsHost.ItemViews => LogicalChildren.ToList();
        IReadOnlyList<object> IItemsHost.Items => LogicalChildren.Select(v => v.BindingContext).ToList();

        // Picking item N swipes the carousel to it.
        void IItemsHost.Select(int index)
        {
            if (IsEnabled && index >= 0 && index < LogicalChildren.Count) Position = index;
        }
    }
}
