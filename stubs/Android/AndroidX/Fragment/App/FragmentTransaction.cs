// Stand-in of AndroidX.Fragment.App.FragmentTransaction: one replace in a container, optionally kept on the back stack; Commit runs it.
namespace AndroidX.Fragment.App
{
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        int containerId;
        Fragment fragment;
        string tag;
        string backStackName;
        bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            containerId = containerViewId;
            this.fragment = fragment;
            this.tag = tag;
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            backStackName = name;
            addToBackStack = true;
            return this;
        }

        public int Commit()
        {
            manager.Replace(containerId, fragment, tag, backStackName, addToBackStack);
            return 0;
        }
    }
}
