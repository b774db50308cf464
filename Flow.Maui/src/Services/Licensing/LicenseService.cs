/*
 * Maps the cached licence reply onto the licence shapes the rest of the app uses. A plan is Rental
 * when it is a subscription and Purchase otherwise. A failed payment pauses the licence. Seat
 * members become lists, view models and an entitlement count. The response field is set only by
 * LoadCached, so synchronous members such as planNameProducts, GetEntitlements and
 * GetLatestLicenseFromCustomerIdAsync reflect the last awaited cache read, and see nothing before
 * the first one.
 */
using Flow.Maui.Api;
using Flow.Maui.Api.V2;
using Flow.Maui.Models;
using Flow.Maui.ViewModels;

namespace Flow.Maui.Services.Licensing;

public enum LicenseType
{
    Purchase,
    Rental,
    Trial,
}

/// <summary>
/// Paused is what GetLatestLicenseFromCustomerIdAsync reports when the plan carries a
/// payment-failed error.
/// </summary>
public enum LicenseState
{
    Active,
    Paused,
}

public class License
{
    public string? DeviceSerialNumber { get; set; }
    public bool IsCurrent { get; set; }
    public LicenseState Status { get; set; }
    public LicenseType? Type { get; set; }
}

/// <summary>The licence holder's account; CustomerId is the licence key (null: no licence).</summary>
public record LicenseAccount(string? CustomerId, bool Trial);

public record LicenseCustomer(bool Exists);

/// <summary>NumberOfMembers counts the seats for members, the owner left out.</summary>
public record Entitlement(string PlanName, int NumberOfMembers);

public interface ILicenseService
{
    IReadOnlyDictionary<string, LicensePlanModel>? planNameProducts { get; }
    Task<LicenseAccount?> GetLicenceAccountAsync();
    Task LoadLocalLicenseAccountAsync();
    Task<License?> GetLatestLicenseFromCustomerIdAsync(string? customerId, string? deviceSerialNumber);
    Task<LicenseType?> SetPlanFrame(LicenseType? type);
    int GetTrialPeriodRemaining(License license);
    Task<IEnumerable<SeatMemberModel>> GetAssociatedAccountsAsync(string? customerId);
    Task<List<ManageEditMemberViewModel>> GetLicenceHolderViewModelsAsync();
    LicenseType MapLicenseTypeToPlanType(LicenseType? type);
    Entitlement GetEntitlements(LicenseType planType);
    Task<LicenseCustomer> GetLicenceCustomerAccountAsync(string? customerId);
}

/// <summary>
/// The user's licence as the app's licence API (license/main/) tells it, read from the user's cache of
/// that reply; LoadLocalLicenseAccountAsync fetches it into the cache. A reply without a key means no
/// licence. The API knows no trial, so no licence here is of type Trial.
/// </summary>
public class LicenseService(ResponseCacher<MainLicenseResponseModel> mainLicense) : ILicenseService
{
    /// <summary>
    /// Last reply read from the cache; null until an awaited method has loaded it, or when the
    /// cache is empty.
    /// </summary>
    private MainLicenseResponseModel? response;

    private LicensePlanModel? Plan => response?.License?.Plan;

    private IEnumerable<SeatMemberModel> Members => response?.Seats?.Members ?? [];

    /// <summary>
    /// Null without a plan; otherwise only Rental or Purchase, never Trial.
    /// </summary>
    private LicenseType? PlanType => Plan == null ? null : Plan.IsSubscription ? LicenseType.Rental : LicenseType.Purchase;

    /// <summary>
    /// A one-entry map keyed by the plan type's name, "Rental" or "Purchase", or null when no plan
    /// is loaded.
    /// </summary>
    public IReadOnlyDictionary<string, LicensePlanModel>? planNameProducts =>
        Plan == null ? null : new Dictionary<string, LicensePlanModel> { [LicenseTypeToString(PlanType!.Value)] = Plan };

    public static string LicenseTypeToString(LicenseType type) => type.ToString();

    private async Task<MainLicenseResponseModel?> LoadCached() => response = await mainLicense.LoadCachedResponse();

    /// <summary>
    /// LoadCached runs first, so PlanType reads the reply just loaded. Because PlanType is never
    /// Trial, the Trial flag is always false. An empty cache gives null.
    /// </summary>
    public async Task<LicenseAccount?> GetLicenceAccountAsync() =>
        await LoadCached() is { } cached ? new LicenseAccount(cached.License?.Key, PlanType == LicenseType.Trial) : null;

    public Task LoadLocalLicenseAccountAsync() => mainLicense.LoadResponse();

    /// <summary>
    /// Does not reload the cache. A null customerId gives no licence; any other value gives a
    /// current licence for the given serial number. It is Paused when any plan error has the
    /// payment-failed code, and Active otherwise.
    /// </summary>
    public Task<License?> GetLatestLicenseFromCustomerIdAsync(string? customerId, string? deviceSerialNumber) =>
        Task.FromResult(customerId == null ? null : new License
        {
            DeviceSerialNumber = deviceSerialNumber,
            IsCurrent = true,
            Status = Plan?.Errors?.Any(e => e.Code == LicensePlanErrorModel.ErrorCodes.PAYMENT_FAILED) == true ? LicenseState.Paused : LicenseState.Active,
            Type = PlanType,
        });

    /// <summary>
    /// Returns the given type unchanged.
    /// </summary>
    public Task<LicenseType?> SetPlanFrame(LicenseType? type) => Task.FromResult(type);

    /// <summary>Whole days until the plan's next payment, which ends a trial.</summary>
    public int GetTrialPeriodRemaining(License license) =>
        (int)Math.Ceiling(((Plan?.Payment?.Next?.LocalDateTime ?? DateTimeOffset.Now) - DateTimeOffset.Now).TotalDays);

    /// <summary>
    /// Reloads the cache and returns only MEMBER seats; the owner is left out and customerId does
    /// not affect the result.
    /// </summary>
    public async Task<IEnumerable<SeatMemberModel>> GetAssociatedAccountsAsync(string? customerId)
    {
        await LoadCached();
        return Members.Where(m => m.Type == SeatMemberModel.Types.MEMBER).ToList();
    }

    public async Task<List<ManageEditMemberViewModel>> GetLicenceHolderViewModelsAsync()
    {
        await LoadCached();
        // Seats that LicenseMemberViewModel.AttemptCreate rejects are skipped; the owner seat is
        // kept and flagged with IsOwner.
        return (from member in Members
                let item = LicenseMemberViewModel.AttemptCreate(member)
                where item != null
                select new ManageEditMemberViewModel
                {
                    Title = item.Description,
                    Tag = item.Title,
                    DaysLeftText = item.Description,
                    IsOwner = member.Type == SeatMemberModel.Types.OWNER,
                }).ToList();
    }

    /// <summary>
    /// A missing type counts as Purchase.
    /// </summary>
    public LicenseType MapLicenseTypeToPlanType(LicenseType? type) => type ?? LicenseType.Purchase;

    /// <summary>
    /// Counts MEMBER seats accepted by AttemptCreate plus the unused seats. Example: 2 members, one
    /// of them rejected, and 3 available seats give 1 + 3 = 4.
    /// </summary>
    public Entitlement GetEntitlements(LicenseType planType) => new(LicenseTypeToString(planType),
        Members.Count(m => m.Type == SeatMemberModel.Types.MEMBER && LicenseMemberViewModel.AttemptCreate(m) != null) + (response?.Seats?.NumAvailable ?? 0));

    /// <summary>
    /// The customer exists exactly when a customerId is given.
    /// </summary>
    public Task<LicenseCustomer> GetLicenceCustomerAccountAsync(string? customerId) => Task.FromResult(new LicenseCustomer(customerId != null));
}
