/*
 * Starts and cancels WPF double animations on a dependency property, and keeps the final animated
 * value once an animation ends instead of letting the property snap back.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ZoomAndPan
{
    public static class AnimationHelper
    {
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds)
        {
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }

        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, double toValue, double animationDurationSeconds, EventHandler completedEvent)
        {
            // Starts from the property's current effective value, so retargeting mid-animation
            // continues from where it is; the property must hold a double or this cast throws.
            double fromValue = (double)animatableElement.GetValue(dependencyProperty);

            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.From = fromValue;
            doubleAnimation.To = toValue;
            doubleAnimation.Duration = TimeSpan.FromSeconds(animationDurationSeconds);
            doubleAnimation.Completed += delegate(object sender, EventArgs e)
                                             {
                                                 // Order matters: the animated value is copied into
                                                 // the local value first and the animation is removed
                                                 // afterwards; removing it first would drop the
                                                 // property back to its pre-animation value.
                                                 animatableElement.SetValue(dependencyProperty,        // Stop the animation from resetting the value when it completes.
                                                     animatableElement.GetValue(dependencyProperty));
                                                 CancelAnimation(animatableElement, dependencyProperty);
                                                 if (completedEvent != null)
                                                 {
                                                     completedEvent(sender, e);
                                                 }
                                             };

            doubleAnimation.Freeze();
            animatableElement.BeginAnimation(dependencyProperty, doubleAnimation);
        }

        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            // Passing null removes any animation on the property, leaving its base value in
            // effect.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }
    }
}
