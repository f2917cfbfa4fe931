/*
 * Shows the in-game time, the day count, day or night art, and a weather overlay with a weather
 * tooltip. Start registers for day/night, weather and day-change events, then calls OnEvent once
 * for each so the display is correct before the first event arrives. Update redraws the clock text
 * every frame but rebuilds the weather tooltip only when the hour changes. OnEvent handles the
 * sprite, color and date text changes.
 */
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using Assets.Scripts.Service.Events;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using LocalizedString = UnityEngine.Localization.LocalizedString;

namespace Assets.Scripts.UI.Widgets
{
    [DisallowMultipleComponent]
    public class DateTimeWidget : MonoBehaviour, IGlobalEventHandler
    {
        public Image DayNightBackground;
        public Sprite DayBG;
        public Sprite NightBG;
        public Image SunMoonImage;
        public Image OverlayImage;
        public Sprite Sun;
        public Sprite Moon;
        public Sprite Overlay_Cloudy;
        public Sprite Overlay_Raining;
        public Sprite Overlay_Snowing;
        public TextMeshProUGUI TimeText;
        public TextMeshProUGUI DateText;
        public LocalizedString Days;
        public Color DaysTextColorDay;
        public Color DaysTextColorNight;

        public TooltipTrigger Tooltip;
        public LocalizedString WeatherTooltip;

        /// <summary>
        /// Starts at -1, an hour no clock can show, so the first Update always fills the weather
        /// tooltip.
        /// </summary>
        private int mDisplayedHours = -1;
        private int mPreviousMinutes;

        #region Monobehavior Functions

        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kDayNightChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kWeatherChanged, gameObject);
            Services.EventsManager.AddListener(GlobalEventType.kDayChanged, gameObject);
            
            OnEvent(GlobalEventType.kDayNightChanged, null);
            OnEvent(GlobalEventType.kWeatherChanged, null);
            OnEvent(GlobalEventType.kDayChanged, null);
        }

        private void Update()
        {
            // The game clock is read as milliseconds and scaled to DateTime ticks; for example,
            // 3,600,000 ms gives 01:00 on the first day of DateTime's calendar.
            System.DateTime now = new System.DateTime(Services.DateTime.DateTimeTicks * System.TimeSpan.TicksPerMillisecond);

            if (now.Minute % 5 == 0)
            {
                mPreviousMinutes = now.Minute;
            }
            
            // Uses the short time pattern of the currently selected locale, so the clock follows
            // that locale's 12- or 24-hour format.
            string newTimeString = now.ToString("t", LocalizationSettings.SelectedLocale.Formatter);
            TimeText.text = newTimeString;

            int hours = now.Hour;
            // The tooltip text is rebuilt once per in-game hour rather than every frame.
            if (hours != mDisplayedHours)
            {
                mDisplayedHours = hours;
            
                WeatherDefinition nextWeather = Services.Weather.NextWeatherDef;
                WeatherDefinition currentWeather = Services.Weather.CurrentWeatherDef;
                if (currentWeather != null)
                {
                    // Time left until the next weather change is the transition time minus the
                    // alarm service's last update time, formatted as a time string.
                    string newWeatherTimerText = FormattedDate.GetTimeStringNoAlloc(Services.Weather.NextWeatherTransitionTime - 
                                                                                    Services.AlarmService.LastUpdateTimeTicks);
                    // The localized tooltip template receives the current weather name, the next
                    // weather name and the remaining time, in that order.
                    Tooltip.SetText("BodyText", 
                        Localization.LocalizeString(WeatherTooltip,
                            Localization.LocalizeString(currentWeather.Name),
                            Localization.LocalizeString(nextWeather.Name),
                            newWeatherTimerText));
                }
            }
        }

        #endregion

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            switch(eventType)
            {
                case GlobalEventType.kDayNightChanged:
                    bool isDayTime = Services.DateTime.IsDayTime();

                    Sprite newIcon = isDayTime ? Sun : Moon;
                    // Assigns the sprite only when it differs from the one already shown.
                    if (SunMoonImage.sprite != newIcon)
                    {
                        SunMoonImage.sprite = newIcon;
                    }
                    
                    Sprite newBg = isDayTime ? DayBG : NightBG;
                    DayNightBackground.sprite = newBg;
                    // The date text colour follows day or night so it stays readable against the
                    // swapped background.
                    DateText.color = isDayTime ? DaysTextColorDay : DaysTextColorNight;
                    break;

                case GlobalEventType.kDayChanged:
                    // Only the day count from the formatted date is inserted into the Days
                    // template.
                    DateText.text = Localization.LocalizeString(Days, Services.DateTime.GetFormattedDate().Days);
                    break;

                case GlobalEventType.kWeatherChanged:
                    WeatherDefinition weather = Services.Weather.CurrentWeatherDef;
                    // A null current weather leaves the overlay as it was.
                    if (weather != null)
                    {
                        switch (weather.WeatherType)
                        {
                            case WeatherDefinition.WeatherTypes.Cloudy:
                                OverlayImage.sprite = Overlay_Cloudy;
                                OverlayImage.enabled = true;
                                break;
                            case WeatherDefinition.WeatherTypes.Rain:
                                OverlayImage.sprite = Overlay_Raining;
                                OverlayImage.enabled = true;
                                break;
                            case WeatherDefinition.WeatherTypes.Snow:
                                OverlayImage.sprite = Overlay_Snowing;
                                OverlayImage.enabled = true;
                                break;
                            // Weather types other than cloudy, rain and snow hide the overlay.
                            default:
                                OverlayImage.enabled = false;
                                break;
                        }
                    }
                    break;
            }
        }
    }
}
