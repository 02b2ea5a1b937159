using System.Threading.Tasks;
using SQLite;

namespace TelroZa.Core.Services
{
    /// <summary>
    /// The async connection the data service opens on each database file. It declares
    /// DeleteAllAsync&lt;T&gt; itself because the data service looks that method up by reflection
    /// on this class (GetDeclaredMethod) to empty the visual tables.
    /// </summary>
    public class BMSQLiteAsyncConnection : SQLiteAsyncConnection
    {
        public BMSQLiteAsyncConnection(string path) : base(path)
        {
        }

        /// <summary>
        /// Deletes every row of T's table and returns how many were deleted.
        /// </summary>
        public new Task<int> DeleteAllAsync<T>()
        {
            return base.DeleteAllAsync<T>();
        }
    }
}
