namespace MelveVo.Plugin.Promotion.NewsletterSubscription;

/// <summary>
/// Represents the licence state of the plugin. Values are set explicitly and 2 is skipped, so code
/// converting numbers to this enum must not assume a contiguous range.
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// Plugin is not registered and license is not valid
    /// </summary>    
    Unregistered = 0,
    /// <summary>
    /// License is registered
    /// </summary> 
    Registered = 1,
    /// <summary>
    /// License is expired
    /// </summary>
    Expired = 3,
    /// <summary>
    /// License is invalid
    /// </summary>
    BadProof = 4,
    /// <summary>
    /// License SerialNumber is not from current installation
    /// </summary>
    BadSerialNumber = 5,
    /// <summary>
    /// Don't check expire date in development mode
    /// </summary>
    Development = 6,
    /// <summary>
    /// Contact to support
    /// </summary>
    ContactToSupport = 7,
    /// <summary>
    /// TrialExpired
    /// </summary>
    TrialExpired = 8
}
