/*
 * Works out whether a runtime permission still needs the user's approval and reports one of four
 * outcomes through a callback. CheckPermission first checks the grant, then uses the rationale
 * flag and a stored per-permission flag in Data to tell a first request from a lasting refusal.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Java.Lang;

namespace ixnolor
{
	public class PermissionUtility
	{
		/// <summary>
		/// Runtime permissions start at API 23 (M); below it this is false, so every permission
		/// counts as granted.
		/// </summary>
		public static bool ShouldAskPermission() => Build.VERSION.SdkInt >= BuildVersionCodes.M;

		public static bool ShouldAskPermission(Context context, string permission)
		{
			if (ShouldAskPermission())
			{
				var permissionResult = ContextCompat.CheckSelfPermission(context, permission);
				if (permissionResult != Permission.Granted)
				{
					return true;
				}
			}
			return false;
		}

		public enum PermissionUtilityResponse
		{
			PreviouslyDenied, PermissionAsk, PermissionDisabled, PermissionGranted
		}

		public static void CheckPermission(Activity context, string permission, System.Action<PermissionUtilityResponse> result)
		{
			if (ShouldAskPermission(context, permission))
			{
				//Permission isn't enabled.
				if (context.ShouldShowRequestPermissionRationale(permission))
				{
					//Permission is off.
					result(PermissionUtilityResponse.PreviouslyDenied);
				}
				else
				{
					// The stored flag defaults to true, so the first unrationalised check returns
					// PermissionAsk and clears it; later such checks return PermissionDisabled.
					if (Data.GetBool(permission, context, true))
					{
						Data.SetBool(permission, false, context);
						result(PermissionUtilityResponse.PermissionAsk);
					}
					else
					{
						result(PermissionUtilityResponse.PermissionDisabled);
					}
				}
			}
			else
			{
				//Permission is enabled.
				result(PermissionUtilityResponse.PermissionGranted);
			}
		}
	}
}
