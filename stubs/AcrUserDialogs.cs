// Stand-in for Acr.UserDialogs: an alert stays open until the user taps its button or its token is cancelled.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
    }

    public class Alert
    {
        readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>();

        internal Alert(string message, string title, string okText)
        {
            Message = message;
            Title = title;
            OkText = okText;
        }

        public string Message { get; }
        public string Title { get; }
        public string OkText { get; }
        public bool IsOpen => !_closed.Task.IsCompleted;
        internal Task Closed => _closed.Task;

        /// <summary>The user taps the alert's button.</summary>
        public void Tap() => _closed.TrySetResult(true);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; private set; }
        public static List<Alert> Alerts { get; } = new List<Alert>();

        /// <summary>
        /// The activity is ignored in this stub and alerts are only recorded in Alerts.
        /// Acr.UserDialogs keeps the activity to show its dialogs on screen.
        /// </summary>
        public static void Init(Activity activity) => Instance = new Dialogs();

        class Dialogs : IUserDialogs
        {
            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            {
                var alert = new Alert(message, title, okText);
                lock (Alerts)
                    Alerts.Add(alert);
                cancelToken?.Register(alert.Tap);
                return alert.Closed;
            }
        }
    }
}
