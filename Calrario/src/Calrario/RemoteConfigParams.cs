/*
 * Static values from remote config; SpinBonusEnabled starts true, others zero or false.
 */
namespace Calrario {
	public static class RemoteConfigParams{
		public static long NewMissionsEnabled;
		public static bool HideFlag;
		public static long StartMoneyABTestValue;
		public static bool SpinBonusEnabled = true;
	}
}
