// Stand-in of Android.Views.ActionMode: a contextual bar with its own menu (the host's `menu` command picks
// from it while it is open, `back` closes it).
using Android.Content;

namespace Android.Views
{
    public class ActionMode : Java.Lang.Object
    {
        readonly Context context;
        readonly ICallback callback;
        bool finished;

        internal ActionMode(Context context, ICallback callback)
        {
            this.context = context;
            this.callback = callback;
            Menu = new MenuBuilder(context);
        }

        public IMenu Menu { get; }
        public MenuInflater MenuInflater => new MenuInflater(context);
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public bool IsFinished => finished;

        internal bool Start() => callback.OnCreateActionMode(this, Menu) && callback.OnPrepareActionMode(this, Menu);
        public void Invalidate() => callback.OnPrepareActionMode(this, Menu);
        public bool Select(IMenuItem item) => callback.OnActionItemClicked(this, item);
        public void Finish()
        {
            if (finished) return;
            finished = true;
            callback.OnDestroyActionMode(this);
            Finished?.Invoke();
        }
        internal event System.Action Finished;

        public interface ICallback : Android.Runtime.IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}
