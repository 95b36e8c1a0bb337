// Stand-in for the LicenseSpring licence service (not served here), which always refuses: the errors it reports.
namespace LicenseSpring;

public class LicenseSpringException : Exception
{
    public LicenseSpringException(string message) : base(message) { }
}

public class LicenseDeletedException : LicenseSpringException
{
    public LicenseDeletedException(string message) : base(message) { }
}

public class LicenseDisabledException : LicenseSpringException
{
    public LicenseDisabledException(string message) : base(message) { }
}

public class LicenseExpiredException : LicenseSpringException
{
    public LicenseExpiredException(string message) : base(message) { }
}

public class TrialLicenseExpiredException : LicenseExpiredException
{
    public TrialLicenseExpiredException(string message) : base(message) { }
}

public class LicenseInactiveException : LicenseSpringException
{
    public LicenseInactiveException(string message) : base(message) { }
}
