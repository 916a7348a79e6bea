/*
 * Inspector-driven debug helper that pins the target frame rate and can show a button that forces
 * asset unloading and garbage collection.
 */
using UnityEngine;
using IxteTra;
using System;

namespace x52mobile
{
	public class ResourceMonitor : MonoBehaviour 
	{
		public GUIText DebugText;
		public bool ShowInfo = false;
		public bool ForceGC = false;
		public int FixedFramerate = 20;
		
		protected string NEW_LINE = System.Environment.NewLine;
		
		// Use this for initialization
		void Start() 
		{
			DebugText.enabled = ShowInfo;
		}
		
		// Update is called once per frame
		void Update()
		{
			Application.targetFrameRate = FixedFramerate;
			PrintDebugInfo();
		}
		void OnGUI()
		{
			if(ForceGC == false)
			{
				return;
			}
			// The button sits 10 px from the left at 30% of the screen height and is 20% of the
			// width by 20% of the height; on a 1280x720 screen that is 256x144 at y 216.
			if(GUI.Button(new Rect(10, Screen.height * 0.3f, Screen.width * 0.2f, Screen.height * 0.2f), "GC"))
			{
				Resources.UnloadUnusedAssets();
				GC.Collect();
			}
		}
		
		protected void PrintDebugInfo()
		{
		}
	}
}
