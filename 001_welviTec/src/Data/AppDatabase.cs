/*
 * Wraps one SQLite connection to the file at dbPath and makes sure both tables exist. It then
 * offers lookups and inserts for festival chart positions and for closed info screens.
 */
using System.Threading.Tasks;
using SQLite;
using welviTec.Model;

namespace welviTec.Data
{
    /// <summary>
    /// The app's local SQLite store: festival chart positions and closed info screens.
    /// </summary>
    public class AppDatabase
    {
        readonly SQLiteAsyncConnection database;

        public AppDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            // Wait blocks the constructor until both tables exist, so no query below can run
            // against a missing table.
            database.CreateTableAsync<FestivalChartPosition>().Wait();
            database.CreateTableAsync<UserInfoClosure>().Wait();
        }

        public Task<FestivalChartPosition> GetLastPositionEntryAsync()
        {
            // Newest row by PositionDate across all festivals; null when the table is empty.
            return database.Table<FestivalChartPosition>().OrderByDescending(p => p.PositionDate).FirstOrDefaultAsync();
        }

        public Task<FestivalChartPosition> GetLastPositionForFestivalAsync(int festivalId)
        {
            // Newest row for one festival; null when that festival has none yet.
            return database.Table<FestivalChartPosition>().Where(p => p.FestivalId == festivalId).OrderByDescending(p => p.PositionDate).FirstOrDefaultAsync();
        }

        public Task<int> InsertFestivalChartPositionAsync(FestivalChartPosition position)
        {
            return database.InsertAsync(position);
        }

        public Task<int> UpdateFestivalChartPositionAsync(FestivalChartPosition position)
        {
            return database.UpdateAsync(position);
        }

        public Task<UserInfoClosure> GetUserInfoClosureAsync(string name)
        {
            // Exact name match; null means that screen was never recorded as closed.
            return database.Table<UserInfoClosure>().Where(c => c.Name == name).FirstOrDefaultAsync();
        }

        public Task<int> InsertUserInfoClosureAsync(UserInfoClosure closure)
        {
            return database.InsertAsync(closure);
        }
    }
}
