namespace Flow.Maui.Services.Ecommerce;

public interface IEcommerceService
{
    Task<CustomerPortalSession> CreateStripeCustomerPortalSessionAsync(string? customerId);
}

public class CustomerPortalSession
{
    public string? WebSiteUrlString { get; init; }
}

/// <summary>
/// Stand-in for the billing provider, which this app has no way to reach: it answers unpaid, so no
/// customer has a payment portal to open (no address).
/// </summary>
public class EcommerceService : IEcommerceService
{
    public Task<CustomerPortalSession> CreateStripeCustomerPortalSessionAsync(string? customerId) => Task.FromResult(new CustomerPortalSession());
}
