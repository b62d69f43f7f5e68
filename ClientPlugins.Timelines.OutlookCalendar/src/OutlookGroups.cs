using System;
using System.Collections.Generic;
using System.Linq;

using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	/// <summary>
	/// List of Outlook groups.
	/// </summary>
	public class OutlookGroups : List<Group>
	{
		/// <summary>
		/// Null until SetDefaultGroup is called; GetGroup throws while it is still null.
		/// </summary>
		private Group defaultGroup;

		/// <summary>
		/// Gets groups default (fallback) group.
		/// </summary>
		public Group DefaultGroup
		{
			get
			{
				return this.defaultGroup;
			}
		}

		/// <summary>
		/// Sets specified group as a new global group.
		/// </summary>
		/// <param name="defaultGroup">Group to be set as global default group</param>
		public void SetDefaultGroup(Group defaultGroup)
		{
			// Only one default group is kept in the list: the previous one is removed before the
			// new one is added, so calling this once per calendar leaves just the latest
			// calendar's group.
			if (this.Contains(this.defaultGroup))
			{
				this.Remove(this.defaultGroup);
			}

			this.defaultGroup = defaultGroup;
			this.Add(this.defaultGroup);
		}

		/// <summary>
		/// Converts a color from Outlook's enumeration values to a color value.
		/// </summary>
		/// <param name="outlookColor">Color from an Outlook's enumeration value.</param>
		/// <returns>Returns the color value for the given outlook color.</returns>
		public static int MapOutlookColorToColor(int outlookColor)
		{
			// Indices 0 to 25 map to fixed RGB values; any other index throws, so a category whose
			// colour is outside this range aborts reading the category list.
			switch (outlookColor)
			{
				case 0:
					return ColorHelper.RgbValuesToColor(192, 192, 192);
				case 1:
					return ColorHelper.RgbValuesToColor(153, 200, 238);
				case 2:
					return ColorHelper.RgbValuesToColor(159, 219, 181);
				case 3:
					return ColorHelper.RgbValuesToColor(253, 198, 137);
				case 4:
					return ColorHelper.RgbValuesToColor(199, 167, 213);
				case 5:
					return ColorHelper.RgbValuesToColor(237, 137, 137);
				case 6:
					return ColorHelper.RgbValuesToColor(249, 249, 115);
				case 7:
					return ColorHelper.RgbValuesToColor(157, 213, 219);
				case 8:
					return ColorHelper.RgbValuesToColor(151, 151, 202);
				case 9:
					return ColorHelper.RgbValuesToColor(247, 166, 153);
				case 10:
					return ColorHelper.RgbValuesToColor(177, 200, 179);
				case 11:
					return ColorHelper.RgbValuesToColor(222, 183, 73);
				case 12:
					return ColorHelper.RgbValuesToColor(194, 107, 131);
				case 13:
					return ColorHelper.RgbValuesToColor(184, 184, 184);
				case 14:
					return ColorHelper.RgbValuesToColor(177, 177, 177);
				case 15:
					return ColorHelper.RgbValuesToColor(190, 190, 190);
				case 16:
					return ColorHelper.RgbValuesToColor(151, 169, 199);
				case 17:
					return ColorHelper.RgbValuesToColor(165, 197, 157);
				case 18:
					return ColorHelper.RgbValuesToColor(177, 168, 150);
				case 19:
					return ColorHelper.RgbValuesToColor(140, 216, 236);
				case 20:
					return ColorHelper.RgbValuesToColor(180, 160, 202);
				case 21:
					return ColorHelper.RgbValuesToColor(221, 154, 99);
				case 22:
					return ColorHelper.RgbValuesToColor(203, 161, 159);
				case 23:
					return ColorHelper.RgbValuesToColor(244, 111, 111);
				case 24:
					return ColorHelper.RgbValuesToColor(247, 200, 137);
				case 25:
					return ColorHelper.RgbValuesToColor(141, 185, 146);
			}

			// The single string argument is taken as the parameter name, not the message.
			throw new ArgumentOutOfRangeException("Invalid Outlook category color");
		}

		/// <summary>
		/// Tries to get group defined by a provided categories string.
		/// </summary>
		/// <remarks>
		/// The provided <paramref name="categories"/> string is actually events category. Typically any 
		/// outlook item/event has a category defined, multiple categories can be assigned to a single event.
		/// </remarks>
		/// <param name="categories">Group class defined category</param>
		/// <returns>Events group.</returns>
		public Group GetGroup(string categories)
		{
			// Callers must set a default group first; there is no fallback without one.
			if (this.DefaultGroup == null)
			{
				throw new Exception("Global group is not defined.");
			}

			// Null or empty categories, meaning an event with no category, fall back to the
			// default group.
			if (string.IsNullOrEmpty(categories))
			{
				// default to the default group!
				return this.DefaultGroup;
			}

			// Only the first of a comma-separated list is used, so "Work, Travel" picks "Work".
			// Matching by DisplayName is exact and case-sensitive.
			string category = categories.Split(',')[0].Trim();

			// find
			Group group = this.FirstOrDefault(g => g.DisplayName == category);
			// An unknown category name also falls back to the default group, which is the group of
			// the calendar currently being read.
			if (group == null)
			{
				// get the global group
				group = this.DefaultGroup;
			}

			return group;
		}
	}
}
