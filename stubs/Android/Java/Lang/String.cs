// Stand-in of Java.Lang.String: a .NET string as a char sequence.
namespace Java.Lang
{
    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String() : this("") { }
        public String(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public override string ToString() => value;
    }
}
