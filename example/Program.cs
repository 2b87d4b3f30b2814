// The start: does Android's part of launching the app on the stand-in device, and no more.
// The screen is printed as it changes; lines typed on standard input act as the user:
//   tap TEXT | type FIELD = TEXT | toggle SWITCH on|off | pick PICKER = ITEM | back | offline | online | quit
using System;
using Android.StandIn;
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
        string[] pair = rest.Split(new[] { " = " }, 2, StringSplitOptions.None);
        switch (verb)
        {
            case "tap": Phone.Tap(rest); break;
            case "type": Phone.Type(pair[0], pair.Length > 1 ? pair[1] : "", true); break;
            case "toggle": Phone.Toggle(rest.Substring(0, rest.LastIndexOf(' ')), rest.EndsWith(" on")); break;
            case "pick": Phone.Pick(pair[0], pair[1]); break;
            case "back": Phone.Back(); break;
            case "offline": Phone.Online = false; break;
            case "online": Phone.Online = true; break;
            default: Console.WriteLine("example: tap | type | toggle | pick | back | offline | online | quit"); break;
        }
    }
}
