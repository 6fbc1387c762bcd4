// Stand-in of Java.Lang.ICharSequence.
namespace Java.Lang
{
    public interface ICharSequence : Android.Runtime.IJavaObject
    {
        int Length();
        char CharAt(int index);
    }
}
