// Stand-in for the handheld console's runtime (Sce.PlayStation.Core): only the system
// parameter and the pad buttons that the launcher names.
using System.Globalization;

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemParameters
	{
		/// <summary>
		/// The culture name of this machine's UI language, such as "ja-JP".
		/// </summary>
		public static string Language
		{
			get { return CultureInfo.CurrentUICulture.Name; }
		}
	}
}

namespace Sce.PlayStation.Core.Input
{
	[System.Flags]
	public enum GamePadButtons
	{
		Left = 1 << 0,
		Up = 1 << 1,
		Right = 1 << 2,
		Down = 1 << 3,
		Square = 1 << 4,
		Triangle = 1 << 5,
		Circle = 1 << 6,
		R = 1 << 7,
		Start = 1 << 8,
		Select = 1 << 9
	}
}
