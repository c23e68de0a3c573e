/*
 * Handles Firebase instance-ID refresh events. When the new token is non-empty and differs from
 * the one stored under "GCMToken", it saves the token, sets it as the application's PushToken and
 * calls Data.SendLogData(0, ...).
 */
using System;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Android.Util;

namespace ixnolor
{
    [Service, IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseIDService : FirebaseInstanceIdService
    {
        private const string TAG = "MyFirebaseIIDService";

        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;

            if (string.IsNullOrEmpty(refreshedToken) == false)
            {
                string oldToken = Data.GetString("GCMToken", this.ApplicationContext, "");

                // An empty stored token counts as a change, so the first token received is always
                // saved and reported.
                if (string.IsNullOrEmpty(oldToken) ||
                    oldToken.Equals(refreshedToken) == false)
                {
                    Data.SetString("GCMToken", refreshedToken, this.ApplicationContext);

                    ((AppDelegate)this.Application).PushToken = refreshedToken;

                    Data.SendLogData(0, this.ApplicationContext);
                }
            }
        }
    }
}
