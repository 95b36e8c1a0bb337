/*
 * Connects the plugin to the LicenseSpring library. It initialises the library's singleton license
 * manager with a Configuration built from two decrypted keys and fixed product fields, then keeps
 * the resulting ILicense in one static field. CurrentLicense fills that field lazily on its first
 * read. Activate overwrites it with a newly activated license, and IsValid,
 * LicenseStatusUserDescription and Deactivate all read through CurrentLicense. Activate and
 * Deactivate catch each LicenseSpring exception type, turn it into a localized message and return
 * false, so callers get a status and a text instead of an exception.
 */
using Eto.Forms;
using LicenseSpring;
using TELSAZO.Pack;
using TELSAZO.Pack.Language;
using Rhino.Commands;
using System;

namespace TELSAZO.Pack.Licensing 
{
    internal static class LicenseSpringLicensing
    {
        // This getter is intended to construct the Configuration it will automatically generate  a new machine lock key
        // which as its intended usage , should only be retreived once
        // hence the data is stored in _current_license and is retrieved from the LicenSpring Manager rather than reconstructed
        // Encryption by the consuming code only prevents trivial tampering
        private static Configuration Configuration
        {
            // Each read builds a new Configuration and decrypts both keys again. Its six
            // positional arguments are the two decrypted keys, a product code, an application
            // name, a version string and null.
            get
            {
                return new Configuration(
                    SymmetricEncryption.DecryptString("<encryption-key>", "<encrypted-api-key>"),
                    SymmetricEncryption.DecryptString("<encryption-key>", "<encrypted-shared-key>"),
                    "r7dpack_beta",
                    "ValreLix (Beta)",
                    "7.0.0.1",
                    null
                );
            }       
        }

        /// <summary>
        /// Shared cache: CurrentLicense fills it lazily and Activate replaces it. It stays null
        /// until one of them stores a license.
        /// </summary>
        private static ILicense _current_license;  
        
        /// <summary>
        ///  Protected
        /// </summary>
        internal static ILicense CurrentLicense
        {
            get
            {
                // If the manager's CurrentLicense() returns null, the field stays null and the
                // next read initialises the manager again.
                if (_current_license == null)
                {
                    ILicenseManager licenseManager = LicenseManager.GetInstance();  
                    licenseManager.Initialize(Configuration);
                    _current_license = licenseManager.CurrentLicense();
                }
                return _current_license;
            }
        }
        /// <summary>
        /// Indicates when the license passes examination based on it's current status
        /// </summary>
        internal static bool IsValid 
        {
            get {                   
                    // A null license counts as invalid instead of throwing. The second
                    // CurrentLicense read hits the cache once a license has been loaded.
                    return CurrentLicense == null ? false : CurrentLicense.IsValid();               
                }
        }
        
        internal static string LicenseStatusUserDescription
        { 
            get {
                // Owner and product details are read only for a valid license; any other state
                // gets the fixed text below.
                if (IsValid)
                {
                    ILicense current_license = CurrentLicense;
                    Customer owner = current_license.Owner();
                    ProductDetails productDetails = current_license.GetProductDetails();
                    
                    // Optional details
                    string  company = owner.Company.Length > 0 ? " (" + owner.Company + ")" : string.Empty;
              
                    string output = @"-------------------------------------------" + "\n" +
                                    $"License Status: Valid." + "\n" +
                                    $"Product Name: { productDetails.ProductName }"+ "\n" +
                                    $"Product Code: { productDetails.ProductCode }" + "\n" +
                                    $"Owner: {owner.FirstName} {owner.LastName} {company}"+ "\n" +
                                    @"-------------------------------------------";
                    return output; 
                }
                return "Invalid License. Get a license key from vendor.example then add it using the command : DLPKLicenseManager.";
            }
        }

        /// <summary>
        /// Initialises the manager with a new Configuration, parses the key and activates it. On
        /// success the new license replaces the cache, so CurrentLicense returns it without loading
        /// again; on any caught failure the cache keeps its earlier value.
        /// </summary>
        internal static bool Activate(string license_key, out string message)
        {
            try
            {                
                ILicenseManager licenseManager = LicenseManager.GetInstance();
                
                licenseManager.Initialize(Configuration);

                LicenseID licenseId = LicenseID.FromKey(license_key);
                _current_license = licenseManager.ActivateLicense(licenseId);

                // Success
                message = Strings.LicenseSpringActivationSuccess;
                return true; 
            }
            catch (LicenseDeletedException)
            {               
                message = Strings.LicenseSpringLicenseDeletedException;
                return false;
            }
            catch (LicenseDisabledException)
            {   
                message = Strings.LicenseSpringLicenseDisabledException;
                return false;
            }
            catch (TrialLicenseExpiredException)
            {                
                message = Strings.LicenseSpringTrialLicenseExpiredException;
                return false;
            }
            catch (LicenseExpiredException)
            {                
                message = Strings.LicenseSpringLicenseExpiredException;
                return false;
            }
            catch (LicenseInactiveException)
            {            
                message = Strings.LicenseSpringLicenseInactiveException;
                return false;
            }
            catch (LicenseSpringException)
            {
                message = Strings.LicenseSpringLicenseSpringException;
                return false;
            }
        }

        /// <summary>
        /// Reading CurrentLicense here may first run the lazy manager initialisation. When there is
        /// no license, message is null, so callers must allow for a null text.
        /// </summary>
        internal static bool Deactivate(out string message)
        {
            // For non-floating license, we also need to unlink the license from the machine ID
            
            if (CurrentLicense == null)
            {
                message = null;
                return false; // Action not taken. Nothing to deactivate
            }

            try
            {
                // _current_license is not cleared after this call, so later reads return the same
                // ILicense object.
                CurrentLicense.Deactivate(true);
                message = Strings.LicenseDeactivated;
                return true;
            }
            catch (LicenseDeletedException)
            {              
                message = Strings.LicenseSpringLicenseDeletedException;
                return false;
            }
            catch (LicenseDisabledException)
            {               
                message = Strings.LicenseSpringLicenseDisabledException;
                return false;
            }
            catch (TrialLicenseExpiredException)
            {                
                message = Strings.LicenseSpringTrialLicenseExpiredException;
                return false;
            }
            catch (LicenseExpiredException)
            {                
                message = Strings.LicenseSpringLicenseExpiredException;
                return false;
            }
            catch (LicenseInactiveException)
            {                
                message = Strings.LicenseSpringLicenseInactiveException;
                return false;
            }
            catch (LicenseSpringException)
            {
                message = Strings.LicenseSpringLicenseSpringException;
                return false;
            }
        }
    }
}
