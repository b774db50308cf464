/*
 * Error body from user registration: a code, a readable message and meta details, all read from
 * JSON.
 */
using Flow.Maui.Models;
using Newtonsoft.Json;

namespace Flow.Maui.Api.V2;

public class RegisterUserErrorResponseModel
{
    [JsonProperty("error_code")]
    public string ErrorCode { get; set; }

    [JsonProperty("error_msg")]
    public string ErrorMessage { get; set; }

    [JsonProperty("meta")]
    public RegisterUserErrorMetaModel Meta { get; set; }
}
