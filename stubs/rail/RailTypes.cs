// Stand-in for the WeGame Rail SDK: event ids, the event base and the voice capture format of a signed-out platform service.
namespace rail
{
	public enum RAILEventID
	{
		kRailEventBegin = 0,
		kRailEventFinalize = 1,
		kRailEventSystemStateChanged = 2
	}

	public enum EnumRailVoiceCaptureFormat
	{
		kRailVoiceCaptureFormatPCM = 0,
		kRailVoiceCaptureFormatOPUS = 1
	}

	public enum RailResult
	{
		kSuccess = 0,
		kFailure = 1
	}

	public class EventBase
	{
		public ulong rail_id;

		public string game_id = "";

		public string user_data = "";

		public RailResult result = RailResult.kFailure;
	}
}
