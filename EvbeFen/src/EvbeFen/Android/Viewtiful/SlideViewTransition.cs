using System;
using Android.Animation;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Views.Animations;

namespace EvbeFen.Android.Viewtiful
{
    public class SlideViewTransition : ViewTransition
    {
        private AnimatorSet? _animatorSet;

        public override void Start(ViewGroup container, View oldView, View newView, bool isPush, Action completion)
        {
            // Ending a running set jumps its views to their final positions and raises its
            // AnimationEnd, so the previous shadow is removed and its completion runs before the
            // new transition begins.
            if (_animatorSet is not null)
                _animatorSet.End();

            _animatorSet = new AnimatorSet();
            _animatorSet.SetInterpolator(new AccelerateDecelerateInterpolator());
            // The container width is used as the slide distance, so a pushed view starts fully off
            // the right edge.
            var distance = container.Width;

            View shadow;

            if (isPush)
            {
                shadow = CreateShadow(oldView);

                container.AddView(shadow);
                // The shadow was added last, so the sliding view must be raised above it to stay
                // visible.
                newView.BringToFront();

                _animatorSet.Play(ObjectAnimator.OfFloat(shadow, "alpha", 0, 0.3f));
                _animatorSet.Play(ObjectAnimator.OfFloat(newView, "translationX", distance, 0));
            }
            else
            {
                shadow = CreateShadow(newView);

                container.AddView(shadow);
                oldView.BringToFront();

                _animatorSet.Play(ObjectAnimator.OfFloat(shadow, "alpha", 0.3f, 0));
                _animatorSet.Play(ObjectAnimator.OfFloat(oldView, "translationX", 0, distance));
            }

            _animatorSet.AnimationEnd += (sender, args) =>
            {
                // Cleared before completion runs, so a Start called from inside completion sees no
                // active set and does not end it.
                _animatorSet = null;

                // Purge the shadow from the hierarchy.
                container.RemoveView(shadow);
                completion();
            };

            _animatorSet.Start();
        }

        public override void Cancel()
        {
            _animatorSet?.Cancel();
        }

        private View CreateShadow(View view)
        {
            // The shadow takes the covered view's bounds and darkens only that area.
            var shadow = new View(view.Context)
            {
                Top = view.Top,
                Left = view.Left,
                Right = view.Right,
                Bottom = view.Bottom,
                Background = new ColorDrawable(Color.Black)
            };
            return shadow;
        }
    }
}
