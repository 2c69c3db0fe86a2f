/*
 * Provides a C# version of a stage-setup method for a class run by the JavaCore stack machine. The
 * _initStage wrapper pops the receiver object and passes it to initStage. initStage reads and
 * writes the class's static fields and its terminal objects by index. It calls the class's own
 * methods by pushing the receiver and arguments on env.DataStack, calling ExecuteFromNative and
 * popping any result. The stage number in static field 79 picks rows of kBLOAD, kBPOS and kLDDSP,
 * so it must be 1 to 12. p2v derives a direction code and an approximate distance between two
 * terminal entries.
 */
using System;

namespace iAppli
{
	public partial class AppMain
	{
		public class Bu
		{
			public class M
			{
				/// <summary>
				/// Execute takes the receiver off the data stack and runs initStage on it, pushing
				/// nothing back; AppMain registers it under the initStage()V signature of class
				/// Bu/M.
				/// </summary>
				public class _initStage : JavaCore.Method {
					public _initStage():base(2) { parameters_real_size = parameters_size = 1; }
					public override void Execute(JavaCore.Environment env) {
						initStage(env, env.DataStack.Pop() as JavaCore.JavaObject);
					}
				}

				/*
				*ステージとキャラクターの初期化
				*/
				static void initStage(JavaCore.Environment env, JavaCore.JavaObject thiz) {
					// bg is laid out in groups of 37 entries, where group 2+k holds the loaded
					// parts for slot k (0..3); bgParts uses the same layout but is indexed by
					// background number rather than by slot.
					var bg = thiz.jc.static_fields[46].GetObjectArray();
					var terminal = thiz.jc.static_fields[14].GetObjectArray();
					var bgParts = thiz.jc.static_fields[47].GetIntArray();
					// stageOld keeps the background number of each of the four slots across calls,
					// so only slots whose number changes get reloaded.
					var stageOld = thiz.jc.static_fields[39].GetIntArray();

					// Entry k becomes 1 when slot k must be reloaded for this stage; the sum of
					// these flags later divides the progress step.
					var loadCityBg = new int[4];

					// Must be 1..12, since stage-1 indexes the twelve-row tables below.
					int stage = thiz.jc.static_fields[79].GetInt();

					// Field 80 holds 4 while the setup below runs and is set to 2 only at the very
					// end.
					thiz.jc.static_fields[80].SetInt(4);

					thiz.jc.static_fields[78].SetInt(-1);
					// Field 77 starts at 0 and serves as a loading counter in the reload loop
					// below.
					thiz.jc.static_fields[77].SetInt(0);
					// Pushes the receiver and then two ints taken from static fields 37 and 85 as
					// the arguments of methods[38].
					env.DataStack.Push(thiz);
					env.DataStack.Push(thiz.jc.static_fields[37].GetInt());
					env.DataStack.Push(thiz.jc.static_fields[85].GetInt());

					// i_cartrouble_pm.initStage()
					// kCARTROUBLE/i_cartrouble_pm::initStage(ii)V
					env.ExecuteFromNative(thiz.jc.methods[38]); // initStage(ii)

					thiz.jc.static_fields[86].SetInt(18000);

					// stage & 3 cycles through the four colors: stage 1 uses index 1, stage 4
					// index 0, and stage 5 index 1 again. The same value goes into field 11 and to
					// setColor0.
					thiz.jc.static_fields[11].SetInt(kBGCS[stage & 3]);
					env.vm.Graphics.setColor0(env.ID, kBGCS[stage & 3]);

					for (int i = 0; i < 4; i++) {
						// A slot is marked only when its background number differs from the one
						// already loaded there.
						if(stageOld[i] != kBLOAD[stage-1][i]) {
							// 前のと偽物の背景が違ったら
							stageOld[i] = kBLOAD[stage-1][i];
							loadCityBg[i] = 1;
						}
					}

					int cityBackgroundNo;
					// Every stage except stage 1 has a fixed slot here. Stage 1 holds -1 and
					// instead takes random(4), whose result indexes the four-entry stageOld and so
					// must lie in 0..3.
					if (kLDDSP[stage-1]!=-1) {
						cityBackgroundNo=kLDDSP[stage-1];
					}else{
						env.DataStack.Push(thiz);
						env.DataStack.Push(4); // i_cartrouble_pm.random(int)
						// kCARTROUBLE/i_cartrouble::random(I)
						env.ExecuteFromNative(thiz.jc.methods[32]);
						cityBackgroundNo = env.DataStack.PopInt();
					}
					// Field 78 receives the background number of the chosen slot.
					thiz.jc.static_fields[78].SetInt(stageOld[cityBackgroundNo]);

					// The part already in the chosen slot is disposed before it is replaced, as in the
					// reload below.
					if (bg[37 * (2 + cityBackgroundNo)] != null) {
						var oldPart = bg[37 * (2 + cityBackgroundNo)] as JavaCore.JavaObject;
						env.DataStack.Push(oldPart);
						env.ExecuteFromNative(oldPart.jc.methods[10]); // g_BG disposeMainGraphics()
					}
					// Loads only the first part of the chosen slot's group. If that slot is also
					// marked, the loop below disposes of it and loads the whole group again.
					env.DataStack.Push(thiz);
					env.DataStack.Push(bgParts[37 * (2 + stageOld[cityBackgroundNo])]);
					// kCARTROUBLE/i_cartrouble_pm::loadCityBg(I)Lcom/nttdocomo/opt/ui/j3d/Node;
					env.ExecuteFromNative(thiz.jc.methods[43]); // loadCityBg(int)
					bg[37 * (2+cityBackgroundNo)] = env.DataStack.Pop();

					// Inside the loop loadCount is at least 1, because the body runs only for a
					// marked slot, so 12 / loadCount cannot divide by zero. With 2 marked slots
					// each of the 74 passes adds 6; with 3 slots each pass adds 4.
					var loadCount = loadCityBg[0] + loadCityBg[1] + loadCityBg[2] + loadCityBg[3];
					for (int i = 0; i < 4; i++) {
						if(loadCityBg[i] != 0) {
							for (int j = 0; j < 37; j++) {
								if (bg[37 * (2 + i) + j] != null) {
									var oldPart = bg[37 * (2+i) + j] as JavaCore.JavaObject;
									// BG オブジェクトの場合
									env.DataStack.Push(oldPart);
									env.ExecuteFromNative(oldPart.jc.methods[10]); // g_BG disposeMainGraphics()
									bg[37 * (2 + i) + j] = null;
								}
								// A part id of 0 leaves the entry null after the old part is
								// disposed.
								if(bgParts[37 * (2 + stageOld[i]) + j] != 0) {
									env.DataStack.Push(thiz);
									env.DataStack.Push(bgParts[37 * (2 + stageOld[i]) + j]); // i_cartrouble_pm.loadCityBg(int)
									// kCARTROUBLE/i_cartrouble_pm::loadCityBg(I)Lcom/nttdocomo/opt/ui/j3d/Node;
									env.ExecuteFromNative(thiz.jc.methods[43]); // loadCityBg(int)
									bg[37 * (2+i) + j] = env.DataStack.Pop();
								}
								// Runs once per entry, loaded or not, and initLoading is called
								// after every step.
								thiz.jc.static_fields[77].SetInt(thiz.jc.static_fields[77].GetInt() + 12 / loadCount);
								env.DataStack.Push(thiz);
								env.ExecuteFromNative(thiz.jc.methods[18]); // initLoading()
							}
						}
					}
					//初期化

					for (int i = 0; i < 8; i++) {
						// The first eight entries are bases. Entries 0 and 1 get fixed values, and
						// entries 2..7 take theirs from this stage's kBPOS block.
						var ter = terminal[i] as JavaCore.JavaObject; // Terminal
						ter.fields[1].SetInt(0);
						ter.fields[2].SetInt(0);

						if (i == 0) {	//Player基地初期化
							ter.fields[0].SetInt(0);
							ter.fields[3].SetInt(64);
							ter.fields[4].SetInt(60);
							ter.fields[5].SetInt(0);
							ter.fields[7].SetInt(0);
						}else if(i == 1) {	//前線基地初期化
							ter.fields[0].SetInt(1);
							ter.fields[3].SetInt(40);
							ter.fields[4].SetInt(96);
							ter.fields[6].SetInt(0);
							ter.fields[7].SetInt(thiz.jc.static_fields[88].GetInt() + 1);
							ter.fields[8].SetInt(thiz.jc.static_fields[89].GetInt() + 1);
						}else{			//敵基地初期化
							// A type of -1 marks an unused base and skips its settings. Types 2..5
							// map to stageOld indexes 0..3. For example, in stage 1 entry 2 has
							// type 5, stageOld[3] is 6, and kBSPEC[6] is {0,0,0,12}.
							var baseType = kBPOS[stage-1][i-2][0];
							ter.fields[0].SetInt(baseType);
							if (baseType != -1) {
								ter.fields[3].SetInt(kBPOS[stage - 1][i - 2][1]);
								ter.fields[4].SetInt(kBPOS[stage - 1][i - 2][2]);
								ter.fields[6].SetInt(kBSPEC[stageOld[baseType - 2]][0]);
								ter.fields[7].SetInt(kBSPEC[stageOld[baseType - 2]][1]);
								ter.fields[8].SetInt(kBSPEC[stageOld[baseType - 2]][2]);
								env.DataStack.Push(thiz);
								env.DataStack.Push(i);
								env.DataStack.Push(1); // i_cartrouble_pm.att(II)I
								env.ExecuteFromNative(thiz.jc.methods[31]);
								// The att result is divided by 30, added to column 3 and capped at
								// 20. With column 3 equal to 18 and att returning 90, the sum 21
								// becomes 20.
								ter.fields[15].SetInt(Math.Min(20, kBSPEC[stageOld[baseType - 2]][3] + env.DataStack.PopInt() / 30));
							}
						}
						// These four fields are set for every base, including unused ones.
						ter.fields[10].SetInt(-1);
						ter.fields[5].SetInt(0);
						ter.fields[12].SetInt(-1);
						ter.fields[11].SetInt(1);
					}

					// Entries 8..15 get random starts. Field 2 is random(26 - 2*stage) + 4, so
					// stage 1 passes 24 and stage 12 passes 2.
					for (int i = 8; i < 16; i++) {
						var robot = terminal[i] as JavaCore.JavaObject; // Terminal
						robot.fields[0].SetInt(0);
						robot.fields[1].SetInt(0);

						env.DataStack.Push(thiz);
						env.DataStack.Push(26 - stage * 2); //rand
						env.ExecuteFromNative(thiz.jc.methods[32]);
						robot.fields[2].SetInt(env.DataStack.PopInt() + 4);
						robot.fields[10].SetInt(0);
						robot.fields[15].SetInt(0);
						robot.fields[11].SetInt(10);

						// Keeps drawing positions, with field 3 from random(108) and field 4 from
						// random(88) + 20, until checkMapChip for this entry returns 0.
						while (true) {
							env.DataStack.Push(thiz);
							env.DataStack.Push(108); //rand
							env.ExecuteFromNative(thiz.jc.methods[32]);
							robot.fields[3].SetInt(env.DataStack.PopInt());
							env.DataStack.Push(thiz);
							env.DataStack.Push(88); //rand
							env.ExecuteFromNative(thiz.jc.methods[32]);
							robot.fields[4].SetInt(env.DataStack.PopInt() + 20);
							env.DataStack.Push(thiz);
							env.DataStack.Push(i);
							env.ExecuteFromNative(thiz.jc.methods[29]); //checkMapChip(I)
							if (env.DataStack.PopInt() == 0) break; // 移動できるならそこから先へ
						}
					}
					// Entries 17..24 get -1 in field 0.
					for (int i = 17; i < 25; i++) {
						var bullet = terminal[i] as JavaCore.JavaObject; // Terminal
						bullet.fields[0].SetInt(-1);
					}

					//プレイヤーと前線基地の距離
					var term0 = terminal[0] as JavaCore.JavaObject;
					// These writes come after the base loop and replace the fields 3, 4 and 5 it
					// set for entries 0 and 1.
					var term1 = terminal[1] as JavaCore.JavaObject;
					term0.fields[3].SetInt(64);
					term0.fields[4].SetInt(0);
					term0.fields[5].SetInt(0);
					term1.fields[3].SetInt(-10);
					term1.fields[4].SetInt(96);
					term1.fields[5].SetInt(2);
					// Field 80 changes from 4 to 2 only here, after all the setup above.
					thiz.jc.static_fields[80].SetInt(2);
				}

				/// <summary>
				/// Measures from terminal i to terminal j, treating fields 3 and 4 as x and y. It
				/// leaves a direction code 0..7 in static field 77, overwriting any value there,
				/// and returns a distance estimate chosen by that code.
				/// </summary>
				static int p2v (JavaCore.JavaObject thiz, int i, int j) {
					JavaCore.JavaObject t1, t2;
					var terminal = thiz.jc.static_fields[14].GetObjectArray();
					t1 = terminal[i] as JavaCore.JavaObject;
					t2 = terminal[j] as JavaCore.JavaObject;
					var x = t2.fields[3].GetInt() - t1.fields[3].GetInt();
					var y = t2.fields[4].GetInt() - t1.fields[4].GetInt();
					thiz.jc.static_fields[77].SetInt(0);
					if (x != 0) {
						// z is ten times the slope, truncated. For example, dx 10 and dy 5 give z
						// = 5, which falls in the band for code 5.
						var z = y * 10 / x;
						if(z <= -25) {
							thiz.jc.static_fields[77].SetInt(0);
						}else if(z <= -4) {
							thiz.jc.static_fields[77].SetInt(7);
						}else if(z <  4) {
							thiz.jc.static_fields[77].SetInt(6);
						}else if(z < 25) {
							thiz.jc.static_fields[77].SetInt(5);
						}else {
							thiz.jc.static_fields[77].SetInt(4);
						}
					}
					// Because + binds before &, a positive x rotates the code by 4 modulo 8, so 5
					// becomes 1. A negative x keeps the code and flips x's sign. When x is 0 the
					// code stays 0.
					if (x > 0) {
						thiz.jc.static_fields[77].SetInt(thiz.jc.static_fields[77].GetInt() + 4 & 0x7);
					}else {
						x = -x;
					}
					if (y < 0) y = -y;

					// Codes 0 and 4 return |y|, codes 2 and 6 return |x|, and odd codes return
					// seven tenths of |x| + |y|. In the example, code 1 gives 7 * 15 / 10 = 10.
					var d = thiz.jc.static_fields[77].GetInt();
					if((d & 1) == 0) {
						if((d & 2) == 0) return y;
						else return x;
					}else{
						return 7 * (x + y) / 10;
					}
				}

				/// <summary>
				/// Four color ints, indexed by stage &amp; 3.
				/// </summary>
				static int[] kBGCS = { -1314571, -8072935, -15551707, -3174819 };
				/// <summary>
				/// One row per stage giving the background number for each of the four slots; the
				/// values run 0..14 and index kBSPEC.
				/// </summary>
				static int[][] kBLOAD = {
					new int[]{ 0,  2, 4,  6 } // stage 1
					, new int[]{ 0, 2,  7, 6 } // stage 2
					, new int[]{ 0, 2,  7, 8 } // stage 3
					, new int[]{ 10, 2,  7, 8 } // stage 4
					, new int[]{ 10, 2,  7, 3 } // stage 5
					, new int[]{ 10, 2,  7, 11 } // stage 6
					, new int[]{ 10, 1,  4, 11 } // stage 7
					, new int[]{ 9, 3,  4, 11 } // stage 8
					, new int[]{ 5, 3,  4, 11 } // stage 9
					, new int[]{ 0, 3,  4, 12 } // stage 10
					, new int[]{ 0, 3,  4, 13 } // stage 11
					, new int[]{ 0, 2,  4, 14 } // stage12
				}; //各ステージで使われている都市基地の背景
				/// <summary>
				/// Each stage has six rows, one per terminal entry 2..7.
				/// </summary>
				static int[][][] kBPOS = {
					// 都市基地の種類、x, y
					new int[][] {
					new int[] { 5, 32,  80 },new int[] { 4,  48,  48 },new int[] { 3,  80,  48 },new int[] { 2,  96,  80 },new int[] { -1, 0,  0  },new int[] { -1, 0,  0  }} // stage 1
					, new int[][] {
					new int[] { 3, 16,  112 },new int[] { 5,  32,  48 },new int[] { 3,  80,  112 },new int[] { 2,  96,  64 },new int[] { 4, 112,  32 },new int[] { -1, 0,  0  }} // stage 2
					, new int[][] {
					new int[] { 3, 16,  112 },new int[] { 5,  16,  64 },new int[] { 5,  48,  32 },new int[] { 3,  80,  112 },new int[] { 2,  96,  64 },new int[] { 4, 112,  32 }} // stage 3
					, new int[][] {
					new int[] { 3, 16,  112 },new int[] { 3,  16,  64 },new int[] { 2,  48,  32 },new int[] { 5,  80,  32 },new int[] { 3,  96, 112 },new int[] { 4, 112,  64 }} // stage 4
					, new int[][] {
					new int[] { 4, 16,  112 },new int[] { 5,  16,  64 },new int[] { 5,  32,  32 },new int[] { 2,  80,  32 },new int[] { 5,  96,  64 },new int[] { 5, 112,  96 }} // stage 5
					, new int[][] {
					new int[] { 5, 16,  112 },new int[] { 5,  16,  48 },new int[] { 3,  48,  32 },new int[] { 5,  96, 112 },new int[] { 4,  96,  32 },new int[] { 3, 112,  80 }} // stage 6
					, new int[][] {
					new int[] { 3, 16,  112 },new int[] { 2,  32,  32 },new int[] { 3,  64, 112 },new int[] { 3,  96,  64 },new int[] { 3, 112,  96 },new int[] { 5, 112,  32 }} // stage 7
					, new int[][] {
					new int[] { 3, 16,  64 },new int[] { 4,  32,  48 },new int[] { 3,  48,  32 },new int[] { 2,  80,  32 },new int[] { 2,  96,  48 },new int[] { 2, 112,  64 }} // stage 8
					, new int[][] {
					new int[] { 2, 16,  64 },new int[] { 3,  32,  48 },new int[] { 3,  80, 112 },new int[] { 5,  64,  32 },new int[] { 2, 112,  96 },new int[] { 2, 112,  48 }} // stage 9
					, new int[][] {
					new int[] { 2, 16,  80 },new int[] { 5,  16, 112 },new int[] { 5,  48,  32 },new int[] { 4,  96,  32 },new int[] { 5, 112, 112 },new int[] { 2, 112,  64 }} // stage10
					, new int[][] {
					new int[] { 3, 16,  64 },new int[] { 3,  32,  32 },new int[] { 3,  64, 112 },new int[] { 3,  96, 112 },new int[] { 5,  96,  48 },new int[] { 3, 112,  80 }} // stage11
					, new int[][] {
					new int[] { 5, 16,  64 },new int[] { 5,  48,  32 },new int[] { 5,  80,  48 },new int[] { 5, 112,  80 },new int[] { -1, 0,  0  },new int[] { -1, 0,  0  }}} // STAGE12
				;
				/// <summary>
				/// Fifteen rows indexed by background number. Columns 0..2 go to base fields 6..8,
				/// and column 3 is the base value for field 15.
				/// </summary>
				static int[][] kBSPEC =  {
					new int[]{0,0,0,12}
					,new int[]{0,1,2,15}
					,new int[]{0,0,0,12}
					,new int[]{0,3,0,14}
					,new int[]{0,0,0,12}
					,new int[]{0,1,1,16}
					,new int[]{0,0,0,12}
					,new int[]{0,0,1,13}
					,new int[]{0,1,0,13}
					,new int[]{0,1,1,16}
					,new int[]{0,0,2,14}
					,new int[]{0,1,1,15}
					,new int[]{0,1,2,17}
					,new int[]{1,2,2,18}
					,new int[]{2,2,2,20}
				};
				/// <summary>
				/// Indexed by stage - 1. Only stage 1 holds -1, which makes initStage pick the slot
				/// at random.
				/// </summary>
				static int[] kLDDSP = { // ロードするので同じのが出ないようにする
					//NO, 1,2,3,4,5,6,7,8,9,10,11,12
					-1, 2,3,0,3,3,1,0,0,3, 3, 3
				};
			}
		}
	}
}
