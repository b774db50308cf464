/*
 * Deserialized response that pairs license details with seat information, each read from its own
 * JSON key.
 */
using Flow.Maui.Models;
using Newtonsoft.Json;

namespace Flow.Maui.Api.V2;

public class MainLicenseResponseModel : ComparableResponseModel
{
    [JsonProperty("license")]
    public LicenseModel License { get; set; }

    [JsonProperty("seats")]
    public SeatsModel Seats { get; set; }
}
