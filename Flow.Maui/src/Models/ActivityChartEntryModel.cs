/*
 * Plain data for one chart entry: its time, two integer scores and free text that defaults to
 * empty.
 */
using System;

namespace Flow.Maui.Models;

public class ActivityChartEntryModel
{
    public DateTime DateTime { get; set; }
    public int DepressionScore { get; set; }
    public int MasteryScore { get; set; }
    public string EntryText { get; set; } = "";
}
