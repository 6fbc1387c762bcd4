/*
 * Animates a swap between two views in a container. On push, a black mask over the old view fades
 * to 30% while the new view fades in and slides in from the right by a tenth of the container
 * width. On pop, the old view slides right and fades out while the mask over the revealed view
 * fades away. The running AnimatorSet is kept in a field, and its end handler clears that field,
 * removes the mask and calls the completion.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;

namespace EvbeFen.Android.Viewtiful
{
	public class SlideFadeViewTransition : ViewTransition
	{
		public override void Start(
			ViewGroup container,
			View      oldView,
			View      newView,
			bool      isPush,
			Action    completion)
		{
			// A running transition is cancelled first, so its end handler removes its mask and
			// runs its completion before the new set replaces it.
			if (_animatorSet != null)
			{
				Cancel();
			}
			
			var animator = _animatorSet = new AnimatorSet();
			animator.SetInterpolator(new AccelerateDecelerateInterpolator());
			
			// Integer division: a 1080-pixel-wide container gives a 108-pixel offset.
			var horizontalTranslation = container.Width / 10;
			
			if (isPush)
			{
				var maskView = CreateMaskView(oldView);
				container.AddView(maskView);
				newView.BringToFront();
				
				animator.Play(ObjectAnimator.OfFloat(maskView, "alpha", 0, 0.3f));
				animator.Play(ObjectAnimator.OfFloat(newView,"translationX", horizontalTranslation, 0));
				animator.Play(ObjectAnimator.OfFloat(newView, "alpha", 0, 1));
				
				animator.AnimationEnd += (o, eventArgs) =>
				{
					_animatorSet = null;
					container.RemoveView(maskView);
					completion();
				};				
			}
			else
			{
				// The revealed view is reset to fully opaque and unshifted, whatever an earlier
				// transition left on it.
				newView.Alpha = 1;
				newView.TranslationX = 0;
				var maskView = CreateMaskView(newView);
				container.AddView(maskView);
				oldView.BringToFront();
				
				animator.Play(ObjectAnimator.OfFloat(oldView,"translationX", 0, horizontalTranslation));
				animator.Play(ObjectAnimator.OfFloat(oldView, "alpha", 1, 0));
				animator.Play(ObjectAnimator.OfFloat(maskView, "alpha", 0.3f, 0));
				
				animator.AnimationEnd += (o, eventArgs) =>
				{
					_animatorSet = null;
					container.RemoveView(maskView);
					completion();
				};				
			}
			
			animator.Start();
		}
		
		public override void Cancel()
		{
			var animator = _animatorSet;
			if (animator == null)
			{
				return;
			}
			
			animator.Cancel();
		}
		
		View CreateMaskView(View view)
		{
			// The mask takes the bounds of the given view, so it covers that view only.
			var mask = new View(view.Context)
			{
				Top = view.Top,
				Left = view.Left,
				Right = view.Right,
				Bottom = view.Bottom,
				Background = new ColorDrawable(global::Android.Graphics.Color.Black),
			};
			
			return mask;
		}
		
		AnimatorSet _animatorSet;
	}
}
