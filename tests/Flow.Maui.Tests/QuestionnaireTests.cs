/*
 * Checks the MADRS model's severity band and risk flag computed from its scores, and the API
 * client calls for MADRS and PHQ-9. RecordingApi records each request's method, path and body and
 * can return a given JSON reply, so the tests check what is sent and how the reply is parsed
 * without a live server.
 */
using Flow.Maui.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using Severity = Flow.Maui.Models.MadrsResultModel.MadrsSeverity;

namespace Flow.Maui.Tests;

/// <summary>
/// What the MADRS result page shows from a result (severity band, suicidal-risk box, the newest
/// score of the history the server returns) and what the MADRS and PHQ-9 pages send.
/// </summary>
public class QuestionnaireTests
{
    /// <summary>
    /// The rows test both sides of each band edge: 0 to 12 is minimal, 13 to 19 mild, 20 to 34
    /// moderate and 35 to 54 severe.
    /// </summary>
    [Theory]
    [InlineData(0, Severity.Minimal)]
    [InlineData(12, Severity.Minimal)]
    [InlineData(13, Severity.Mild)]
    [InlineData(19, Severity.Mild)]
    [InlineData(20, Severity.Moderate)]
    [InlineData(34, Severity.Moderate)]
    [InlineData(35, Severity.Severe)]
    [InlineData(54, Severity.Severe)]
    public void MadrsSeverity_FollowsTheResultScale(int totalScore, Severity severity)
    {
        Assert.Equal(severity, new MadrsResultModel { TotalScore = totalScore }.Severity);
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData(3, false)]
    [InlineData(4, true)]
    [InlineData(6, true)]
    public void MadrsSuicidalRisk_ComesFromTheZestForLifeItem(int? zestForLife, bool hasRisk)
    {
        var result = new MadrsResultModel();
        // Index 8 is the ninth score. A value of 4 or more signals risk, and no answer means no
        // risk.
        result.Scores[8] = zestForLife;

        Assert.Equal(hasRisk, result.HasSuicidalRisk);
    }

    [Fact]
    public async Task Madrs_SendsTheAnswersAndShowsTheNewestResult()
    {
        // The reply lists two results with the newest last, and the test reads that last entry.
        using var api = new RecordingApi("""
            {"total_score": 21, "madrs_results": [
                {"datetime": "2024-01-01T10:00:00Z", "total_score": 36, "scores": [4, 4, 4, 4, 4, 4, 4, 4, 4]},
                {"datetime": "2024-01-08T10:00:00Z", "total_score": 21, "scores": [3, 3, 3, 3, 3, 2, 2, 1, 1]}]}
            """);
        var result = new MadrsResultModel { Scores = [3, 3, 3, 3, 3, 2, 2, 1, 1], SecondsSpent = 95 };

        var history = await api.Client.SetMadrsResult(result);

        var body = JObject.Parse(api.Requests[0].Body);
        Assert.Equal(("POST", "/api/v2/form/madrs/"), (api.Requests[0].Method, api.Requests[0].Path));
        // Both sides are compared as nullable ints, so the sent scores match the model's scores
        // one for one.
        Assert.Equal(result.Scores.Cast<int?>(), body["scores"]!.Select(score => (int?)score));
        Assert.Equal(95, (int)body["seconds_spent"]!);
        // The newest total is 21, which falls in the 20 to 34 moderate band. Its ninth score is 1,
        // which is under 4, so there is no risk.
        Assert.Equal(21, history[^1].TotalScore);
        Assert.Equal(Severity.Moderate, history[^1].Severity);
        Assert.False(history[^1].HasSuicidalRisk);
    }

    [Fact]
    public async Task Phq9_SendsOneScorePerQuestion()
    {
        using var api = new RecordingApi();
        var result = new Phq9ResultModel { SecondsSpent = 40 };
        for (var question = 0; question < result.Scores.Length; question++)
        {
            // Question % 4 gives the repeating pattern 0, 1, 2, 3 across the nine scores asserted
            // below.
            result.Scores[question] = question % 4;
        }

        await api.Client.SetPhq9Result(result);

        var body = JObject.Parse(api.Requests[0].Body);
        Assert.Equal("/api/v2/form/phq9/", api.Requests[0].Path);
        Assert.Equal([0, 1, 2, 3, 0, 1, 2, 3, 0], body["scores"]!.Select(score => (int)score));
        Assert.Equal(40, (int)body["seconds_spent"]!);
    }
}
