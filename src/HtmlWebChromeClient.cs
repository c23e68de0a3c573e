/*
 * Replaces the web page's JavaScript alert, prompt and confirm boxes with native dialogs on the
 * held activity, all titled "Sample Shop". Each handler returns true, so the page waits until a
 * button or a cancel settles its JsResult, and console messages get the default handling.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using System;

namespace ixnolor
{
	public class HtmlWebChromeClient : WebChromeClient
	{
		private Activity m_a;

		public HtmlWebChromeClient(Activity activity)
		{
			m_a = activity;
		}

		public override bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			// With cancelling turned off, OK is the only way out, so result.Confirm always runs
			// and the script's alert call returns.
			new AlertDialog.Builder(m_a).SetTitle("Sample Shop").SetMessage(message).SetCancelable(false)
				.SetPositiveButton(Android.Resource.String.Ok, (a, b) => { result.Confirm(); })
				.Create().Show();
			return true;
		}

		public override bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result)
		{
			var et = new EditText(m_a);
			et.Text = defaultValue;

			var d = new AlertDialog.Builder(m_a).SetTitle("Sample Shop").SetView(et).SetMessage(message)
				.SetPositiveButton(Android.Resource.String.Ok, (a, b) => { result.Confirm(et.Text); })
				.SetNegativeButton(Android.Resource.String.Cancel, (a, b) => { result.Cancel(); })
				.Create();
			// Back or an outside tap cancels the dialog without pressing a button; this handler
			// settles the result in that case so the script is not left waiting.
			d.CancelEvent += (a, b) => { result.Cancel(); };
			d.Show();
			return true;
		}

		public override bool OnJsConfirm(WebView view, string url, string message, JsResult result)
		{
			var d = new AlertDialog.Builder(m_a).SetTitle("Sample Shop").SetMessage(message)
				.SetPositiveButton(Android.Resource.String.Ok, (a, b) => { result.Confirm(); })
				.SetNegativeButton(Android.Resource.String.Cancel, (a, b) => { result.Cancel(); })
				.Create();
			d.CancelEvent += (a, b) => { result.Cancel(); };
			d.Show();
			return true;
		}

		public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
		{
			return base.OnConsoleMessage(consoleMessage);
		}
	}
}
