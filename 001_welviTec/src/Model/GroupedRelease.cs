/*
 * A list of releases that also carries a group title and a flag marking the group as today's.
 */
using System.Collections.Generic;

namespace welviTec.Model
{
    public class GroupedRelease : List<Release>
    {
        public string Title { get; set; }
        public bool IsToday { get; set; }


        public GroupedRelease(string title, string shortName, bool isToday)
        {
            Title = title;
            IsToday = isToday;
        }

    }


}
