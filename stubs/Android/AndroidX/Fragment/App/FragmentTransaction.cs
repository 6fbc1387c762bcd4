// Stand-in of AndroidX.Fragment.App.FragmentTransaction: one add or replace in a container, optionally kept on the back stack; Commit runs it.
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
        bool add;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            containerId = containerViewId;
            this.fragment = fragment;
            this.tag = tag;
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            Replace(containerViewId, fragment, tag);
            add = true;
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
            manager.Replace(containerId, fragment, tag, backStackName, addToBackStack, add);
            return 0;
        }
    }
}
