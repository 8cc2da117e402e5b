// Stand-in for the Microsoft.AppCenter package (analytics service, not served by any registry
// here): App.OnStart starts it; no analytics are sent from here.
using System;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}
