/*
 * Handles Firebase Cloud Messaging events for the app. New registration tokens are passed to App
 * on the thread pool, and incoming data messages become local notifications. Each message's data
 * map supplies the title, body and type. The type selects one of the channels MainActivity
 * creates, and festival messages also trigger a festival reload.
 */
using System;

using Android.App;
using System.Threading.Tasks;
using Firebase.Messaging;
using Android.Util;
using Android.Content;
using Android.OS;

namespace welviTec.Droid
{
    [Service(Exported = true)]
	[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
	public class MyFirebaseMessagingService : FirebaseMessagingService
	{
		const string TAG = "MyFirebaseMsgService";
		// Firebase calls this when the device token changes, and the token goes straight to
		// App.SetNHRegId.
		public override void OnNewToken(string token)
		{
            SendRegistrationToServer(token);
        }

        // Task.Run moves SetNHRegId onto the thread pool, and OnNewToken returns without waiting
        // for it.
        async void SendRegistrationToServer(string token)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                App.Current.SetNHRegId(token);
            });
        }

		// Reads the "title", "body" and "type" keys from the data map, so a message must carry all
		// three.
		public override void OnMessageReceived(RemoteMessage message)
		{
            //We encode data in the data tag of the message, this is different for each OS so it's important to parse in the same manner
            SendNotification(message.Data["title"], message.Data["body"], message.Data["type"]);
		}

		async Task SendNotification(string notificationTitle, string notificationBody, string notificationType)
		{
            // A body of "silent update", an empty body or a type of "Silent" all produce no
            // notification, because the type is uppercased before the comparison.
            if (notificationBody.Contains("silent") || notificationBody == "" || notificationType.ToUpper() == "SILENT")
            { 
                return; 
            }

            var manager = (NotificationManager)Android.App.Application.Context.GetSystemService(Android.App.Application.NotificationService);

            // Tapping the notification opens MainActivity. ClearTop removes any activities above
            // it, and Immutable is required for pending intents on recent Android versions.
            var intent = new Intent(this, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.Immutable);

			var notificationBuilder = new Notification.Builder(this)
				.SetSmallIcon(Resource.Drawable.icon)
				.SetContentTitle(notificationTitle)
				.SetContentText(notificationBody)
				.SetAutoCancel(true)
				.SetContentIntent(pendingIntent);

			// Channels exist only from Android O, so older versions get no channel id. Matching is
			// case-insensitive: "festivals" maps to "festivals", and any unknown type maps to
			// "general".
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
                if (notificationType.ToUpper() == "NEWRELEASES")
                {
                    notificationBuilder.SetChannelId("default");
                }
                else if(notificationType.ToUpper() == "UPCOMINGRELEASES")
                {
                    notificationBuilder.SetChannelId("defaultupcoming");
                }
                else if(notificationType.ToUpper() == "FESTIVALS")
                {
                    notificationBuilder.SetChannelId("festivals");
                }
                else
                {
                    notificationBuilder.SetChannelId("general");
                }
			}

			// Uses id 0 every time, so each new notification replaces the one shown before.
			manager.Notify(0, notificationBuilder.Build());

            // Festival messages also reload the festival list after the notification is posted.
            if (notificationType.ToUpper() == "FESTIVALS")
            {
                App.FestivalManager.LoadFestivals(true);
            }
        }
	}
}
