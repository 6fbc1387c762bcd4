// Stand-in of Android.Database.ICursor.
namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
    }
}
