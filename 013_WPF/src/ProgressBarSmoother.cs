/*
 * Lets a ProgressBar take its number through the attached SmoothValue property instead of setting
 * Value directly, so each change animates Value over 250 milliseconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace WPF
{
    public class ProgressBarSmoother
    {
        public static readonly DependencyProperty SmoothValueProperty = DependencyProperty.RegisterAttached(
          "SmoothValue", typeof(double), typeof(ProgressBarSmoother), new PropertyMetadata(0.0, changing));

        public static double GetSmoothValue(DependencyObject obj)
        {
            return (double)obj.GetValue(SmoothValueProperty);
        }
        public static void SetSmoothValue(DependencyObject obj, double value)
        {
            obj.SetValue(SmoothValueProperty, value);
        }

        private static void changing(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs from the old SmoothValue to the new one, so a change from 40 to 60 sweeps Value
            // through 40 to 60 in a quarter second.
            DoubleAnimation anim = new DoubleAnimation((double)e.OldValue, (double)e.NewValue, new System.TimeSpan(0, 0, 0, 0, 250));
            (d as ProgressBar).BeginAnimation(ProgressBar.ValueProperty, anim, HandoffBehavior.Compose);
        }
    }
}
