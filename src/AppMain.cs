/*
 * Starts the application host with four configurations and supplies the tables and callbacks they
 * refer to. Main gives four AppInfo entries shared defaults, then overrides fields per entry: font
 * texts, key maps, method-override callbacks, HTTP callbacks and button masks. Entry 1 alone also
 * gets graphics and VM tuning. The HTTP callbacks add path mappings and return a handler that
 * answers each request with one fixed byte. The override callbacks register C# methods under
 * signatures, including the two in exerion.Enemy, which rebuild six enemy slots in the class's
 * static arrays.
 */
using System;
using System.Collections.Generic;
using JavaCore;
using JavaCore.Platform;
using iGraphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
using CS_JRE_SONY_CALLADEX;

namespace iAppli
{
	public partial class AppMain
	{
		public static void Main(string[] args)
		{
	        // The host is disposed once Run returns, since it is created in a using block.
	        using (AppBase app = new AppBase()) {

				var appinfo = new AppInfo[4];
				string agency, game;
				// Only an exact "ja-JP" selects the Japanese names; any other language gets the
				// English ones.
				if (SystemParameters.Language == "ja-JP") { agency = "サンプルソフト"; game = "アーガス & フィールドコンバット"; }
				else { agency = "SAMPLE SOFT"; game = "ARGUS & FIELD COMBAT"; }
				// Every entry starts from these values, so the per-entry assignments below are the
				// only differences between them.
				for(int i=0; i<appinfo.Length; ++i) appinfo[i] = new AppInfo() {
					Device = default(TDevice),
					ApplicationTokn = null,
					ScoreboardTokns = null,
					DefinedFontTexts = null,
					DefinedFontChars = null,
					PowNoUse = false,
					DirKeysToTenKeys = false,
					AnalogKey = new[] { 0,17,0,16,18,0,19,0,0,0,0,0,0,0,0,0 },
					OnScreenCtrlKeys = kKeyInputs,
					MethodCb = null,
					HttpCb = DefinedApplicationHttpPaths,
					DrawSkip = false,
					AnalogKeyLeftPulsUse = true,
					EnableMobaileButton = 0x5FFFF
				};

				// Entry 0 keeps the default key map and HTTP callback and adds its own font tables
				// and button mask.
				appinfo[0].DrawSkip  = true;
				appinfo[0].DefinedFontChars = kArgusChars;
				appinfo[0].DefinedFontTexts = kArgusTexts;
				appinfo[0].EnableMobaileButton = 0x1FFFF;

				// Method overrides are supplied only for entries 1 and 2. This is how
				// Bu.M._initStage takes the place of the initStage method for entry 1.
				appinfo[1].MethodCb   = ButasanDefinedApplicationOverrideMethods;
				appinfo[1].DrawSkip = true;
				appinfo[1].DefinedFontChars = kButasanChars;
				appinfo[1].DefinedFontTexts = kButasanTexts;
				appinfo[1].OnScreenCtrlKeys = kButasanKeyInputs;
				appinfo[1].EnableMobaileButton = 0x5FFFB;

				// Entry 2 is the only one using the second HTTP callback, whose handler answers
				// '0' rather than '2'.
				appinfo[2].MethodCb   = ExdxqDefinedApplicationOverrideMethods;
				appinfo[2].DefinedFontTexts = kExdxqTexts;
				appinfo[2].OnScreenCtrlKeys = kExdxqKeyInputs;
				appinfo[2].HttpCb = DefinedApplicationHttpPathsExdx;
				appinfo[2].EnableMobaileButton = 0x83AFF;

				// Entry 3 keeps MethodCb null and the default HTTP callback.
				appinfo[3].DefinedFontTexts = kCombatDXTexts;
				appinfo[3].OnScreenCtrlKeys = kCombatDXKeyInputs;
				appinfo[3].DrawSkip = true;
				appinfo[3].EnableMobaileButton = 0x5FFFF;

				// パフォーマンスチューニング
				appinfo[1].GraphicsConfig = new iGraphics.Config(16384, 1024, 2048, 2048, 1, 1024, 1024, 0.4f, 0, false, 0, 0, 0, 0f);
				appinfo[1].VmConfig = new JavaCore.VM.Config(0x100, 1024, 64);

				// Run receives the localized names together with all four entries.
				app.Run(agency, game, appinfo, 3);
	        }
		}

		/// <summary>
		/// Adds three path mappings to the dictionary supplied by the host and returns
		/// ProxyHttpPost as the handler. Dictionary.Add throws on a key that is already present, so
		/// these paths must not be in the dictionary beforehand.
		/// </summary>
		static JavaCore.VM.ProxyHttpPostCallback DefinedApplicationHttpPaths(Dictionary<string, string> https)
		{
			https.Add("imode.gareso.net/chk/?uid=NULLGWDOCOMO", "http/chk");
			https.Add("imode.gareso.net/sc/", "post:");
			https.Add("imode.gareso.net/vgame/argus/d", "d");
			return ProxyHttpPost;
		}

		/// <summary>
		/// Ignores url and query and returns the single ASCII byte '2'.
		/// </summary>
		static byte[] ProxyHttpPost(JavaCore.Environment env, string url, System.Collections.Hashtable query)
		{
			return new byte[] { (byte)'2' };
		}

		/// <summary>
		/// Adds the first two mappings of DefinedApplicationHttpPaths only, and returns the handler
		/// that answers '0'.
		/// </summary>
		static JavaCore.VM.ProxyHttpPostCallback DefinedApplicationHttpPathsExdx(Dictionary<string, string> https)
		{
			https.Add("imode.gareso.net/chk/?uid=NULLGWDOCOMO", "http/chk");
			https.Add("imode.gareso.net/sc/", "post:");
			return ProxyHttpPostExdx;
		}

		static byte[] ProxyHttpPostExdx(JavaCore.Environment env, string url, System.Collections.Hashtable query)
		{
			return new byte[] { (byte)'0' };
		}

		/// <summary>
		/// Registers initStage under its signature. Add throws if the key already exists, so each
		/// override can be added only once per dictionary.
		/// </summary>
		static bool ButasanDefinedApplicationOverrideMethods(Dictionary<string, Method> natives)
		{
			natives.Add("Bu/M.initStage()V", new Bu.M._initStage());
			return true;
		}

		/// <summary>
		/// Registers the two exerion.Enemy methods for entry 2 under their signatures.
		/// </summary>
		static bool ExdxqDefinedApplicationOverrideMethods(Dictionary<string, Method> natives)
		{
			natives.Add("exerion/Enemy.reqSara()V", new exerion.Enemy._reqSara());
			natives.Add("exerion/Enemy.reqCrister()V", new exerion.Enemy._reqCrister());
			return true;
		}

		/// <summary>
		/// Maps pad buttons to key codes, with Circle and R together sharing code 20. The other
		/// three tables start with the same five mappings.
		/// </summary>
		static KeyInput[] kKeyInputs = {
			new KeyInput(GamePadButtons.Left, 16 ),
			new KeyInput(GamePadButtons.Up, 17 ),
			new KeyInput(GamePadButtons.Right, 18 ),
			new KeyInput(GamePadButtons.Down, 19 ),
			new KeyInput(GamePadButtons.Circle | GamePadButtons.R, 20 ),
			new KeyInput(GamePadButtons.Start, 21 ),
			new KeyInput(GamePadButtons.Select, 22 )
		};

		/// <summary>
		/// Characters alternate with spaces, so the real characters sit at even indexes;
		/// kButasanChars follows the same layout.
		/// </summary>
		static char[] kArgusChars = {
		'ﾃ',' ', 'ﾞ',' ', 'ｰ',' ', 'ﾀ',' ', '受',' ', '信',' ', '画',' ', '像',' ', '音',' ', '楽',' ', '準',' ', '備',' ', 'S',' ', 'C',' ', 'O',' ', 'R',' ', 'E',' ', 'H',' ', 'I',' ', 'L',' ', ' ',' ', '0',' ', '1',' ', '2',' ', '3',' ', '4',' ', '5',' ', '6',' ', '7',' ', '8',' ', '9',' ', '/',' ', 'N',' '
		};

		/// <summary>
		/// Each text is followed by an empty string, so texts sit at even indexes; the other text
		/// tables use the same pairing.
		/// </summary>
		static string[] kArgusTexts = {
			"通信中",
			"",
			"準備中",
			"",
			"PUSH SELECT",
			"",
			"READY",
			"",
			"GAME OVER",
			"",
			"正常に受け付けました",
			"",
			"接続出来ませんでした",
			"",
			"PAUSE",
			"",
		};

		static KeyInput[] kButasanKeyInputs = {
			new KeyInput(GamePadButtons.Left, 16 ),
			new KeyInput(GamePadButtons.Up, 17 ),
			new KeyInput(GamePadButtons.Right, 18 ),
			new KeyInput(GamePadButtons.Down, 19 ),
			new KeyInput(GamePadButtons.Circle | GamePadButtons.R, 20 ),
			new KeyInput(GamePadButtons.Triangle, 0 ),
			new KeyInput(GamePadButtons.Start, 21 )
		};

		static char[] kButasanChars = {
			' ',' ', '0',' ', '1',' ', '2',' ', '3',' ', '4',' ', '5',' ', '6',' ', '7',' ', '8',' ', '9',' ', 'x',' '
		};

		static string[] kButasanTexts = {
			"設定メニュー",
			"",
			"サウンド",
			"",
			"ＯＮ",
			"",
			"ＯＦＦ",
			"",
			"ハイスコア送信",
			"",
			"◇",
			"",
			"送信中..",
			"",
			"送信成功",
			"",
			"あかぶたさん","",
			"とってもきがつおい","",
			"おこりんぼ","",
			"だいぶたさん","",
			"すっきり　さわやか","",
			"すぽぉつまん","",
			"きぶたさん","",
			"かるい　あっかるい","",
			"らりぱっぱぁ","",
			"××××××××","",
			"××××","",
			"きみどぶたさん","",
			"むいみに","",
			"すばしっこい","",
			"みどぶたさん","",
			"みずぶたさん","",
			"かるくて　なんぱな","",
			"いやなやつ！","",
			"あおぶたさん","",
			"よわむし　なきむし","",
			"きがよわい","",
			"むらぶたさん","",
			"きどりやさんで","",
			"すぐつよがる","",
			"しろぶたさん","",
			"ほんわかのんびり","",
			"ひとなつっこい","",
			"はいぶたさん","",
			"あたまはいいけど","",
			"ちょっちにぶい","",
			"くろぶたさん","",
			"・・・・・・・・・","",
			"・・・こわいっ","",
			"ちゃぶたさん","",
			"なまけものの","",
			"ごろんたくん","",
			"めたるぶたさん","",
			"えたいのしれないやつ","",
			"つおい？！","",
			"ごおるどぶたさん","",
			"‥‥すっごぉぉぉい!!","",
			"みらぁぶたさん","",
			"　　　？？？",""
		};

		static KeyInput[] kExdxqKeyInputs = {
			new KeyInput(GamePadButtons.Left, 16 ),
			new KeyInput(GamePadButtons.Up, 17 ),
			new KeyInput(GamePadButtons.Right, 18 ),
			new KeyInput(GamePadButtons.Down, 19 ),
			new KeyInput(GamePadButtons.Circle | GamePadButtons.R, 20 ),
			new KeyInput(GamePadButtons.Start, 21 ),
			new KeyInput(GamePadButtons.Select, 22 ),
			new KeyInput(GamePadButtons.Triangle, 11 ),
		};

		static string[] kExdxqTexts = {
			"Now Loading...",
			"",
			"PAUSE",
			"",
			"SOUND ON",
			"",
			"SOUND OFF",
			"",
			"ハイスコア送信",
			"",
			"ハイスコア送信に",
			"",
			"成功しました",
			"",
			"タイトル画面へ",
			"",
			"左右でON/OFF切替",
			"",
			"タイトル画面へで",
			"",
			"設定を保存します",
			"",
			"戻るでキャンセル",
			"",
			"通信エラーです",
			""
		};
		static KeyInput[] kCombatDXKeyInputs = {
			new KeyInput(GamePadButtons.Left, 16 ),
			new KeyInput(GamePadButtons.Up, 17 ),
			new KeyInput(GamePadButtons.Right, 18 ),
			new KeyInput(GamePadButtons.Down, 19 ),
			new KeyInput(GamePadButtons.Circle | GamePadButtons.R, 20 ),
			new KeyInput(GamePadButtons.Start, 21 ),
			new KeyInput(GamePadButtons.Select, 22 ),
			new KeyInput(GamePadButtons.Triangle, 0 ),
			new KeyInput(GamePadButtons.Square, 6 ),
		};

		static string[] kCombatDXTexts = {
			"ネットワーク接続中",
			"",
			"画像読み込み",
			"",
			"音楽初期化",
			"",
			"サウンド　＝　オン",
			"",
			"サウンド　＝　オフ",
			"",
			"ハイスコア送信 ",
			"",
			"＊",
			"",
			"通信中",
			"",
			"正常に受け付けました",
			"",
			"一時中断中",
			"",
			"接続出来ませんでした",
			""
		};

		public class exerion
		{
			public class Enemy
			{
				/// <summary>
				/// Pops the receiver and runs reqSara on it, pushing nothing back.
				/// </summary>
				public class _reqSara : JavaCore.Method
				{
					public _reqSara() : base(2)
					{
						parameters_size = parameters_real_size = 1;
					}
					public override void Execute(JavaCore.Environment env)
					{
						reqSara(env, env.DataStack.Pop() as JavaObject);
					}
				}
				/// <summary>
				/// Resets the six enemy slots to state 2, with random hit speeds and move timings.
				/// It then clears the slots at indexes 8 and 9 when they are positive and updates
				/// the class's counters.
				/// </summary>
				static void reqSara(JavaCore.Environment env, JavaObject thiz)
				{
					// constants[217] resolves to another class, whose static field 56 selects the
					// argument passed to methods[13] below.
					var exCLS = thiz.jc.constants[217].GetObject() as JavaClass;

					var enemyType = thiz.jc.static_fields[39].GetByteArray();
					var x = thiz.jc.static_fields[14].GetIntArray();
					var y = thiz.jc.static_fields[15].GetIntArray();
					var currentY = thiz.jc.static_fields[16].GetIntArray();
					var hitSpeed = thiz.jc.static_fields[17].GetIntArray();
					var enemy = thiz.jc.static_fields[13].GetIntArray();
					var moveTiming = thiz.jc.static_fields[18].GetIntArray();
					// methods[13] of this object is called with no arguments and returns an int.
					var random = thiz.jc.static_fields[3].GetObject() as JavaObject;

					// Calls the game's random once before the loop, which advances the generator
					// once; its result is discarded.
					env.DataStack.Push(random);
					env.ExecuteFromNative(random.jc.methods[13]); // random
					env.DataStack.Pop();

					for (var i = 0; i < 6; i++) {
						// Every one of the six slots starts in state 2 at x 0 and y 30.
						enemy[i]  = 0x02;
						x[i]         = 0;
						y[i] = 30;
						// The cast makes the stored byte signed: 0xF0 becomes -16, giving -36.
						currentY[i] = (sbyte)enemyType[i] - 20;

						// A value of 2 passes 6, a value of 4 or 8 passes 40, and any other value
						// passes 34.
						if (exCLS.static_fields[56].GetInt() == 2) {
							env.DataStack.Push(thiz);
							env.DataStack.Push(6);
							env.ExecuteFromNative(thiz.jc.methods[13]);
							hitSpeed[i] = env.DataStack.PopInt();
						} else if (exCLS.static_fields[56].GetInt() == 4 || exCLS.static_fields[56].GetInt() == 8) {
							env.DataStack.Push(thiz);
							env.DataStack.Push(40);
							env.ExecuteFromNative(thiz.jc.methods[13]);
							hitSpeed[i] = env.DataStack.PopInt();
						} else {
							env.DataStack.Push(thiz);
							env.DataStack.Push(34);
							env.ExecuteFromNative(thiz.jc.methods[13]);
							hitSpeed[i] = env.DataStack.PopInt();
						}

						env.DataStack.Push(random);
						env.ExecuteFromNative(random.jc.methods[13]); // random
						// Masking clears the sign bit, so the result lies in -8..7. For example, a
						// draw of -5 masks to 2147483643, whose remainder mod 16 is 11, giving 3.
						moveTiming[i] = (env.DataStack.PopInt() & int.MaxValue) % 16 - 8;
					}

					// Slot 8 is cleared only while field 5 is not 8, whereas slot 9 is cleared
					// whenever it is positive.
					if (thiz.jc.static_fields[5].GetInt() != 8 && enemy[8] > 0) {
						enemy[8] = 0; // SP2復活対策
					}
					if (enemy[9] > 0) {
						enemy[9] = 0; // SP3復活対策
					}

					// Field 5 increases by one on each call, and field 6 takes y[0], which is
					// always 30 here.
					thiz.jc.static_fields[5].SetInt(thiz.jc.static_fields[5].GetInt() + 1);
					thiz.jc.static_fields[6].SetInt(y[0]);
					thiz.jc.static_fields[7].SetInt(4);
					thiz.jc.static_fields[8].SetInt(4);
					thiz.jc.static_fields[9].SetInt(4);
					thiz.jc.static_fields[10].SetInt(0);
					thiz.jc.static_fields[12].SetInt(0);
				}
				public class _reqCrister : JavaCore.Method
				{
					public _reqCrister() : base(2)
					{
						parameters_size = parameters_real_size = 1;
					}
					public override void Execute(JavaCore.Environment env)
					{
						reqCrister(env, env.DataStack.Pop() as JavaObject);
					}
				}
				/// <summary>
				/// Sets up six slots in state 1 in one of three formations, with a random vertical
				/// level. It also fills 21 position pairs and increments the same counter as
				/// reqSara.
				/// </summary>
				static void reqCrister(JavaCore.Environment env, JavaObject thiz)
				{
					var exCLS = thiz.jc.constants[217].GetObject() as JavaClass;


					var patterns = thiz.jc.static_fields[38].GetObjectArray();
					var position = thiz.jc.static_fields[11].GetShortArray();

					var x = thiz.jc.static_fields[14].GetIntArray();
					var y = thiz.jc.static_fields[15].GetIntArray();
					var currentY = thiz.jc.static_fields[16].GetIntArray();
					var hitSpeed = thiz.jc.static_fields[17].GetIntArray();
					var enemy = thiz.jc.static_fields[13].GetIntArray();
					var moveTiming = thiz.jc.static_fields[18].GetIntArray();
					var moveTypeY = thiz.jc.static_fields[19].GetIntArray();
					var moveTypeYOrg = thiz.jc.static_fields[20].GetIntArray();

					var random = thiz.jc.static_fields[3].GetObject() as JavaObject;
					env.DataStack.Push(random);
					env.ExecuteFromNative(random.jc.methods[13]); // random
					// level lies in 0..63.
					var level = env.DataStack.PopInt() & 0x3F;
					env.DataStack.Push(random);
					env.ExecuteFromNative(random.jc.methods[13]); // random
					// Low-bit values 0 and 3 both give pattern 0, so pattern 0 comes up twice as
					// often as 1 or 2.
					var pattern = env.DataStack.PopInt() & 3;
					if (pattern > 2) pattern = 0;

					for (var i = 0; i < 6; i++) {
						enemy[i]  = 0x01;
						x[i]         = 0;
						// patterns[pattern] must be a byte array with at least six entries. With
						// level 10 and a byte of -5, y becomes 35.
						var p = patterns[pattern] as byte[];
						moveTypeY[i] = y[i]  = level + 30 + (sbyte)p[i];
						// The slots start staggered from -8 down to -48 in steps of 8.
						moveTypeYOrg[i] = currentY[i] = i * -8 - 8;

						// A value of 1 passes 1 to methods[13]; any other value passes 42.
						if (exCLS.static_fields[56].GetInt() == 1) {
							env.DataStack.Push(thiz);
							env.DataStack.Push(1);
							env.ExecuteFromNative(thiz.jc.methods[13]);
							hitSpeed[i] = env.DataStack.PopInt();
						} else {
							env.DataStack.Push(thiz);
							env.DataStack.Push(42);
							env.ExecuteFromNative(thiz.jc.methods[13]);
							hitSpeed[i] = env.DataStack.PopInt();
						}
						moveTiming[i] = 0;
					}

					if (thiz.jc.static_fields[5].GetInt() != 8 && enemy[8] > 0) {
						enemy[8] = 0; // SP2復活対策
					}

					// After the loop zeroes every timing, only slot 0 starts at 1. Pattern 1 adds
					// slot 3, and pattern 2 adds slots 2 and 4.
					moveTiming[0] = 1;
					if (pattern == 1) {
						moveTiming[3] = 1;
					}
					if (pattern == 2) {
						moveTiming[2] = 1;
						moveTiming[4] = 1;
					}

					// Increments the same counter field 5 as reqSara, and writes fixed values to
					// fields 6..8.
					thiz.jc.static_fields[5].SetInt(thiz.jc.static_fields[5].GetInt() + 1);
					thiz.jc.static_fields[6].SetInt(2);
					thiz.jc.static_fields[7].SetInt(0);
					thiz.jc.static_fields[8].SetInt(2);

					// 21 x/y pairs are written, so position must hold at least 42 shorts.
					for (var i = 0; i < 42; i += 2) {
						position[i]   = (short)(level + 30);
						position[i+1] = -10;
					}
				}
			}
		}
	}
}
