// Stand-in of the LZMA SDK's SevenZip.ICodeProgress (progress callback handed to a coder's Code).
namespace SevenZip
{
    public interface ICodeProgress
    {
        void SetProgress(long inSize, long outSize);
    }
}
