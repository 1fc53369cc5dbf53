/*
 * Animates a Brush-typed property by cross-fading: on each tick the origin brush fills a 1x1
 * Border, and the destination brush fills a child Border whose opacity equals the clock's
 * progress, all wrapped in a VisualBrush. From and To, when set, replace the origin and
 * destination values that the animation system supplies.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Inventory
{
    public class BrushAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From",typeof(Brush),typeof(BrushAnimation));
        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Brush),typeof(BrushAnimation));

        public override Type TargetPropertyType
        {
            get
            {
                return typeof(Brush);
            }
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            // Brush values pass through unchanged, and a value of any other type becomes null
            // through the as cast.
            return GetCurrentValue(defaultOriginValue as Brush, defaultDestinationValue as Brush, animationClock);
        }

        public object GetCurrentValue(Brush defaultOriginValue, Brush defaultDestinationValue, AnimationClock animationClock)
        {
            // A clock without progress yields a transparent brush rather than either endpoint.
            if (!animationClock.CurrentProgress.HasValue)
                return Brushes.Transparent;

            defaultOriginValue = From ?? defaultOriginValue;
            defaultDestinationValue = To ?? defaultDestinationValue;

            if (animationClock.CurrentProgress.Value == 0.0)
                return defaultOriginValue;
            if (animationClock.CurrentProgress.Value == 1.0)
                return defaultDestinationValue;

            // For example, at progress 0.25 the destination shows at 25% opacity over the origin.
            return new VisualBrush(new Border { Width=1, Height=1, Background =defaultOriginValue,Child= new Border { Background=defaultDestinationValue,Opacity=animationClock.CurrentProgress.Value}});
        }


        /// <summary>
        /// Freezable cloning needs a new instance of this exact type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BrushAnimation();
        }

        public Brush From
        {
            get { return (Brush)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public Brush To
        {
            get { return (Brush)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }
    }
}
