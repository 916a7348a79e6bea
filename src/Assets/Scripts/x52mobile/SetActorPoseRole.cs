/*
 * Blends a role figure's joints from their current local transforms toward a pose read from a text
 * resource, over a few frames. SetFigInstancePose stops the figure's Animation, clones it into a
 * hidden target copy, writes each listed joint's pose onto that copy, and records the live
 * figure's starting values. Update then interpolates each recorded joint toward the copy. The
 * state is static and kept apart from the pet version, so one role blend at a time runs, and
 * ClearPose resets it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace x52mobile
{
	public class SetActorPoseRole : MonoBehaviour
	{
		/// <summary>
		/// Prefix added to the caller's pose path; the cache is keyed by the full path.
		/// </summary>
		private const string POSE_PATH = "art/role/actions/pose/";
		/// <summary>
		/// Blend step per Update call, counted in frames: 0, 0.15 … 0.9, then clamped from 1.05 to
		/// 1 on the eighth call.
		/// </summary>
		private const float INTER_DELTA = 0.15f;
		
		private static GameObject sSrcFig = null;
		/// <summary>
		/// Inactive clone of the source figure whose joints carry the target pose.
		/// </summary>
		private static GameObject sDstFig = null;
		/// <summary>
		/// Pose assets stay cached for the program's life; null loads are not cached, so they are
		/// retried.
		/// </summary>
		private static Dictionary<string, TextAsset> sPoseCache = new Dictionary<string, TextAsset>();
		private static Dictionary<string, Transform> sSrcTransform = new Dictionary<string, Transform>();
		private static Dictionary<string, Transform> sDstTransform = new Dictionary<string, Transform>();
		/// <summary>
		/// Start values are captured once because Update rewrites the live transforms every frame;
		/// blending from the live values would compound.
		/// </summary>
		private static Dictionary<string, Vector3> sSrcPosition = new Dictionary<string, Vector3>();
		private static Dictionary<string, Quaternion> sSrcRotation = new Dictionary<string, Quaternion>();
		private static float sTime = 0f;

		private class PoseData
		{
			public string name = string.Empty;
			public Vector3 pos = Vector3.zero;
			public Quaternion rot = Quaternion.identity;

			/// <summary>
			/// Parses name;x,y,z;qx,qy,qz,qw in invariant culture. Too few fields throw on
			/// indexing, and malformed numbers throw FormatException.
			/// </summary>
			public static PoseData Parse(string s)
			{
				string[] tokens = s.Split(new char[] { ';' });
				PoseData p = new PoseData();
				p.name = tokens[0];
				string[] posToken = tokens[1].Split(new char[] { ',' });
				string[] rotToken = tokens[2].Split(new char[] { ',' });
				p.pos = new Vector3(float.Parse(posToken[0], CultureInfo.InvariantCulture), float.Parse(posToken[1], CultureInfo.InvariantCulture), float.Parse(posToken[2], CultureInfo.InvariantCulture));
				p.rot = new Quaternion(float.Parse(rotToken[0], CultureInfo.InvariantCulture), float.Parse(rotToken[1], CultureInfo.InvariantCulture), float.Parse(rotToken[2], CultureInfo.InvariantCulture), float.Parse(rotToken[3], CultureInfo.InvariantCulture));
				return p;
			}
		}
		
		public static void SetFigInstancePose(GameObject figInstance, string posePath) 
		{
			// Resets the previous blend before a new pose is set up.
			ClearPose();
			sSrcFig = figInstance;

			TextAsset poseRes = null;
			posePath = POSE_PATH + posePath;
			if (sPoseCache.TryGetValue(posePath, out poseRes) == false)
			{
				poseRes = Resources.Load(posePath, typeof(TextAsset)) as TextAsset;
				Debug.Log("New Pose:"+posePath);
				if (poseRes != null)
					sPoseCache[posePath] = poseRes;
			}
			if (poseRes == null)
			{
				Debug.LogError("SetFigInstancePose: poseRes == null: "+posePath);
				return;
			}
			
			// Stops the figure's animation so it does not fight the per-frame joint writes.
			Animation anim = figInstance.GetComponentInChildren<Animation>();
			if (anim != null)
				anim.Stop();
			
			if (sDstFig != null)
				Object.Destroy(sDstFig);
			// The clone shares the figure's joint names, so the same name finds matching joints in
			// both hierarchies.
			sDstFig = Object.Instantiate(figInstance) as GameObject;
			sDstFig.SetActive(false);
			
			StringReader reader = new StringReader(poseRes.text);
			string line = reader.ReadLine();
			// Parsing ends at the first blank line or at end of text.
			while (!string.IsNullOrEmpty(line))
			{
				PoseData p = PoseData.Parse(line);
				GameObject jointDst = FindFirstGameObjectByName(sDstFig, p.name);
				GameObject jointSrc = FindFirstGameObjectByName(sSrcFig, p.name);
				// Lines naming a joint that the clone lacks are skipped.
				if (jointDst != null)
				{
					// A repeated joint name in the pose file throws here, from Dictionary.Add.
					sSrcTransform.Add(p.name, jointSrc.transform);
					sDstTransform.Add(p.name, jointDst.transform);

					sSrcPosition.Add(p.name, new Vector3(jointSrc.transform.localPosition.x, jointSrc.transform.localPosition.y, jointSrc.transform.localPosition.z));
					sSrcRotation.Add(p.name, new Quaternion(jointSrc.transform.localRotation.x, jointSrc.transform.localRotation.y, jointSrc.transform.localRotation.z, jointSrc.transform.localRotation.w));
					
					Transform tran = jointDst.transform;
					tran.transform.localRotation = p.rot;
					tran.transform.localPosition = p.pos;	
				}
				line = reader.ReadLine();
			}
		}

		/// <summary>
		/// State is static, so each enabled instance steps the same blend once per frame.
		/// </summary>
		public void Update()
		{
			if (sSrcFig == null || sDstFig == null)
				return;
			if (sSrcTransform.Count != sDstTransform.Count)
				return;
			
			foreach (KeyValuePair<string, Transform> kv in sSrcTransform)
			{
				Transform des = sDstTransform[kv.Key];
				if (des != null)
				{
					// Interpolates from the recorded start (factor 0) to the target copy (factor
					// 1).
					kv.Value.localPosition = Vector3.Slerp(sSrcPosition[kv.Key], des.localPosition, sTime);
					kv.Value.localRotation = Quaternion.Slerp(sSrcRotation[kv.Key], des.localRotation, sTime);
				}
			}
			
			// After the clamp the joints stay fixed on the pose every frame until ClearPose.
			sTime += INTER_DELTA;
			if (sTime > 1f)
				sTime = 1f;
		}
		
		/// <summary>
		/// Once the maps are empty, Update has nothing to drive; the figure is left in its last
		/// blended pose.
		/// </summary>
		public static void ClearPose()
		{
			sSrcTransform.Clear();
			sDstTransform.Clear();
			sSrcPosition.Clear();
			sSrcRotation.Clear();
			sTime = 0f;
			
			if (sDstFig != null)
				Object.Destroy(sDstFig);
		}
		
		
		/// <summary>
		/// Matches the root first, then searches depth-first.
		/// </summary>
		private static GameObject FindFirstGameObjectByName(GameObject obj, string name)
		{
	        if (obj.name == name)
	            return obj;
			return FindFirstSubObjectByName(obj, name);
		}
		
		private static GameObject FindFirstSubObjectByName(GameObject obj, string name)
		{	//这样递归查找有点随意, 可能后面有同名的也找不到, 没找过Bip也找不到
	        // A full subtree is searched before the next sibling is checked.
	        foreach (Transform childTran in obj.transform)
	        {
	            if (childTran.gameObject.name == name) 
				{
					return childTran.gameObject;
				}
	            GameObject gameObj = FindFirstSubObjectByName(childTran.gameObject, name);
	            if (gameObj != null) 
					return gameObj;
	        }
	        return null;
		}
	}
}
