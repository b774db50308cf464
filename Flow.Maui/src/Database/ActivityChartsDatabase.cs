using Flow.Maui.Models;
using Microsoft.Maui.Storage;
using SQLite;

namespace Flow.Maui.Database;

/// <summary>
/// Keeps the users' activity charts in a SQLite database in the app data folder, one row per
/// hourly entry. Each instance reads and writes the entries of one user.
/// </summary>
public class ActivityChartsDatabase
{
    private const string FILE_NAME = "activity-charts.db3";

    private readonly string userId;
    private SQLiteConnection connection;

    public ActivityChartsDatabase(string? userId)
    {
        this.userId = userId ?? "";
    }

    public void Init()
    {
        connection = new SQLiteConnection(Path.Combine(FileSystem.AppDataDirectory, FILE_NAME));
        connection.CreateTable<ActivityChartEntryRow>();
    }

    /// <summary>Stores the day's entries, replacing those already stored for the same hours.</summary>
    public void AddActivityChartDay(ActivityChartDayModel day)
    {
        connection.RunInTransaction(() =>
        {
            foreach (ActivityChartEntryModel entry in day.DayActivities)
            {
                connection.InsertOrReplace(new ActivityChartEntryRow
                {
                    Key = $"{userId}/{entry.DateTime.Ticks}",
                    UserId = userId,
                    DateTime = entry.DateTime,
                    DepressionScore = entry.DepressionScore,
                    MasteryScore = entry.MasteryScore,
                    EntryText = entry.EntryText,
                });
            }
        });
    }

    /// <summary>The entries of the given day, in hour order; KeyNotFoundException when it has none.</summary>
    public ActivityChartDayModel GetActivityChartDay(DateTime day)
    {
        List<ActivityChartEntryRow> rows = connection.Query<ActivityChartEntryRow>(
            "SELECT * FROM ActivityChartEntries WHERE UserId = ? AND DateTime >= ? AND DateTime < ? ORDER BY DateTime",
            userId, day.Date, day.Date.AddDays(1));
        if (rows.Count == 0)
            throw new KeyNotFoundException($"No activity chart entries for {day:yyyy-MM-dd}");

        ActivityChartDayModel model = new ActivityChartDayModel { DateTime = day.Date };
        model.DayActivities.AddRange(rows.Select(row => new ActivityChartEntryModel
        {
            DateTime = row.DateTime,
            DepressionScore = row.DepressionScore,
            MasteryScore = row.MasteryScore,
            EntryText = row.EntryText,
        }));
        return model;
    }

    [Table("ActivityChartEntries")]
    public class ActivityChartEntryRow
    {
        /// <summary>The user's id and the entry's hour.</summary>
        [PrimaryKey]
        public string Key { get; set; } = "";

        [Indexed]
        public string UserId { get; set; } = "";

        public DateTime DateTime { get; set; }

        public int DepressionScore { get; set; }

        public int MasteryScore { get; set; }

        public string EntryText { get; set; } = "";
    }
}
