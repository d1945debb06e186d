/*
 * Two settings that describe a startup registration: its scope and its provider.
 */
namespace StartupHelper
{
    
    public enum RegistrationScope
    {
        
        Local,
        
        Global
    }

    
    public enum StartupProviders
    {
        
        Task,
        
        Registry
    }
}
