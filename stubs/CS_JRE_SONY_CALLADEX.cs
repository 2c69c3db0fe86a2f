// Stand-in for the launcher framework (CS_JRE_SONY_CALLADEX): no game is loaded and nothing is
// drawn. Run sets up the chosen slot's VM, lists its natives and answers HTTP requests read from
// standard input through the slot's proxy.
using System;
using System.Collections.Generic;
using System.Text;
using JavaCore;
using JavaCore.Platform;
using Sce.PlayStation.Core.Input;

namespace CS_JRE_SONY_CALLADEX
{
	public record KeyInput(GamePadButtons Buttons, int Key);

	public class AppInfo
	{
		public TDevice Device;
		public string ApplicationTokn;
		public string[] ScoreboardTokns;
		public string[] DefinedFontTexts;
		public char[] DefinedFontChars;
		public bool PowNoUse;
		public bool DirKeysToTenKeys;
		public int[] AnalogKey;
		public KeyInput[] OnScreenCtrlKeys;
		public Func<Dictionary<string, Method>, bool> MethodCb;
		public Func<Dictionary<string, string>, VM.ProxyHttpPostCallback> HttpCb;
		public bool DrawSkip;
		public bool AnalogKeyLeftPulsUse;
		public int EnableMobaileButton;
		public iGraphics.Config GraphicsConfig;
		public VM.Config VmConfig;
	}

	public class AppBase : IDisposable
	{
		/// <summary>
		/// Asks for the slot, slot being the answer to an empty line or the end of input. Each
		/// following line is a URL that the game requests, up to an empty line or the end.
		/// </summary>
		public void Run(string agency, string game, AppInfo[] appinfo, int slot)
		{
			Console.WriteLine(agency + " " + game);
			Console.Error.Write("slot 0-" + (appinfo.Length - 1) + " [" + slot + "]: ");
			var answer = Console.ReadLine();
			if (!string.IsNullOrEmpty(answer)) slot = int.Parse(answer);

			var info = appinfo[slot];
			var vm = new VM();
			vm.Proxy = info.HttpCb(vm.HttpPaths);
			// A false answer means that none of the natives are used.
			if (info.MethodCb != null && !info.MethodCb(vm.Natives)) vm.Natives.Clear();
			foreach (var key in vm.Natives.Keys) Console.WriteLine(key);

			var env = new JavaCore.Environment(vm, slot);
			for (var url = Console.ReadLine(); !string.IsNullOrEmpty(url); url = Console.ReadLine()) {
				var reply = vm.HttpPost(env, url);
				Console.WriteLine(reply == null ? url + ": not mapped, no answer" : Encoding.UTF8.GetString(reply));
			}
		}

		public void Dispose()
		{
		}
	}
}
