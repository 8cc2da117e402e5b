// Stand-in for the Microsoft.AppCenter.Crashes package: the service type App.OnStart names.
namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
