/*
 * Fetches a slide-in storyboard and its keyframe animation by resource key from the element passed
 * to the constructor. It also offers static wrappers for setting a storyboard timeline's target or
 * target name. FindResource throws when a key is not in scope, so both resources must be reachable
 * from that element before the helper is built.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Elvatec.Deploy.LocalTools
{
    public class AnimationHelper
    {
        //全局资源 —— 注册页（Page）或窗体（Window）
        private System.Windows.FrameworkElement ResourceParentElement;

        //滑入(页面切换过场)
        public DoubleAnimationUsingKeyFrames SlideInAnimation;
        public Storyboard SlideInSB;

        public AnimationHelper(FrameworkElement element)
        {
            ResourceParentElement = element;
            LoadAnimations();
        }

        void LoadAnimations()
        {
            //SlideIn
            SlideInSB = ResourceParentElement.FindResource("SlideInSB") as Storyboard;
            // The "as" casts leave a field null when the resource exists but has a different type.
            SlideInAnimation = ResourceParentElement.FindResource("SlideInAnimation") as DoubleAnimationUsingKeyFrames;
        }

        public static void SetStoryboardTarget(DependencyObject timeLine, DependencyObject target)
        {
            Storyboard.SetTarget(timeLine, target);
        }

        public static void SetStoryboardTargetName(DependencyObject timeLine, String name)
        {
            Storyboard.SetTargetName(timeLine, name);
        }
    }
}
