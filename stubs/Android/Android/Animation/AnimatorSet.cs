// Stand-in of Android.Animation.AnimatorSet: plays its animators together; they end when the set ends.
using System.Collections.Generic;

namespace Android.Animation
{
    public sealed class AnimatorSet : Animator
    {
        readonly List<Animator> animators = new List<Animator>();

        public void Play(Animator anim) => animators.Add(anim);

        internal override void ApplyEnd()
        {
            foreach (var animator in animators) animator.ApplyEnd();
        }
    }
}
