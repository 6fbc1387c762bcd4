// Stand-in of AndroidX.Fragment.App.FragmentManager: the fragments shown in an activity's containers and the back stack of add and replace transactions (a transaction runs when committed).
using System.Collections.Generic;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        public interface IBackStackEntry
        {
            string Name { get; }
        }

        internal sealed class Record : IBackStackEntry
        {
            public string Name { get; set; }
            public int ContainerId;
            public List<Fragment> Removed = new List<Fragment>();
            public Fragment Added;
        }

        readonly FragmentActivity activity;
        readonly List<(int ContainerId, Fragment Fragment)> shown = new List<(int, Fragment)>();
        readonly List<Record> backStack = new List<Record>();

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public int BackStackEntryCount => backStack.Count;
        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        public Fragment FindFragmentByTag(string tag)
        {
            for (int i = shown.Count - 1; i >= 0; i--)
                if (shown[i].Fragment.Tag == tag) return shown[i].Fragment;
            return null;
        }

        public void PopBackStack() => PopBackStackImmediate();
        public void PopBackStack(string name, int flags) => PopBackStackImmediate(name, flags);

        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            Pop();
            return true;
        }

        /// <summary>Pops down to the newest entry of that name, and that entry too when inclusive.</summary>
        public bool PopBackStackImmediate(string name, int flags)
        {
            int index = backStack.FindLastIndex(r => r.Name == name);
            if (index < 0) return false;
            if ((flags & PopBackStackInclusive) == 0) index++;
            if (index >= backStack.Count) return false;
            while (backStack.Count > index) Pop();
            return true;
        }

        void Pop()
        {
            Record record = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            if (record.Added != null) Remove(record.Added);
            foreach (Fragment fragment in record.Removed) Add(record.ContainerId, fragment, fragment.Tag);
        }

        internal void Replace(int containerId, Fragment fragment, string tag, string backStackName, bool addToBackStack, bool keepShown)
        {
            var record = new Record { Name = backStackName, ContainerId = containerId, Added = fragment };
            foreach (var entry in shown.ToArray())
                if (entry.ContainerId == containerId && !keepShown) { Remove(entry.Fragment); record.Removed.Add(entry.Fragment); }
            Add(containerId, fragment, tag);
            if (addToBackStack) backStack.Add(record);
        }

        void Add(int containerId, Fragment fragment, string tag)
        {
            fragment.Activity = activity;
            fragment.Tag = tag;
            var container = activity.FindViewById<ViewGroup>(containerId);
            if (fragment.View == null)
            {
                fragment.OnCreate(null);
                fragment.View = fragment.OnCreateView(activity.LayoutInflater, container, null);
            }
            if (fragment.View != null) container?.AddView(fragment.View);
            shown.Add((containerId, fragment));
        }

        void Remove(Fragment fragment)
        {
            shown.RemoveAll(e => e.Fragment == fragment);
            (fragment.View?.Parent as ViewGroup)?.RemoveView(fragment.View);
        }
    }
}
