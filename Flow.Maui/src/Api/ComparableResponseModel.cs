using Newtonsoft.Json;

namespace Flow.Maui.Api;

/// <summary>
/// Base of the cached replies: two replies are equal when their JSON is, private [JsonProperty]
/// members included, so ResponseCacher can tell whether a reload brought anything new.
/// </summary>
public abstract class ComparableResponseModel
{
    public override bool Equals(object? obj)
    {
        return obj is ComparableResponseModel other && GetType() == other.GetType()
            && JsonConvert.SerializeObject(this) == JsonConvert.SerializeObject(other);
    }

    public override int GetHashCode()
    {
        return JsonConvert.SerializeObject(this).GetHashCode();
    }
}
