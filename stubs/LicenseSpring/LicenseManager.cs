// Stand-in for the LicenseSpring licence service (not served here); it always refuses: no licence is ever current or activated.
namespace LicenseSpring;

public class Configuration
{
    /// <summary>
    /// Only the product code is kept and the keys, app name and version are dropped, unlike
    /// LicenseSpring's Configuration, which keeps them.
    /// </summary>
    public Configuration(string apiKey, string sharedKey, string productCode, string appName, string appVersion, object extendedOptions = null)
    {
        ProductCode = productCode;
    }

    public string ProductCode { get; }
}

public sealed class LicenseID
{
    LicenseID(string key) => Key = key;

    public string Key { get; }

    public static LicenseID FromKey(string key) => new LicenseID(key);
}

public class Customer
{
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Company { get; set; } = string.Empty;
}

public class ProductDetails
{
    public string ProductName { get; set; } = string.Empty;
    public string ProductCode { get; set; } = string.Empty;
}

public interface ILicense
{
    bool IsValid();
    Customer Owner();
    ProductDetails GetProductDetails();
    void Deactivate(bool removeLocalData);
}

public interface ILicenseManager
{
    void Initialize(Configuration configuration);
    ILicense CurrentLicense();
    ILicense ActivateLicense(LicenseID licenseId);
}

public sealed class LicenseManager : ILicenseManager
{
    static readonly LicenseManager instance = new LicenseManager();
    Configuration configuration;

    LicenseManager() { }

    public static ILicenseManager GetInstance() => instance;

    public void Initialize(Configuration configuration) => this.configuration = configuration;

    // The service never grants a licence, so none is current.
    public ILicense CurrentLicense() => null;

    public ILicense ActivateLicense(LicenseID licenseId)
    {
        if (configuration == null)
            throw new LicenseSpringException("The licence manager is not initialized.");
        throw new LicenseSpringException($"The licence service refused to activate key '{licenseId?.Key}' for product '{configuration.ProductCode}'.");
    }
}
