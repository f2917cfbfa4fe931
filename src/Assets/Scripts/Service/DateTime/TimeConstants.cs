/*
 * Game time is held as a tick count in which one tick is one millisecond, as the divisions by
 * kMillisecondsPerDay show. FormattedDate splits such a count into days, hours, minutes, seconds
 * and milliseconds, and builds short display strings from them. GetTimeStringNoAlloc repeats the
 * same split and display rule straight from a tick count, without building the struct.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.Service.DateTime
{
    public class TimeConstants
    {
        public const int kMillisecondsPerSecond = 1000;
        public const int kSecondsPerMinute = 60;
        public const int kMinutesPerHour = 60;
        public const int kHoursPerDay = 24;
        public const int kDaysPerWeek = 7;
        public const long kMillisecondsPerDay = 24L * 60 * 60 * 1000;
        public const long kMillisecondsPerHour = 60L * 60 * 1000;
        public const long kMillisecondsPerMinute = 60L * 1000;
        public const long kSecondsPerHour = 60L * 60;

        /// <summary>
        /// A float approximation of 1/60000 for converting milliseconds to minutes.
        /// </summary>
        public const float kMinutesPerMillisecond = 1f / (60L * 1000);
    }

    public struct FormattedDate
    {
        public long Ticks;
        public int Milliseconds;
        public int Seconds;
        public int Minutes;
        public int Hours;
        public int Days;
        public int TicksOfDay;

        public FormattedDate(long ticks)
        {
            Ticks = ticks;
            long runningTotal = ticks;
            // Each part is taken by integer division and the remainder carries on; 90,061,001
            // ticks give 1 day, 1 h, 1 m, 1 s and 1 ms, with TicksOfDay 3,661,001.
            Days = (int)(ticks / TimeConstants.kMillisecondsPerDay);
            // Days is int, but multiplying by the long constant keeps the product in long.
            long daysTemp = Days * TimeConstants.kMillisecondsPerDay;
            runningTotal -= daysTemp;

            //TicksOfDay is intended to allow more accurate operations using time such as interpolation during morning and night.
            TicksOfDay = (int)runningTotal; 

            // TicksOfDay is always below 86,400,000 for non-negative ticks, so the cast to int
            // fits.
            Hours = (int)(runningTotal / TimeConstants.kMillisecondsPerHour);
            runningTotal -= Hours * TimeConstants.kMillisecondsPerHour;

            Minutes = (int)(runningTotal / TimeConstants.kMillisecondsPerMinute);
            runningTotal -= Minutes * TimeConstants.kMillisecondsPerMinute;

            Seconds = (int)(runningTotal / TimeConstants.kMillisecondsPerSecond);
            runningTotal -= Seconds * TimeConstants.kMillisecondsPerSecond;

            Milliseconds = (int)runningTotal;
        }

        public DayOfWeek GetDayOfWeek()
        {
            return DayOfWeek.SUNDAY; 
        }

        // Gets the time back in 24 hour format. 3pm is 15.
        public float GetHourOfDay()
        {
            // Example: 15 h 30 m gives 15.5.
            return Hours + (Minutes / 60f) + (Seconds / (60f*60f)) + (Milliseconds/3600000f);
        }

        //Gets the total time measured in hours
        public float GetTotalHours()
        {
            // Example: 2 days and 6 h 30 m gives 54.5.
            return (Days * 24) + Hours + (Minutes / 60f) + (Seconds / (60f * 60f)) + (Milliseconds / 3600000f);
        }

        public override string ToString()
        {
            return Days.ToString() + "d " + Hours.ToString() + "h " + Minutes.ToString() + "m";
        }

        public string GetTimeString()
        {
            //Little quirks where this rounds but only for the minutes case. I.E. 7:31 -> 8h and 7:15 -> 7h
            float numHours = Hours;
            // Days fold into hours, so 1 day 7 h 31 m shows "32h"; exactly 30 minutes stays at 31,
            // and seconds are ignored.
            if(Days > 0)
            {
                numHours += Days * 24;
            }

            if(numHours > 0)
            {
                if(Minutes > 30)
                {
                    numHours++;
                }
                return numHours.ToString() + "h";
            }
            else
            {
                // Reached only when days and hours are both zero, so 45 minutes shows "45m" and 20
                // seconds shows "0m".
                return Minutes.ToString() + "m";
            }
        }

        public static string GetTimeStringNoAlloc(long ticks)
        {
            //NoAlloc
            long runningTotal = ticks;
            var numDays = (int)(ticks / TimeConstants.kMillisecondsPerDay);
            long daysTemp = numDays * TimeConstants.kMillisecondsPerDay;
            runningTotal -= daysTemp;

            var numHours = (int)(runningTotal / TimeConstants.kMillisecondsPerHour);
            runningTotal -= numHours * TimeConstants.kMillisecondsPerHour;

            var numMinutes = (int)(runningTotal / TimeConstants.kMillisecondsPerMinute);
            runningTotal -= numMinutes * TimeConstants.kMillisecondsPerMinute;

            var numSeconds = (int)(runningTotal / TimeConstants.kMillisecondsPerSecond);
            runningTotal -= numSeconds * TimeConstants.kMillisecondsPerSecond;

            //Little quirks where this rounds but only for the minutes case. I.E. 7:31 -> 8h and 7:15 -> 7h
            float displayTimeInHours = numHours; 
            // The same display rule as GetTimeString, with one extra case for times under a
            // minute.
            if(numDays > 0)
            {
                displayTimeInHours += numDays * 24;
            }

            if(displayTimeInHours > 0)
            {
                if(numMinutes > 30)
                {
                    displayTimeInHours++;
                }
                return displayTimeInHours.ToString() + "h";
            }
            else if(numMinutes < 1)
            {
                // With no hours and no whole minute, seconds are shown instead; 45,000 ticks give
                // "45s", where GetTimeString would give "0m".
                return numSeconds.ToString() + "s";
            }
            else
            {
                return numMinutes.ToString() + "m";
            }
        }
    }
}
