/*
 * Runs Main with scripted standard input under a chosen UI culture and checks what it prints: the
 * title and natives of a slot, and the replies to requested URLs.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace iAppli.Tests
{
	public class MainTests
	{
		/// <summary>
		/// Runs Main with the given standard input and returns what it printed.
		/// </summary>
		static string Run(string input, string culture = "en-US")
		{
			var ui = CultureInfo.CurrentUICulture;
			var stdout = Console.Out;
			var output = new StringWriter();
			CultureInfo.CurrentUICulture = new CultureInfo(culture);
			Console.SetIn(new StringReader(input));
			Console.SetOut(output);
			try {
				AppMain.Main(new string[0]);
			} finally {
				// Restored in finally so that a failing Main leaves the next test's culture and
				// output alone.
				CultureInfo.CurrentUICulture = ui;
				Console.SetOut(stdout);
			}
			return output.ToString();
		}

		[Fact]
		public void StartsTheChosenSlotWithItsTitleAndNatives()
		{
			Assert.Equal("SAMPLE SOFT ARGUS & FIELD COMBAT\nexerion/Enemy.reqSara()V\nexerion/Enemy.reqCrister()V\n", Run("2\n"));
			Assert.Equal("サンプルソフト アーガス & フィールドコンバット\n", Run("", "ja-JP"));
		}

		[Fact]
		public void AnswersMappedRequestsThroughTheSlotsProxy()
		{
			// The output ends in a newline, so [^3..^1] is the last two lines.
			Assert.Equal(new[] { "0", "imode.gareso.net/vgame/argus/d: not mapped, no answer" },
				Run("2\nhttp://imode.gareso.net/sc/?score=120\nimode.gareso.net/vgame/argus/d\n").Split('\n')[^3..^1]);
			Assert.Equal("2", Run("0\nimode.gareso.net/vgame/argus/d\n").Split('\n')[^2]);
		}
	}
}
