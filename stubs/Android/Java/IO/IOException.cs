// Stand-in of Java.IO.IOException.
namespace Java.IO
{
    public class IOException : System.IO.IOException
    {
        public IOException(string message) : base(message) { }
    }
}
