// Stand-in for Android.Database.ICursor: the rows a content provider answers a query with.
using System;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        bool MoveToFirst();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        void Close();
    }
}
