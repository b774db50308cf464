// Stand-in for the Segment analytics package (not served here): the option and property
// dictionaries the app passes along with its calls.
namespace Segment.Model;

public class Dict : Dictionary<string, object>
{
}

public class Context : Dict
{
}

public class Properties : Dict
{
}

public class Traits : Dict
{
}

public class Options
{
    public Context? Context { get; private set; }

    public string? AnonymousId { get; private set; }

    /// <summary>Which destinations the calls go to (name → on/off).</summary>
    public Dict Integrations { get; } = new();

    public Options SetContext(Context context)
    {
        Context = context;
        return this;
    }

    public Options SetAnonymousId(string anonymousId)
    {
        AnonymousId = anonymousId;
        return this;
    }

    public Options SetIntegration(string integration, bool enabled)
    {
        Integrations[integration] = enabled;
        return this;
    }
}
