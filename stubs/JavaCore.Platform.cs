// Stand-in for the Java VM's platform part (JavaCore.Platform): only the device kind that
// AppInfo carries.
namespace JavaCore.Platform
{
	public enum TDevice
	{
	}
}
