// Stand-in of Android.Content.DialogClickEventArgs: Which is the button (DialogButtonType) or the item index.
using System;

namespace Android.Content
{
    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}
