// Stands in for Android.Database.ICursor, the rows a content query answers.
namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }

        bool MoveToFirst();

        int GetInt(int columnIndex);
    }
}
