/*
 * Runs a test harness that drives a MsgDispatcher from on-screen buttons, with no other UI. Start
 * hooks Unity's log callback and starts downloading an index from URLPrefix. That index is grouped
 * into body-part tasks. OnGUI finds the dispatcher in the scene, or loads "scene_entry" once and
 * keeps this object alive across the load. It then draws four buttons that show the main scene,
 * create the "LX" actor, unload resources, or re-enter the scene. HandleLog keeps recent log lines
 * and raises mGroupDone when a group task finishes, which gates the random dressing in
 * _CoSetBodyPart.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using x52mobile;

public class TestX52_NOGUI : MonoBehaviour 
	{
		/// <summary>
		/// Seconds each dressing coroutine waits between iterations, and the delay before a
		/// non-looping run ends.
		/// </summary>
		public float BPTDeltaTime = 1.00f;
		/// <summary>
		/// One grouping key plus the bundle URLs collected under it; only "/suit/" paths ever
		/// gather more than one URL.
		/// </summary>
		protected class BptTask
		{
			public string mPath = string.Empty;
			public List<string> mBptBundles = new List<string>();
		}

		public MsgDispatcher msg;
		public bool ManualDress = false;

		public bool ShowLog = true;
		/// <summary>
		/// Set by HandleLog when a "GroupTask Done" message is logged; _CoSetBodyPart only issues a
		/// new dress request while this is true.
		/// </summary>
		private bool mGroupDone = true;
		/// <summary>
		/// Rolling buffer of recent log lines, trimmed to ten by HandleLog.
		/// </summary>
		private Queue<string> mLogQueue = new Queue<string>();

		public bool IsFemale = false;
		private int mstate = 0 ;

		private int mImageID ;

		/// <summary>
		/// Task dressed last; if it held several bundles, the next body-part pass strips the avatar
		/// first.
		/// </summary>
		private BptTask mPreTask = null;
        
		/// <summary>
		/// Stays null until _CoLoadList finishes; the dressing coroutine exits immediately while it
		/// is null or empty.
		/// </summary>
		protected BptTask[] mAllBpts = null;
		protected string[] mAllLnks = null;
		protected string[] mAllRing = null;

		protected bool mRandomClothing = false;
		protected bool mRandomLinking = false;
		protected bool mRamdomRing = false;

		/// <summary>
		/// When true, the main-scene button also points the dispatcher at the common data bundle
		/// under URLPrefix.
		/// </summary>
		protected bool mNewActorInMain = true;

		private int mActorComposeType = 0 ;

		private int mBptIndex = 0 ;
		private int mPoseIndex = 0;

		protected bool mShowUI = true;
		protected bool mIsBackCamera = true;

		/// <summary>
		/// Makes the fallback load of "scene_entry" in OnGUI happen at most once.
		/// </summary>
		private bool isfirst = true;
        
		public string URLPrefix = "http://203.0.113.10/resources_u3d412/0/";
		private string GetURLPrefix()
		{
			return URLPrefix;
		}
        
		private void Start()
		{
			Application.RegisterLogCallback(new Application.LogCallback(HandleLog));

			StartCoroutine(_CoLoadList());
		}
        
		/// <summary>
		/// Reads the index line by line and keeps only body-part bundles of the current sex. Each
		/// URL is grouped by the base path that ResourceMngTools.GetFilePath returns.
		/// </summary>
		private IEnumerator _CoLoadList()
		{
			string url = GetURLPrefix() + "full_index.txt";
			
			WWW w = new WWW(url);
			yield return w;
			if(w.error != null)
			{
				Debug.LogError(w.error);
				yield break;
			}
			
			System.IO.StringReader reader = new System.IO.StringReader(w.text);
			
			List<BptTask> bpt_tasks = new List<BptTask>();
			string line = reader.ReadLine();
			while(line != null)
			{
				// Normalising separators first lets the substring checks and the built URL use
				// forward slashes regardless of how the index wrote them.
				string l0 = line.Replace('\\', '/');

				// The excluded folder is the opposite sex. With IsFemale true, lines containing
				// "/male/" are skipped; "/female/" does not contain "/male/", so female lines
				// survive.
				string asex = this.IsFemale ? "/male/" : "/female/";
				if(!l0.Contains("bodypart/") || l0.Contains("9999") || l0.Contains("strippedbody") || l0.Contains(asex))
				{
					line = reader.ReadLine();
					continue;
				}
				
				string[] ls = l0.Split(' ');
				// Only the first space-separated token becomes the URL; anything after it on the
				// line is dropped.
				l0 = GetURLPrefix() + ls[0];
				
				string base_path = IxteTra.ResourceMngTools.GetFilePath(l0);
				
				BptTask bt = null;
				foreach(BptTask _bt in bpt_tasks)
				{
					// Entries merge only when the path matches and contains "/suit/". Two bundles
					// in one suit folder become one task of two URLs, while two bundles sharing
					// any other folder become two single-URL tasks.
					if(_bt.mPath == base_path && _bt.mPath.Contains("/suit/"))
					{
						bt = _bt;
						break;
					}
				}
				if(bt == null)
				{
					bt = new BptTask();
					bt.mPath = base_path;
					bpt_tasks.Add(bt);
				}
				bt.mBptBundles.Add(l0);
				line = reader.ReadLine();
			}
			
			// Published in one step at the end, so the coroutines never see a half-built list.
			mAllBpts = bpt_tasks.ToArray();
			Debug.Log(((mAllBpts)).Length);
		}
        
		/// <summary>
		/// Registered in Start, so it receives every Unity log message, including those this class
		/// writes itself.
		/// </summary>
		private void HandleLog(string logString, string stackTrace, LogType type)
		{
			string msg = logString;
			if(msg.Contains("GroupTask Done"))
			{
				mGroupDone = true;
			}

			switch (type)
			{
			case LogType.Error:
			case LogType.Exception:
				msg = "Error: " + logString;
				break;
			default:
				break;
			}
			mLogQueue.Enqueue(msg);
			// After the eleventh entry is enqueued, the oldest is dropped, keeping the last ten.
			if(mLogQueue.Count > 10)
			{
				mLogQueue.Dequeue();
			}
		}

		void OnGUI()
		{
			// Repeated every frame until a dispatcher exists in the loaded scene.
			if(msg == null)
			{
				msg = GameObject.FindObjectOfType(typeof(MsgDispatcher)) as MsgDispatcher;
			}

			// Only the first frame without a dispatcher triggers the scene load; returning skips
			// drawing buttons that would call into the missing dispatcher.
			if(msg == null && isfirst)
			{
				isfirst = false ;
				DontDestroyOnLoad(this.gameObject);
				Application.LoadLevel("scene_entry");
				return;
			}
            
			GUILayout.BeginHorizontal();
			
			if(GUILayout.Button("切主场景", GUILayout.Width(Screen.width*0.2f), GUILayout.Height(Screen.height*0.1f)))
			{
				mstate = 1 ;
				
				msg.ShowMainScene();
				
				// Dispatcher settings are passed as strings, with comma-separated values for
				// colours and flags.
				msg.SetDirLightIntensity("0");
				msg.SetAmbientLightColor("1,1,1,1");

				if(mNewActorInMain)
				{
					string data_bundle_url = GetURLPrefix() + "assets/data.assetbundle";
					msg.SetCommonBundlePath(data_bundle_url);
				}
               
				// Default resources are uncached before being cached again with new flags, so
				// switching scenes does not stack old entries.
				msg.UnCacheAllDefRes();

				msg.CacheDefRes("true,false,");
			}
			
			if(GUILayout.Button("创建角色", GUILayout.Width(Screen.width*0.2f), GUILayout.Height(Screen.height*0.1f)))
			{
				Debug.LogWarning("youlaiyici !!!!");
				mstate = 2 ;
				// "LX" is the actor name every dressing call here targets; the trailing flags are
				// passed through as text.
				msg.CreateActorMain("LX,false,false");
			}
			
			if(GUILayout.Button("释放资源", GUILayout.Width(Screen.width*0.2f), GUILayout.Height(Screen.height*0.1f)))
			{
				mstate = 3 ;
				msg.UnloadResources();
			}

			if(GUILayout.Button("重入scene", GUILayout.Width(Screen.width*0.2f), GUILayout.Height(Screen.height*0.1f)))
			{
				mstate = 0 ;

				// The dispatcher is looked up again rather than taken from the field before
				// re-entering the level.
				msg = GameObject.FindObjectOfType(typeof(MsgDispatcher)) as MsgDispatcher;
				
					msg.EnterMainSceneLevel();
			}
			
			GUILayout.EndHorizontal();
		}

		/// <summary>
		/// Clears pending dress work and removes the "LX" and "Pet" actors before uncaching. It
		/// waits for UnloadUnusedAssets to complete before forcing a GC, so the collection runs
		/// after assets are released.
		/// </summary>
		private IEnumerator _CoUnLoad()
		{
			msg.ClearPendingDressTasks();
			msg.RemoveActorMain("LX");
			msg.RemoveActorMain("Pet");
			msg.UnCacheAllDefRes();
			
			yield return Resources.UnloadUnusedAssets();
			
			System.GC.Collect();
			
			Debug.Log("UnLoad Done!.............................");
		}
		
		/// <summary>
		/// Each pass picks a random task, using Random.Range with an exclusive upper bound for
		/// indices 0 to Length-1. It sends the task as one group request. With loop false, it makes
		/// one pass and one wait.
		/// </summary>
		private IEnumerator _CoSetBodyPart(bool loop)
		{
			do
			{
				if(mAllBpts == null || mAllBpts.Length == 0)
				{
					break;
				}
                
				if(mGroupDone != false)
				{
					int index = Random.Range(0, mAllBpts.Length);
                    
					{
						BptTask bt = mAllBpts[index];
						
						// A multi-bundle suit is stripped (hair kept, since the flag is false)
						// before anything else is put on.
						if(mPreTask != null && mPreTask.mBptBundles.Count > 1)
						{
							SetStripped(false);
						}
						mPreTask = bt;
						
						if(bt.mBptBundles.Count > 1) 
						{
							// Builds "LX,<index>,name;path,name;path" with no trailing comma. For
							// example, a task at index 3 with two bundles yields "LX,3," followed
							// by two name;path pairs joined by a comma.
							string param  = "LX" + "," + index.ToString() + ",";
							for(int i = 0; i < bt.mBptBundles.Count; i++) 
							{
								string _bundle = bt.mBptBundles[i];
								string bpt_path = _bundle.Replace('\\', '/');
								string bpt_name = IxteTra.ResourceMngTools.GetFileName(bpt_path, false);
								
								string bb = bpt_name + ";" + bpt_path;
								bb = bb.Replace('\\', '/');
								
								param = param + bb + ((i == bt.mBptBundles.Count - 1)? string.Empty : ",");
							}
							msg.SetGroupBodyPart(param);
						}
						else if(bt.mBptBundles.Count == 1)
						{
							string bpt_path = bt.mBptBundles[0].Replace('\\', '/');
							string bpt_name = IxteTra.ResourceMngTools.GetFileName(bpt_path, false);
							
							string bb = bpt_name + ";" + bpt_path;
							bb = bb.Replace('\\', '/');
							// A single bundle is always sent with group id 0 rather than its task
							// index.
							msg.SetGroupBodyPart(("LX" + "," + 0.ToString()) + "," + bb);
						}
					}
				}
				yield return new WaitForSeconds(this.BPTDeltaTime);
			}while(loop);
		}
		
		/// <summary>
		/// Picks a random adornment, prefixes it as a file URL, and derives the slot from the file
		/// name.
		/// </summary>
		private IEnumerator _CoSetAdorment(bool loop)
		{
			do
			{
				if(mAllLnks == null || mAllLnks.Length == 0)
				{
					break;
				}
				
				int index = Random.Range(0, mAllLnks.Length);
				string spe_path = "file:///" + mAllLnks[index].Replace('\\', '/');
				string spe_name = IxteTra.ResourceMngTools.GetFileName(spe_path, false);
				// The name's third and fourth characters must be digits. For a name whose chars
				// 2-3 are "13", type_i is 13 - 10 = 3; a shorter name or non-digits there throws
				// and ends the coroutine.
				string type_str = spe_name.Substring(2, 2);
				int type_i = (int.Parse(type_str) - 10);
				
				msg.SetAdornment("LX" + "," + type_i.ToString() + "," + spe_name + "," + spe_path);
				
				yield return new WaitForSeconds(this.BPTDeltaTime);
			}while(loop);
		}
		
		/// <summary>
		/// Sends a fixed set of part names with "..." as their paths under group 0. The hair part
		/// is included only when hair is true. Unlike _CoSetBodyPart, each pair here ends with a
		/// comma.
		/// </summary>
		protected void SetStripped(bool hair)
		{
			string param = "LX" + "," + 0.ToString() + ",";
			
			param = param + "11a001.bpt" + ";" + "..." + ",";
			param = param + "112001.bpt" + ";" + "..." + ",";
			if(hair)
			{
				param = param + "113001.bpt" + ";" + "..." + ",";
			}
			param = param + "114001.bpt" + ";" + "..." + ",";
			param = param + "115001.bpt" + ";" + "..." + ",";
			param = param + "116001.bpt" + ";" + "..." + ",";
			param = param + "117001.bpt" + ";" + "..." + ",";
			param = param + "118001.bpt" + ";" + "..." + ",";
			
			msg.SetGroupBodyPart(param);
		}
	}
