// The start: does Android's part of launching the app on the stand-in device, and Firebase's part of handing it
// messages, and no more. The screen is printed as it changes; lines typed on standard input act as the user:
//   tap TEXT | type FIELD = TEXT | toggle SWITCH on|off | pick PICKER = ITEM | swipe left|right | refresh | back
//   | offline | online | push TITLE | BODY | TYPE | token TEXT | quit
using System;
using Android.OS;
using Android.StandIn;
using Firebase.Messaging;
using welviTec;
using welviTec.Droid;

class Program
{
    static void Main(string[] args)
    {
        App.base_url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("WELVITEC_API") ?? "http://127.0.0.1:5080";
        Phone.Launch<MainActivity>();

        string line;
        while ((line = Console.ReadLine()) != null && line != "quit")
        {
            try
            {
                Act(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("example: " + e.Message);
            }
        }
        Phone.Close();
    }

    static void Act(string line)
    {
        string verb = line.Split(' ')[0], rest = line.Substring(verb.Length).Trim();
        string[] pair = rest.Split(new[] { '=' }, 2);
        switch (verb)
        {
            case "tap": Phone.Tap(rest); break;
            case "type": Phone.Type(pair[0].Trim(), pair.Length > 1 ? pair[1].Trim() : "", true); break;
            case "toggle": Phone.Toggle(rest.Substring(0, rest.LastIndexOf(' ')), rest.EndsWith(" on")); break;
            case "pick": Phone.Pick(pair[0].Trim(), pair[1].Trim()); break;
            case "swipe": Phone.Swipe(rest == "left"); break;
            case "refresh": Phone.PullToRefresh(); break;
            case "back": Phone.Back(); break;
            case "offline": Phone.Online = false; break;
            case "online": Phone.Online = true; break;
            case "push": new MyFirebaseMessagingService().OnMessageReceived(Message(rest.Split('|'))); break;
            case "token": new MyFirebaseMessagingService().OnNewToken(rest); break;
            default: Console.WriteLine("example: tap | type | toggle | pick | swipe | refresh | back | offline | online | push | token | quit"); break;
        }
    }

    // A Firebase data message with the title, body and type given, in that order.
    static RemoteMessage Message(string[] parts)
    {
        var data = new Bundle();
        var keys = new[] { "title", "body", "type" };
        for (var i = 0; i < parts.Length && i < keys.Length; i++)
        {
            data.PutString(keys[i], parts[i].Trim());
        }
        return new RemoteMessage(data);
    }
}
