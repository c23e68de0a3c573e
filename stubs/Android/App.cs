// Stand-in for Android.App: the application, activities with the host's activity stack, dialogs
// (kept and shown on the screen), notifications and the attributes the app is marked with.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool AllowBackup { get; set; }
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public string[] Actions;
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Categories { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; internal set; }

        public Application() { }

        public virtual void OnCreate() { }

        public override Context ApplicationContext { get { return this; } }
    }

    public class Activity : ContextWrapper
    {
        private Window m_window;
        private Intent m_intent;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        private readonly int m_iInstall = Host.Installs;

        public Activity() { }

        internal void Attach(Intent intent, Activity caller, int iRequestCode)
        {
            m_intent = intent;
            Caller = caller;
            RequestCode = iRequestCode;
        }

        public Intent Intent { get { return m_intent; } set { m_intent = value; } }
        public Application Application { get { return Host.App; } }
        public override Context ApplicationContext { get { return Host.App; } }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Window Window { get { return m_window ?? (m_window = new Window(this)); } }
        public IWindowManager WindowManager { get { return Android.Views.WindowManagerImpl.Instance; } }
        public LayoutInflater LayoutInflater { get { return LayoutInflater.From(this); } }
        /// <summary>
        /// Always null in this stub, unlike Android, where it returns the view in the activity's
        /// window that currently has focus.
        /// </summary>
        public View CurrentFocus { get { return null; } }

        /// <summary>
        /// OnCreate always gets a null bundle here, so saved state never comes back. Android passes
        /// in the state that was saved before the activity was recreated.
        /// </summary>
        internal void PerformCreate() { OnCreate(null); }
        internal void PerformResume() { OnResume(); }
        internal void PerformPause() { OnPause(); }
        internal void PerformDestroy() { IsDestroyed = true; OnDestroy(); }
        internal void PerformActivityResult(int iRequestCode, Result result, Intent data) { OnActivityResult(iRequestCode, result, data); }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults) { }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                Host.Finished(this);
            }
        }

        /// <summary>
        /// Finishes at once with no exit transition, whereas Android first plays the shared-element
        /// return transition and then finishes.
        /// </summary>
        public void FinishAfterTransition() { Finish(); }

        public void SetResult(Result resultCode) { ResultCode = resultCode; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.StartActivity(this, intent, requestCode);
        }

        public void StartActivityForResult(Type type, int requestCode)
        {
            StartActivityForResult(new Intent(this, type), requestCode);
        }

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null));
        }

        public View FindViewById(int id) { return Window.DecorView.FindViewById(id); }
        public T FindViewById<T>(int id) where T : View { return (T)Window.DecorView.FindViewById(id); }

        public void RunOnUiThread(Action action)
        {
            if (Host.IsUiThread)
            {
                action();
            }
            else
            {
                // an activity of an earlier install is gone with its process: its threads' posts do not run
                Host.Post(() => { if (m_iInstall == Host.Installs) action(); });
            }
        }

        public void RunOnUiThread(Java.Lang.IRunnable action) { RunOnUiThread(action.Run); }

        /// <summary>
        /// Empty body: the animations are ignored, unlike Android, where they replace the
        /// animations of the next activity transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }

        /// <summary>
        /// Only runs the query. Android's managed query also ties the cursor to the activity's
        /// lifecycle and closes it when the activity is destroyed.
        /// </summary>
        public Android.Database.ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);
        }

        /// <summary>
        /// Always false here, so a rationale is never asked for. Android returns true after the
        /// user has denied the permission once without choosing not to be asked again.
        /// </summary>
        public bool ShouldShowRequestPermissionRationale(string permission) { return false; }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Android.Support.V4.App.ActivityCompat.RequestPermissions(this, permissions, requestCode);
        }
    }

    public class Service : ContextWrapper
    {
        public Application Application { get { return Host.App; } }
        public override Context ApplicationContext { get { return Host.App; } }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ActivityOptions : Java.Lang.Object
    {
        /// <summary>
        /// Ignores the activity and the shared elements, and ToBundle gives an empty bundle, so no
        /// scene transition is described, unlike Android.
        /// </summary>
        public static ActivityOptions MakeSceneTransitionAnimation(Activity activity, params Java.Lang.Object[] sharedElements) { return new ActivityOptions(); }
        public Bundle ToBundle() { return new Bundle(); }
    }

    // A dialog is a small view tree shown over its activity; the host prints and taps it.
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal Activity Owner;
        internal LinearLayout Root;
        internal bool Cancelable = true;
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public Dialog(Context context)
        {
            Owner = context as Activity ?? Host.Top;
            Root = new LinearLayout(context) { Orientation = Orientation.Vertical };
        }

        public virtual void Show()
        {
            IsShowing = true;
            lock (Host.Dialogs)
            {
                if (!Host.Dialogs.Contains(this)) Host.Dialogs.Add(this);
            }
        }

        public void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (Host.Dialogs) { Host.Dialogs.Remove(this); }
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        public void SetCancelable(bool flag) { Cancelable = flag; }
    }

    public class AlertDialog : Dialog
    {
        private TextView m_title;
        private TextView m_message;
        private FrameLayout m_custom;
        private LinearLayout m_buttons;

        internal AlertDialog(Context context) : base(context)
        {
            m_title = new TextView(context);
            m_message = new TextView(context);
            m_custom = new FrameLayout(context);
            m_buttons = new LinearLayout(context);
            Root.AddView(m_title);
            Root.AddView(m_message);
            Root.AddView(m_custom);
            Root.AddView(m_buttons);
        }

        public void SetTitle(string title) { m_title.Text = title; }
        public void SetMessage(string message) { m_message.Text = message; }
        public void SetView(View view) { m_custom.RemoveAllViews(); m_custom.AddView(view); }

        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler)
        {
            AddButton(text, -1, handler);
        }

        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler)
        {
            AddButton(text, -2, handler);
        }

        /// <summary>
        /// Each call adds one more button, in call order. Android keeps one slot for each button
        /// kind, so setting the positive button twice replaces the first one.
        /// </summary>
        internal void AddButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
        {
            Button b = new Button(m_buttons.Context) { Text = text };
            b.Click += (s, e) =>
            {
                // The dialog is dismissed before the handler runs here, whereas Android calls the
                // click listener first and dismisses the dialog afterwards.
                Dismiss();
                handler?.Invoke(this, new DialogClickEventArgs(which));
            };
            m_buttons.AddView(b);
        }

        public class Builder : Java.Lang.Object
        {
            private AlertDialog m_dialog;
            private Context m_context;

            public Builder(Context context)
            {
                m_context = context;
                m_dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title) { m_dialog.SetTitle(title); return this; }
            public Builder SetMessage(string message) { m_dialog.SetMessage(message); return this; }
            public Builder SetView(View view) { m_dialog.SetView(view); return this; }
            public Builder SetCancelable(bool cancelable) { m_dialog.SetCancelable(cancelable); return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { m_dialog.AddButton(text, -1, handler); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetPositiveButton(m_context.GetString(textId), handler); }
            public Builder SetPositiveButton(int textId, IDialogInterfaceOnClickListener listener) { return SetPositiveButton(m_context.GetString(textId), (s, e) => listener?.OnClick(m_dialog, e.Which)); }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { m_dialog.AddButton(text, -2, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) { return SetNegativeButton(m_context.GetString(textId), handler); }

            /// <summary>
            /// Returns the one dialog built in the Builder's constructor on every call, so Show
            /// also reuses it. Android's create builds a new dialog each time it is called.
            /// </summary>
            public AlertDialog Create() { return m_dialog; }
            public AlertDialog Show() { m_dialog.Show(); return m_dialog; }
        }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }
    public enum NotificationVisibility { Secret = -1, Private = 0, Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShowBadge { get; private set; } = true;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public void SetShowBadge(bool showBadge) { ShowBadge = showBadge; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();
        public static bool Enabled = true;

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (Channels)
            {
                NotificationChannel ch;
                return Channels.TryGetValue(channelId, out ch) ? ch : null;
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels) { Channels[channel.Id] = channel; }
        }

        public bool AreNotificationsEnabled() { return Enabled; }
    }
}
