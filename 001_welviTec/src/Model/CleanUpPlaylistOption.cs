/*
 * Describes a playlist clean-up period as a number plus a unit code, and builds localized display
 * text from them.
 */
using System;

namespace welviTec.Model
{
    public class CleanUpPlaylistOption
    {
        public bool Active { get; set; }
        public int PeriodValue { get; set; }
        public string PeriodType { get; set; }

        public string Display {
            get
            {
                // A zero period reads as Never whatever the unit. The unit 'w' uses the weeks
                // text. Any other unit uses the singular month text for 1 and the months text
                // otherwise, so 3 with 'm' formats TimePeriodMonths with 3.
                if (this.PeriodValue == 0)
                {
                    return "Never";
                }
                else
                {
                    if (PeriodType == "w")
                    {
                        return String.Format(Resources.AppResources.TimePeriodWeeks, PeriodValue);
                    }
                    else
                    {
                        if (PeriodValue == 1)
                        {
                            return String.Format(Resources.AppResources.TimePeriodMonth, PeriodValue);
                        }
                        else
                        {
                            return String.Format(Resources.AppResources.TimePeriodMonths, PeriodValue);
                        }
                    }
                }

            }
        }

       
    }
}
