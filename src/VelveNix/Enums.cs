/*
 * UNKNOWN is int.MaxValue, well away from the numbered module values.
 */
namespace VelveNix
{
	public enum LoadingMode {NORMAL = 0, RESCUE, PRODUCTION};
	public enum ModuleType {BELNOZA311G = 0, SYTAREN = 1, UNKNOWN = int.MaxValue}
	public enum StatusMode {INFO = 0, FAILED = 1}
}
