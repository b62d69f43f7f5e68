/*
 * Reads appointments from a local Outlook installation through late-bound COM calls and turns them
 * into ManicTime activities; it also lists calendar folders. GetEvents attaches to a running
 * Outlook or starts one and loads Outlook categories into an OutlookGroups list. For each
 * requested calendar it restricts the items to the from–to range, walks them with
 * GetFirst/GetNext, and builds an activity for each included item, clipped to the range and
 * grouped by category or by title. GetAllCalendarFolders starts Outlook and lets the recursive
 * GetFolders collect folders with dotted names. All COM members are reached through ComObjInvoke,
 * and items, folders and the application are released with Marshal.ReleaseComObject after use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	/// <summary>
	/// Imports activities from a local Outlook account.
	/// </summary>
	public static class OutlookCalendarImporter
	{
		/// <summary>
		/// Passed to GetDefaultFolder when a calendar has no OutlookCalendarId, selecting the
		/// default calendar folder.
		/// </summary>
		private const int OlFolderCalendar = 9;

		/// <summary>
		/// Loads activities.
		/// </summary>
		/// <param name="outlookCalendars">The outlook calendars to load events from.</param>
		/// <param name="useCategories">True if to use calendar categories as group by, otherwise event titles are used.</param>
		/// <param name="getNewGroup">Callback for creating Manictime timeline groups.</param>
		/// <param name="getNewActivity">Callback for creating Manictime timeline activities.</param>
		/// <param name="from">Start of an interval to get activities.</param>
		/// <param name="to">End of an interval to get activities.</param>
		/// <param name="dayStartShift">DayStartTime setting.</param>
		/// <returns>Returns activities.</returns>
		public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
		{
			// Declared outside the try so the finally block can release the application even when
			// a later COM call throws.
			dynamic outlookApplication = null;

			try
			{
				// The outer catch also covers the retry inside the FileNotFoundException handler,
				// so a COMException from either attempt falls through to creating a new Outlook
				// instance.
				try
				{
					try
					{
						outlookApplication = MarshalEx.GetActiveObject(OutlookCalendarPlugin.PROGID_OUTLOOK);
					}
					catch (FileNotFoundException ex)
					{
						// Only this class-factory failure gets one logged retry; any other
						// FileNotFoundException propagates to the caller.
						if (!ex.Message.Contains("Retrieving the COM class factory for component with CLSID "))
						{
							throw;
						}

						ApplicationLog.WriteError(ex);

						outlookApplication = MarshalEx.GetActiveObject(OutlookCalendarPlugin.PROGID_OUTLOOK);
					}
				}
				catch (COMException cex)
				{
					ApplicationLog.WriteError(cex);

					outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID(OutlookCalendarPlugin.PROGID_OUTLOOK));
				}

				// The result is used only for GetFolderFromID when a calendar carries an explicit
				// id.
				dynamic mapi = OutlookCalendarImporter.ComObjInvoke(outlookApplication, "GetNamespace", System.Reflection.BindingFlags.GetProperty, new object[0]);

				List<Activity> activities = new List<Activity>();
				OutlookGroups groups = new OutlookGroups();

				dynamic outlookNamespace = OutlookCalendarImporter.ComObjInvoke(outlookApplication, StringResources.GetString(7974), System.Reflection.BindingFlags.InvokeMethod, new object[] { StringResources.GetString(7989) });

				try
				{
					System.Collections.IEnumerable categoryItems = (System.Collections.IEnumerable)OutlookCalendarImporter.ComObjInvoke(outlookNamespace, "Categories", System.Reflection.BindingFlags.GetProperty, new object[0]);
					foreach (dynamic category in categoryItems)
					{
						// A category color outside 0–25 makes MapOutlookColorToColor throw
						// ArgumentOutOfRangeException, which this COMException handler does not
						// catch.
						Group group = getNewGroup();
						group.Color = OutlookGroups.MapOutlookColorToColor((int)OutlookCalendarImporter.ComObjInvoke(category, "Color", System.Reflection.BindingFlags.GetProperty, new object[0]));
						group.DisplayName = OutlookCalendarImporter.ComObjInvoke(category, "Name", System.Reflection.BindingFlags.GetProperty, new object[0]).ToString();
						group.DisplayKey = group.DisplayName;
						// GetGroup later matches an event's first category against DisplayName, so
						// the category name serves as both display and lookup key.
						group.SourceId = group.DisplayName;
						groups.Add(group);
					}

					Marshal.ReleaseComObject(categoryItems);
				}
				catch (COMException)
				{
					// categories are optional, skip them if they can't be read
				}

				// Prepare the filter
				string filter = "[End] >=" + "'" + from.ToString("g") + "'"
					+ " AND [Start] <=" + "'" + to.ToString("g") + "'";

				// The filter string is built once and reused for every calendar.
				foreach (OutlookCalendar outlookCalendar in outlookCalendars)
				{
					// A null id selects the default calendar; otherwise the stored id is resolved
					// through the namespace from GetNamespace.
					dynamic calendarFolder = outlookCalendar.OutlookCalendarId == null
						? OutlookCalendarImporter.ComObjInvoke(outlookNamespace, "GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, new object[] { OlFolderCalendar })
						: OutlookCalendarImporter.ComObjInvoke(mapi, "GetFolderFromID", System.Reflection.BindingFlags.InvokeMethod, new object[] { outlookCalendar.OutlookCalendarId });

					dynamic folderItems = OutlookCalendarImporter.ComObjInvoke(calendarFolder, "Items", System.Reflection.BindingFlags.InvokeMethod, null);

					Group calendarGroup = getNewGroup();
					calendarGroup.Color = outlookCalendar.Color;
					calendarGroup.DisplayName = outlookCalendar.Name;
					calendarGroup.DisplayKey = calendarGroup.DisplayName;
					calendarGroup.SourceId = outlookCalendar.OutlookCalendarId;

					// SetDefaultGroup removes the previous calendar's group, so the list holds the
					// categories plus only the current calendar group, which is the fallback for
					// uncategorised events.
					groups.SetDefaultGroup(calendarGroup);

					// Sort by [Start] and IncludeRecurrences must both be set before Restrict, so
					// that recurring appointments expand into individual occurrences inside the
					// restricted collection.
					OutlookCalendarImporter.ComObjInvoke(folderItems, "Sort", System.Reflection.BindingFlags.InvokeMethod, new object[] { "[Start]", false });
					OutlookCalendarImporter.ComObjInvoke(folderItems, "IncludeRecurrences", System.Reflection.BindingFlags.SetProperty, new object[] { true });

					dynamic filteredItems = OutlookCalendarImporter.ComObjInvoke(folderItems, "Restrict", System.Reflection.BindingFlags.InvokeMethod, new object[] { filter });

					dynamic calendarItem = ComObjInvoke(filteredItems, "GetFirst", System.Reflection.BindingFlags.InvokeMethod, null);
					// Title groups are cached per calendar, so one title appearing in two
					// calendars yields two separate groups.
					var processedEvents = new Dictionary<string, Group>();

					// Each item is released before GetNext fetches the following one, which keeps
					// only one appointment's COM reference open at a time.
					while (calendarItem != null)
					{
						DateTime startTime = (DateTime)OutlookCalendarImporter.ComObjInvoke(calendarItem, "Start", System.Reflection.BindingFlags.GetProperty, null);
						DateTime endTime = (DateTime)OutlookCalendarImporter.ComObjInvoke(calendarItem, "End", System.Reflection.BindingFlags.GetProperty, null);
						bool isAllDay = (bool)OutlookCalendarImporter.ComObjInvoke(calendarItem, "AllDayEvent", System.Reflection.BindingFlags.GetProperty, null);

						// An all-day event is taken only if it begins no later than the start of the requested day
						bool isIncluded = isAllDay
							? DateTimeHelper.FromUnshiftedDateTime(startTime) <= from.AsStartDate(dayStartShift)
							: startTime <= to && endTime >= from && startTime < endTime;

						// Example for a timed event: with from 09:00 and to 17:00, an event from
						// 08:00 to 10:00 passes and is clipped below to 09:00–10:00. A zero-length
						// event fails startTime < endTime and is skipped.
						if (isIncluded)
						{
							string activityTitle = OutlookCalendarImporter.ComObjInvoke(calendarItem, "Subject", System.Reflection.BindingFlags.GetProperty, null).ToString();
							string activityBody = OutlookCalendarImporter.ComObjInvoke(calendarItem, "Body", System.Reflection.BindingFlags.GetProperty, null).ToString();
							string activityHtmlBody = OutlookCalendarImporter.ComObjInvoke(calendarItem, "HTMLBody", System.Reflection.BindingFlags.GetProperty, null).ToString();
							string activityLocation = OutlookCalendarImporter.ComObjInvoke(calendarItem, "Location", System.Reflection.BindingFlags.GetProperty, null).ToString();
							string activityUniqueIdentifier = OutlookCalendarImporter.ComObjInvoke(calendarItem, "GlobalAppointmentID", System.Reflection.BindingFlags.GetProperty, null).ToString();

							Activity activity = getNewActivity();
							// Example: subject "Review" with location "Room 2" becomes "Review
							// (Room 2)"; an empty location adds nothing.
							activity.DisplayName = activityTitle + (string.IsNullOrEmpty(activityLocation) ? "" : string.Concat(" (", activityLocation, ")"));
							activity.SourceId = activityUniqueIdentifier;

							string categories = OutlookCalendarImporter.ComObjInvoke(calendarItem, "Categories", System.Reflection.BindingFlags.GetProperty, null).ToString();

							if (useCategories)
							{
								// Only the first comma-separated category is used; an empty or
								// unknown category gets the current calendar's group.
								activity.Group = groups.GetGroup(categories);
							}
							else
							{
								string categoryString = activityTitle;
								// The key is the lower-cased title, so "Standup" and "standup"
								// share one group named after whichever spelling came first; its
								// color is derived from that title string.
								if (!processedEvents.ContainsKey(categoryString.ToLower()))
								{
									Group categoryGroup = getNewGroup();
									categoryGroup.DisplayName = categoryString;
									categoryGroup.DisplayKey = categoryGroup.DisplayName;
									categoryGroup.Color = RandomColorGenerator.GetRandomColor(categoryString);
									categoryGroup.SourceId = categoryString;

									processedEvents.Add(categoryString.ToLower(), categoryGroup);
								}

								activity.Group = processedEvents[categoryString.ToLower()];
							}

							// With both bodies present the result is "Description:", the plain
							// body and the HTML body on separate lines. With only the plain body
							// it is "Description:" plus that body; with only HTML it is the HTML
							// alone; with neither it is empty.
							string description = string.IsNullOrEmpty(activityBody) || string.IsNullOrEmpty(activityHtmlBody) ? !string.IsNullOrEmpty(activityBody) ? "Description:" + Environment.NewLine + activityBody : !string.IsNullOrEmpty(activityHtmlBody) ? activityHtmlBody : "" : "Description:" + Environment.NewLine + activityBody + Environment.NewLine + activityHtmlBody;

							activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
							activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);

							// An all-day event covers the whole requested interval and is marked
							// inactive, whatever its own start and end are.
							if (isAllDay)
							{
								activity.StartTime = from;
								activity.EndTime = to;
								activity.IsActive = false;
							}
							else
							{
								activity.StartTime = startTime <= from ? from : startTime;
								activity.EndTime = endTime >= to ? to : endTime;
							}

							activities.Add(activity);
						}

						Marshal.ReleaseComObject(calendarItem);
						calendarItem = ComObjInvoke(filteredItems, "GetNext", System.Reflection.BindingFlags.InvokeMethod, null);
					}

					Marshal.ReleaseComObject(filteredItems);
					Marshal.ReleaseComObject(folderItems);
					Marshal.ReleaseComObject(calendarFolder);
				}

				// Released only after all calendars are processed, because every loop iteration
				// uses both objects.
				Marshal.ReleaseComObject(outlookNamespace);
				Marshal.ReleaseComObject(mapi);

				return activities.ToArray();
			}
			finally
			{
				if (outlookApplication != null)
				{
					Marshal.ReleaseComObject(outlookApplication);
				}
			}
		}

		/// <summary>
		/// Returns list of all calendars, including folders.
		/// </summary>
		/// <returns>Returns list of available outlook calendars.</returns>
		public static List<OutlookCalendarFolder> GetAllCalendarFolders()
		{
			dynamic olApp = null;
			try
			{
				// Unlike GetEvents, this always creates a new Outlook instance instead of
				// attaching to a running one.
				Type t = Type.GetTypeFromProgID(OutlookCalendarPlugin.PROGID_OUTLOOK);
				if (t == null)
				{
					throw new InvalidOperationException("Class not registered");
				}

				olApp = Activator.CreateInstance(t);
				var mapi = OutlookCalendarImporter.ComObjInvoke(olApp, "GetNamespace", System.Reflection.BindingFlags.GetProperty, new object[0]);
				var stores = OutlookCalendarImporter.ComObjInvoke(mapi, "stores", System.Reflection.BindingFlags.GetProperty, new object[0]);

				List<OutlookCalendarFolder> folderList = new List<OutlookCalendarFolder>();

				// Starts at depth 0 with an empty parent name; GetFolders appends results to
				// folderList.
				GetFolders(folderList, string.Empty, stores, 0);

				Marshal.ReleaseComObject(mapi);
				Marshal.ReleaseComObject(stores);

				return folderList;
			}
			finally
			{
				if (olApp != null)
				{
					Marshal.ReleaseComObject(olApp);
				}
			}
		}

		/// <summary>
		/// Walks a COM folder collection with First/Next and appends folders whose
		/// ExchangeStoreType is 1. Levels 0 and 1 are always descended; deeper levels descend only
		/// through folders of store type 1. Names accumulate with dots, so "Calendar" under
		/// "Mailbox" becomes "Mailbox.Calendar".
		/// </summary>
		private static void GetFolders(List<OutlookCalendarFolder> folderList, string parentName, object folders, int recurseCount)
		{
			object folder = ComObjInvoke(folders, "First", System.Reflection.BindingFlags.InvokeMethod, null);

			while (folder != null)
			{
				// A failure on one folder is logged and skipped; the finally block still releases
				// it and advances to the next, so iteration continues.
				try
				{
					var typeOfStore = ComObjInvoke(folder, "ExchangeStoreType", System.Reflection.BindingFlags.GetProperty, new object[0]);
					var name = ComObjInvoke(folder, "Name", System.Reflection.BindingFlags.GetProperty, new object[0]);

					// Id is taken from FolderPath rather than an entry id.
					if ((int)typeOfStore == 1)
					{
						var folderId = ComObjInvoke(folder, "FolderPath", System.Reflection.BindingFlags.GetProperty, new object[0]);

						folderList.Add(new OutlookCalendarFolder()
						{
							Name = string.IsNullOrEmpty(parentName) ? name.ToString() : parentName + "."
								+ (name == null ? null : name.ToString()),
							Id = folderId.ToString()
						});
					}

					var subFolders = ComObjInvoke(folder, "Folders", System.Reflection.BindingFlags.GetProperty, new object[0]);

					if ((int)typeOfStore == 1 || recurseCount <= 1)
					{
						GetFolders(folderList, string.IsNullOrEmpty(parentName) ? name.ToString() : parentName + "."
							+ (name == null ? null : name.ToString()), subFolders, recurseCount + 1);
					}

					Marshal.ReleaseComObject(subFolders);
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
				}
				finally
				{
					Marshal.ReleaseComObject(folder);
					folder = ComObjInvoke(folders, "Next", System.Reflection.BindingFlags.InvokeMethod, null);
				}
			}
		}

		/// <summary>
		/// Late-bound call through Type.InvokeMember. The flags decide whether the name is read as
		/// a property, set as a property or called as a method. A member the COM object lacks
		/// surfaces as an exception from InvokeMember, and a null instance fails on GetType.
		/// </summary>
		private static object ComObjInvoke(object instance, string method, System.Reflection.BindingFlags invokeFlags, params object[] parameters)
		{
			return instance.GetType().InvokeMember(method, invokeFlags, null, instance, parameters);
		}
	}
}
