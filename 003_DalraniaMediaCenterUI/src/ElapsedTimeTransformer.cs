/*
 * Turns a DateTime, measured against the current time, or a TimeSpan into a localized phrase such
 * as "3 hours". It picks the largest unit whose whole count is greater than one. The unit text is
 * first placed into Format as its {0}, then the result is translated by the current localization
 * settings, and only then is the count filled in. Seconds and milliseconds are spelled out only
 * when their flags are set. Any other input yields an empty string.
 */
using System;
using Microsoft.MediaCenter.UI;
using Dalrania.Collections;
using Dalrania.MediaCenter;

namespace Dalrania.MediaCenter.UI
{
	public class ElapsedTimeTransformer : VirtualModelItem, ITransformer
	{
		private static readonly PropertyKey<string> FormatKey = new PropertyKey<string>("Format", "{0}");

		public string Format {
			get { return FormatKey[this]; }
			set { FormatKey[this] = value; }
		}

		private static readonly PropertyKey<bool> IncludeMillisecondsKey = new PropertyKey<bool>("IncludeMilliseconds", false);

		public bool IncludeMilliseconds {
			get { return IncludeMillisecondsKey[this]; }
			set { IncludeMillisecondsKey[this] = value; }
		}

		private static readonly PropertyKey<bool> IncludeSecondsKey = new PropertyKey<bool>("IncludeSeconds", false);

		public bool IncludeSeconds {
			get { return IncludeSecondsKey[this]; }
			set { IncludeSecondsKey[this] = value; }
		}

		/// <summary>
		/// Example: 2 h 30 m with the default Format has a floored TotalHours of 2, which is
		/// greater than 1, so "{0} hours" is translated and then formatted with count 2. A span of
		/// 1 day 5 h has a floored TotalDays of 1, so it falls through to hours and reads "29
		/// hours".
		/// </summary>
		public object Transform(object value) {
			if (value is DateTime)
				value = DateTime.Now - (DateTime) value;

			if (value is TimeSpan) {
				TimeSpan timespan = (TimeSpan) value;
				string format = this.Format;
				int count = 0;

				if (Math.Floor(timespan.TotalDays) > 1) {
					format = string.Format(this.Format, "{0} days");
					count = (int) Math.Floor(timespan.TotalDays);
				}
				else if (Math.Floor(timespan.TotalHours) > 1) {
					format = string.Format(this.Format, "{0} hours");
					count = (int) Math.Floor(timespan.TotalHours);
				}
				else if (Math.Floor(timespan.TotalMinutes) > 1) {
					format = string.Format(this.Format, "{0} minutes");
					count = (int) Math.Floor(timespan.TotalMinutes);
				}
				else if (!this.IncludeSeconds) {
					if (timespan.TotalMinutes > 1) {
						format = string.Format(this.Format, "1 minute");
					}
					else {
						format = string.Format(this.Format, "Less than a minute");
					}
				}
				else if (Math.Floor(timespan.TotalSeconds) > 1) {
					format = string.Format(this.Format, "{0} seconds");
					count = (int) Math.Floor(timespan.TotalSeconds);
				}
				else if (!IncludeMilliseconds) {
					if (timespan.TotalSeconds > 1) {
						format = string.Format(this.Format, "1 second");
					}
					else {
						format = string.Format(this.Format, "Less than a second");
					}
				}
				else if (Math.Floor(timespan.TotalMilliseconds) != 1) {
					format = string.Format(this.Format, "{0} milliseconds");
					count = (int) Math.Floor(timespan.TotalMilliseconds);
				}
				else {
					format = string.Format(this.Format, "1 millisecond");
					count = (int) Math.Floor(timespan.TotalMilliseconds);
				}

				// Translate receives the pattern with its {0} still in place, so translations are
				// looked up per unit pattern rather than per number.
				return string.Format(Experience.Current.GetSettings().Localization.Translate(format), count);
			}

			return "";
		}
	}
}
