/*
 * Runs natives that AppMain's registration callbacks add, on hand-built classes whose fields,
 * constants and method tables sit at the indices the native reads, then checks what it rewrites.
 * GameMethods stand in for the game's own methods: they pop ints and the receiver from the
 * DataStack and push scripted answers, so random draws, loads and disposes come in a known order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JavaCore;
using Xunit;
using Environment = JavaCore.Environment;

namespace iAppli.Tests
{
	/// <summary>
	/// Each native as its slot's callback registers it, run on a game class laid out as the
	/// game's class file would lay it out.
	/// </summary>
	public class NativeTests
	{
		/// <summary>
		/// A game method: pops its int arguments and the receiver, pushes what body answers
		/// unless that is null.
		/// </summary>
		class GameMethod : Method
		{
			readonly int count;
			readonly Func<JavaObject, int[], object> body;

			public GameMethod(int count, Func<JavaObject, int[], object> body) : base(1)
			{
				this.count = count;
				this.body = body;
			}

			public override void Execute(Environment env)
			{
				var args = new int[count];
				// Arguments are popped last first, so args[0] is the one pushed first; the
				// receiver lies beneath them.
				for (var i = count - 1; i >= 0; i--) args[i] = env.DataStack.PopInt();
				var result = body(env.DataStack.Pop() as JavaObject, args);
				// A null answer pushes nothing, which is how void methods are modelled.
				if (result != null) env.DataStack.Push(result);
			}
		}

		static Method Native(string callback, string key)
		{
			var natives = new Dictionary<string, Method>();
			// Calls AppMain's private static callback by name on a fresh dictionary; a key it
			// never registers throws KeyNotFoundException.
			typeof(AppMain).GetMethod(callback, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { natives });
			return natives[key];
		}

		static JavaValue[] Slots(int count)
		{
			// Each slot gets its own JavaValue holding int 0, so no two fields share a value.
			return Enumerable.Range(0, count).Select(_ => new JavaValue(0)).ToArray();
		}

		static JavaObject Object(JavaClass jc, int fieldCount)
		{
			return new JavaObject { jc = jc, fields = Slots(fieldCount) };
		}

		/// <summary>
		/// The enemy class of slot 2's game: the random object at field 3 answers values in turn,
		/// the class in constant 217 holds field 56, and methods[13] answers its argument.
		/// </summary>
		static JavaObject Enemy(int field56, int field5, params int[] randoms)
		{
			// Dequeue throws if the native draws more randoms than the case lists.
			var values = new Queue<int>(randoms);
			var random = new JavaClass { methods = new Method[14] };
			random.methods[13] = new GameMethod(0, (_, _) => values.Dequeue());
			var ex = new JavaClass { static_fields = Slots(57) };
			ex.static_fields[56].SetInt(field56);
			var enemy = new JavaClass { constants = new JavaValue[218], static_fields = Slots(40), methods = new Method[14] };
			enemy.constants[217] = new JavaValue(ex);
			enemy.methods[13] = new GameMethod(1, (_, a) => a[0]);
			enemy.static_fields[3] = new JavaValue(Object(random, 0));
			enemy.static_fields[5].SetInt(field5);
			// Each of fields 13 to 20 starts as ten 1s, so an entry the native leaves alone still
			// reads 1.
			foreach (var i in new[] { 13, 14, 15, 16, 17, 18, 19, 20 }) enemy.static_fields[i] = new JavaValue(Enumerable.Repeat(1, 10).ToArray());
			return new JavaObject { jc = enemy };
		}

		static void Execute(Environment env, Method native, JavaObject thiz)
		{
			// The native pops this receiver itself.
			env.DataStack.Push(thiz);
			env.ExecuteFromNative(native);
		}

		[Theory]
		[InlineData(2, 0, 6, 0)]
		[InlineData(4, 8, 40, 1)]
		[InlineData(8, 3, 40, 0)]
		[InlineData(1, 8, 34, 1)]
		public void ReqSaraResetsTheFirstSixEnemies(int field56, int field5, int hitSpeed, int enemy8)
		{
			var thiz = Enemy(field56, field5, 0, -5, 15, 16, -1, int.MinValue, 100);
			thiz.jc.static_fields[39] = new JavaValue(new byte[] { 0xF0, 0x00, 0x7F, 0x80, 20, 0xFF });
			var env = new Environment(new VM(), 0);
			Execute(env, Native("ExdxqDefinedApplicationOverrideMethods", "exerion/Enemy.reqSara()V"), thiz);

			var f = thiz.jc.static_fields;
			// Entries 0 to 5 become 2, entries 6 and 7 keep their 1, entry 9 becomes 0, and entry
			// 8 depends on field56 and field5.
			Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 1, 1, enemy8, 0 }, f[13].GetIntArray());
			Assert.Equal(new[] { 30, 30, 30, 30, 30, 30 }, f[15].GetIntArray()[..6]);
			Assert.Equal(new[] { -36, -20, 107, -148, 0, -21 }, f[16].GetIntArray()[..6]);
			// All six get the same value, chosen by field56 and field5: (2, 0) gives 6, while (1,
			// 8) gives 34.
			Assert.All(f[17].GetIntArray()[..6], h => Assert.Equal(hitSpeed, h));
			Assert.Equal(new[] { 3, 7, -8, 7, -8, -4 }, f[18].GetIntArray()[..6]);
			Assert.Equal(field5 + 1, f[5].GetInt());
			Assert.Empty(env.DataStack);
		}

		[Theory]
		[InlineData(1, 1, new[] { 1, 0, 0, 1, 0, 0 })]
		[InlineData(2, 2, new[] { 1, 0, 1, 0, 1, 0 })]
		[InlineData(3, 0, new[] { 1, 0, 0, 0, 0, 0 })]
		public void ReqCristerLinesUpThePatternFromTheRandom(int random, int pattern, int[] moveTiming)
		{
			var patterns = new[] {
				new byte[] { 0, 1, 2, 3, 4, 0xF6 },
				new byte[] { 10, 11, 12, 13, 14, 0xF5 },
				new byte[] { 20, 21, 22, 23, 24, 0xF4 } };
			// Only the second random differs between cases; random 3 picks pattern 0, while 1 and
			// 2 pick their own.
			var thiz = Enemy(0, 0, 0x45, random + 4);
			thiz.jc.static_fields[38] = new JavaValue(patterns);
			thiz.jc.static_fields[11] = new JavaValue(Enumerable.Repeat((short)7, 44).ToArray());
			Execute(new Environment(new VM(), 0), Native("ExdxqDefinedApplicationOverrideMethods", "exerion/Enemy.reqCrister()V"), thiz);

			var f = thiz.jc.static_fields;
			Assert.Equal(moveTiming, f[18].GetIntArray()[..6]);
			for (var i = 0; i < 6; i++) {
				// Each entry is 35 plus the pattern byte read as signed, so bytes above 0x7F count
				// as negative.
				Assert.Equal(35 + (sbyte)patterns[pattern][i], f[15].GetIntArray()[i]);
				Assert.Equal(f[15].GetIntArray()[i], f[19].GetIntArray()[i]);
			}
			var position = f[11].GetShortArray();
			for (var i = 0; i < 42; i += 2) Assert.Equal(new short[] { 35, -10 }, position[i..(i + 2)]);
			Assert.Equal(new short[] { 7, 7 }, position[42..]);
		}

		[Fact]
		public void InitStageSetsUpStageTwo()
		{
			var log = new List<string>();
			var part = new JavaClass { methods = new Method[11] };
			// Disposing a part logs its id from field 0, so the log shows which object was
			// released.
			part.methods[10] = new GameMethod(0, (p, _) => { log.Add("dispose " + p.fields[0].GetInt()); return null; });
			Func<int, JavaObject> newPart = id => { var p = Object(part, 1); p.fields[0].SetInt(id); return p; };

			var m = new JavaClass { static_fields = Slots(90), methods = new Method[44] };
			int randoms = 0, checks = 0;
			m.methods[38] = new GameMethod(2, (_, _) => null);
			m.methods[18] = new GameMethod(0, (_, _) => null);
			// This method ignores its argument and answers 0, 1, 2 and so on; method 29 answers 1,
			// 0, 1 and so on.
			m.methods[32] = new GameMethod(1, (_, _) => randoms++);
			m.methods[31] = new GameMethod(2, (_, a) => a[0] * 60);
			m.methods[29] = new GameMethod(1, (_, _) => checks++ % 2 == 0 ? 1 : 0);
			m.methods[43] = new GameMethod(1, (_, a) => { log.Add("load " + a[0]); return newPart(a[0]); });
			var bg = new object[222];
			// Parts 1000 to 1003 sit at indices 75, 112, 149 and 186, entry 1 of blocks 2 to 5.
			for (var i = 0; i < 4; i++) bg[37 * (2 + i) + 1] = newPart(1000 + i);
			var bgParts = Enumerable.Repeat(900, 629).ToArray();
			// Block 9 of the part table is cleared and given ids 101 and 102 at its start; every
			// other entry stays 900.
			Array.Clear(bgParts, 37 * 9, 37);
			bgParts[37 * 9] = 101;
			bgParts[37 * 9 + 1] = 102;
			var terminal = Enumerable.Range(0, 25).Select(_ => (object)Object(null, 16)).ToArray();
			m.static_fields[46] = new JavaValue(bg);
			m.static_fields[47] = new JavaValue(bgParts);
			m.static_fields[14] = new JavaValue(terminal);
			m.static_fields[39] = new JavaValue(new[] { 0, 2, 4, 6 });
			m.static_fields[79].SetInt(2);
			var env = new Environment(new VM(), 5);
			Execute(env, Native("ButasanDefinedApplicationOverrideMethods", "Bu/M.initStage()V"), new JavaObject { jc = m });

			Assert.Equal(-15551707, env.vm.Graphics.colors[5]);
			// Part 101 is loaded, released and loaded again, then the part at index 149, id 1002,
			// is released and replaced by 102.
			Assert.Equal(new[] { "load 101", "dispose 101", "load 101", "dispose 1002", "load 102" }, log);
			Assert.Equal(102, (bg[149] as JavaObject).fields[0].GetInt());
			Func<int, int, int> field = (i, f) => (terminal[i] as JavaObject).fields[f].GetInt();
			var bases = new[] { new[] { 3, 16, 112, 16 }, new[] { 5, 32, 48, 18 }, new[] { 3, 80, 112, 20 }, new[] { 2, 96, 64, 20 }, new[] { 4, 112, 32, 20 } };
			for (var i = 0; i < 5; i++) Assert.Equal(bases[i], new[] { field(i + 2, 0), field(i + 2, 3), field(i + 2, 4), field(i + 2, 15) });
			Assert.Equal(-1, field(7, 0));
			// Terminals 8 to 15 get fields 3 and 4 in steps of 5: terminal 9 (k = 1) gets 8 and
			// 29.
			for (var k = 0; k < 8; k++) Assert.Equal(new[] { 5 * k + 3, 5 * k + 24 }, new[] { field(8 + k, 3), field(8 + k, 4) });
			Assert.Equal(2, m.static_fields[80].GetInt());
		}
	}
}
