// Stand-in for the renderer (iGraphics): nothing is drawn; the graphics object only keeps the
// colour that each environment sets.
using System.Collections.Generic;

namespace iGraphics
{
	public class Config
	{
		/// <summary>
		/// The stand-in renderer has no buffers to size, so the tuning values are not kept.
		/// </summary>
		public Config(int a, int b, int c, int d, int e, int f, int g, float h, int i, bool j, int k, int l, int m, float n)
		{
		}
	}

	public class Graphics
	{
		/// <summary>
		/// The colour last set for each environment id.
		/// </summary>
		public Dictionary<int, int> colors = new Dictionary<int, int>();

		public void setColor0(int id, int color)
		{
			colors[id] = color;
		}
	}
}
