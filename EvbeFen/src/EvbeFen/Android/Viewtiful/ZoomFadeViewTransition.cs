/*
 * Swaps two views with a zoom and fade: on push the old view grows and darkens while the new one
 * fades in from 0.8 scale, and pop plays the reverse. A black placeholder with one view's bounds
 * does the darkening and is removed from the end handler, which also runs the completion. Start
 * and Cancel share one animation field, so only one set runs at a time.
 */
using System;
using Android.Animation;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace EvbeFen.Android.Viewtiful
{
	public class ZoomFadeViewTransition : ViewTransition
    {
		AnimatorSet animation;

        public override void Start(ViewGroup container, View oldView, View newView, bool isPush, Action completion)
        {
            // Ending a running set jumps its views to their final values and fires AnimationEnd,
            // which removes the old placeholder and runs the earlier completion before a new set
            // replaces it.
            if (animation != null) animation.End();

            // Each Play call adds an animator with no ordering between them, so all of them start
            // together.
            animation = new AnimatorSet();
            if (isPush)
            {
                // The placeholder is added last and so sits above oldView; bringing newView
                // forward keeps it above the placeholder, so only the outgoing view is shaded.
                var outPlaceHolder = createPlaceHolder(oldView);
                container.AddView(outPlaceHolder);
                newView.BringToFront();

                animation.Play(ObjectAnimator.OfFloat(oldView, "scaleX", 1, 1.2f));
                animation.Play(ObjectAnimator.OfFloat(oldView, "scaleY", 1, 1.2f));

                animation.Play(ObjectAnimator.OfFloat(outPlaceHolder, "alpha", 0, 0.3f));
                animation.Play(ObjectAnimator.OfFloat(outPlaceHolder, "scaleX", 1, 1.2f));
                animation.Play(ObjectAnimator.OfFloat(outPlaceHolder, "scaleY", 1, 1.2f));

                animation.Play(ObjectAnimator.OfFloat(newView, "alpha", 0, 1));
                animation.Play(ObjectAnimator.OfFloat(newView, "scaleX", 0.8f, 1));
                animation.Play(ObjectAnimator.OfFloat(newView, "scaleY", 0.8f, 1));

                // Clearing the field first lets a later Start or Cancel see that nothing is
                // running.
                animation.AnimationEnd += delegate {
                    animation = null;
                    container.RemoveView(outPlaceHolder);
                    completion();
                };
            }
            else
            {
                var inPlaceHolder = createPlaceHolder(newView);
                container.AddView(inPlaceHolder);
                oldView.BringToFront();

                animation.Play(ObjectAnimator.OfFloat(oldView, "alpha", 1, 0));
                animation.Play(ObjectAnimator.OfFloat(oldView, "scaleX", 1, 0.8f));
                animation.Play(ObjectAnimator.OfFloat(oldView, "scaleY", 1, 0.8f));

                animation.Play(ObjectAnimator.OfFloat(newView, "scaleX", 1.2f, 1));
                animation.Play(ObjectAnimator.OfFloat(newView, "scaleY", 1.2f, 1));

                animation.Play(ObjectAnimator.OfFloat(inPlaceHolder, "alpha", 0.3f, 0));
                animation.Play(ObjectAnimator.OfFloat(inPlaceHolder, "scaleX", 1.2f, 1));
                animation.Play(ObjectAnimator.OfFloat(inPlaceHolder, "scaleY", 1.2f, 1));

                animation.AnimationEnd += delegate {
                    animation = null;
                    container.RemoveView(inPlaceHolder);
                    completion();
                };
            }

            animation.Start();
        }

        /// <summary>
        /// Android raises the end event after cancelling a set, so the placeholder is still removed
        /// and completion still runs.
        /// </summary>
        public override void Cancel()
        {
            animation?.Cancel();
        }

        /// <summary>
        /// Builds a plain black view matching the given view's layout bounds, not its content.
        /// </summary>
        View createPlaceHolder(View toCopy)
        {
            return new View(toCopy.Context)
            {
                Top = toCopy.Top,
                Left = toCopy.Left,
                Right = toCopy.Right,
                Bottom = toCopy.Bottom,
                Background = new ColorDrawable(Color.Black)
            };
        }
    }
}
