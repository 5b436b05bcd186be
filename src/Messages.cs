using BelneVel.KRCModel;

namespace BelneVel.TechPackageServices
{
    /// <summary>
    /// TPInitializationFailed follows implicitly with the value 2.
    /// </summary>
    public enum Messages
    {
        // Die Technikpakete wurden neu initialisiert
        TPInitialized = 1,
        
        // Die Technikpakete konnten nicht initialisiert werden
        TPInitializationFailed
    }
}
