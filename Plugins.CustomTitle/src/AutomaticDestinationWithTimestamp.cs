/*
 * Pairs a jump-list automatic destination with a timestamp in an immutable holder, where the
 * constructor sets both values once and they are exposed read-only.
 */
namespace Plugins.CustomTitle
{
	using JumpList.Automatic;

	public class AutomaticDestinationWithTimestamp
	{
		public JumpList.Automatic.AutomaticDestination AutomaticDestination { get; }

		public DateTime Timestamp { get; }

		public AutomaticDestinationWithTimestamp(
			JumpList.Automatic.AutomaticDestination automaticDestination,
			DateTime timestamp)
		{
			this.AutomaticDestination = automaticDestination;
			this.Timestamp = timestamp;
		}
	}
}
