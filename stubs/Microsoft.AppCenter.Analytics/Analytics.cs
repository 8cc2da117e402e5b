// Stand-in for the Microsoft.AppCenter.Analytics package: the service type App.OnStart names.
namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}
