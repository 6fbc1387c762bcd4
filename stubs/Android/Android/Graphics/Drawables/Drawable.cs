// Stand-in of Android.Graphics.Drawables.Drawable: nothing is drawn.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public virtual int Alpha { get; set; } = 255;
        public void SetTint(int tintColor) { }
        public virtual Drawable Mutate() => this;
        public void InvalidateSelf() { }
    }
}
