// Stand-in for the CRM SDK sample helper that registers this device with Windows Live ID, a
// sign-in service that is not rebuilt: it registers nothing and makes up the device's credentials.
using System;
using System.ServiceModel.Description;

namespace Microsoft.Xrm.Sdk.Client
{
    /// <summary>
    /// Stand-in that gives the device credentials CrmOnlineClient passes to its proxies.
    /// </summary>
    public static class DeviceIdManager
    {
        //Returns device credentials with a generated device name and password.
        public static ClientCredentials LoadOrRegisterDevice()
        {
            var credentials = new ClientCredentials();
            credentials.UserName.UserName = "device-" + Guid.NewGuid().ToString("N");
            credentials.UserName.Password = Guid.NewGuid().ToString("N");
            return credentials;
        }
    }
}
