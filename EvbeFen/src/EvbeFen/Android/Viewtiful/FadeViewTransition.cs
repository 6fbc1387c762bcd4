/*
 * Cross-fades two views together, oldView's alpha from 1 to 0 and newView's from 0 to 1, then
 * calls the completion.
 */
using Android.Animation;
using Android.Views;

namespace EvbeFen.Android.Viewtiful
{
    public class FadeViewTransition : ViewTransition
    {
        private AnimatorSet animator;

        public override void Start(ViewGroup container, View oldView, View newView, bool isPush, System.Action completion)
        {
            // Cancelling an unfinished transition also ends it, which runs its completion.
            if (animator != null)
            {
                Cancel();
            }

            animator = new AnimatorSet();
            animator.Play(ObjectAnimator.OfFloat(oldView, "alpha", 1f, 0f));
            animator.AnimationEnd += (_, __) => {
                // Cleared on end so a later Cancel skips a finished set.
                animator = null;
                completion();
            };
            animator.Play(ObjectAnimator.OfFloat(newView, "alpha", 0f, 1f));
            animator.Start();
        }
        public override void Cancel()
        {
            animator?.Cancel();
        }
    }
}
