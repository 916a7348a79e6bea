/*
 * Static entry points for the layer: a shared resource loader, actor creation, resource release,
 * body part index parsing, and logging that goes to a pluggable writer or else to the Unity
 * console.
 */
using UnityEngine;
using System.IO;
using System;

namespace IxteTra
{
    public class MidLayerTools
    {
        static protected IMidLogWritter sLogWritter = null;
        
        static private IResourceLoader sResLoader = null;
        static public IResourceLoader GetResourceLoader(MidLayerComponent parent_obj, string url_prefix)
        {
            // The loader is created once but re-initialized with the given parent and URL prefix
            // on every call; GetResLoader returns null until this has run.
            if (sResLoader == null)
            {
                sResLoader = new ResourceLoader();
            }

            (sResLoader as ResourceLoader).Initialize(parent_obj, url_prefix);
            return sResLoader;
        }

		static public IResourceLoader GetResLoader()
		{
			return sResLoader;
		}

		static public IMidActor newActor( GameObject fig_instance )
		{
			MidActor new_actor = new MidActor();
			new_actor.Initialize( fig_instance );
			return new_actor;
		}

		static public void releaseMidLayerObj( IMidLayerObj obj )
		{
			obj.Release();
		}

        static public int getBodyPartIndexByName(string bodypart_name)
        {
            if (string.IsNullOrEmpty(bodypart_name))
            {
                return -1;
            }
            // The third character names the part, and a 9 there defers to the fourth character.
            // Examples: ab3x gives 3, ab9a gives 9, ab9b gives 10, and abx gives -1. Names too
            // short for the characters read make Substring throw.
            string si = bodypart_name.Substring(2, 1);
            if (si.CompareTo("9") == 0)
            {
                si = bodypart_name.Substring(3,1);
            }
            if (si.CompareTo("a") == 0)
            {
                return 9;
            }

            if (si.CompareTo("b") == 0)
            {
                return 10;
            }

            int id = -1;
            id = Int32.TryParse(si, out id) ? id : -1;

            return id;
        }
        
        #region 战斗相关
        static public object[] exec(object[] _params)
        {
            return null;
        }
        #endregion

        public static void SetMidLogWritter(IMidLogWritter loger)
        {
            sLogWritter = loger;
        }
		public static void LogInfo(string msg,string param1,string param2)
		{
            if (sLogWritter != null)
            {
                sLogWritter.SendUnityLogMessage(msg, param1, param2);
                return;
            }
            // Without a writer, the parts are joined as msg:param1,param2.
            Debug.Log(msg + ":" + param1 + "," + param2);
		}

        public static void LogError(string msg)
        {
            // The trace includes file and line info, and every frame adds two spaces of indent;
            // the finished text is sent as param1 of the three-argument overload.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(true);
            string LogString = string.Empty;
            string step = string.Empty;
            for (int i = 0; i < st.FrameCount; i++)
            {
                System.Diagnostics.StackFrame sf = st.GetFrame(i);
                LogString += step + " Method: " + sf.GetMethod() + System.Environment.NewLine;
                LogString += step + " File:\t" + sf.GetFileName() + System.Environment.NewLine;
                LogString += step + " Line:\t" + sf.GetFileLineNumber() + System.Environment.NewLine;
                step += "  ";
                LogString += System.Environment.NewLine;
            }
            LogError(msg, LogString, string.Empty);
        }

        public static void LogError(string msg, string param1, string param2)
        {
            if (sLogWritter != null)
            {
                sLogWritter.SendUnityLogMessage(msg, param1, param2);
                return;
            }
            Debug.LogError(msg + ":" + param1 + "," + param2);
        }
	}// class MidLayerTools
}// namespace
