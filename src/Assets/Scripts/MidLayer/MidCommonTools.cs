/*
 * Static helpers for depth-first hierarchy searches and component collection. They also pack a
 * Transform's local position, rotation and scale into Matrix4x4 rows and back, and test for an
 * exact float zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IxteTra
{
	public class MidCommonTools
	{
		public MidCommonTools()
		{
			
		}

		/// <summary>
		/// Checks obj itself before its descendants, unlike FindFirstSubObjectByName.
		/// </summary>
		public static GameObject FindFirstGameObjectByName(GameObject obj, string name)
		{
			if (obj.name == name)
			{
				return obj;
			}
			
			return FindFirstSubObjectByName(obj, name);
		}

		/// <summary>
		/// Depth first in child order: each child is tested, then its whole subtree, before the
		/// next sibling. Returns null when nothing matches.
		/// </summary>
		public static GameObject FindFirstSubObjectByName(GameObject obj, string name)
		{
			foreach (Transform tf in obj.transform)
			{
				if (tf.gameObject.name == name)
				{
					return tf.gameObject;
				}
				GameObject org = FindFirstSubObjectByName(tf.gameObject, name);
				if (org != null)
				{
					return org;
				}
			}	
			
			return null;
		}

		public static GameObject[] FindAllSubObjects(GameObject obj)
		{
			List<GameObject> obj_list = new List<GameObject>();
			_FindAllSubObjects(obj, obj_list);
			return obj_list.ToArray();
		}

		/// <summary>
		/// Returns the first match in pre-order, obj first, or null if no object has the component.
		/// </summary>
		public static T FindFisrtComponentRec<T>(GameObject obj) where T : Component
		{
			T comp = obj.GetComponent<T>();
			
			if (comp != null)
			{
				return comp;
			}
			
			GameObject[] child_objs = FindAllSubObjects(obj);
			for (int i = 0; i < child_objs.Length; ++i)
			{
				comp = FindFisrtComponentRec<T>(child_objs[i]);
				if (comp != null)
				{
					return comp;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Descendants are listed in pre-order with obj added last, so obj's component lands after
		/// theirs. GetComponent takes one component per object. outComps is appended to, not
		/// cleared, so the returned count includes earlier items.
		/// </summary>
		public static int FindAllComponentsRec<T>(GameObject obj, List<T> outComps) where T : Component
		{		
			List<GameObject> childs = new List<GameObject>();
			_FindAllSubObjects(obj, childs);
			childs.Add(obj);
			for (int i = 0; i < childs.Count; ++i)
			{
				T comp = childs[i].GetComponent<T>();
				if (comp != null)
				{
					outComps.Add(comp);
				}
			}
		
			return outComps.Count;
		}

		public static Matrix4x4 NewMatrix44FromTransform(Transform t)
		{
			Matrix4x4 ret = new Matrix4x4();
			Transform2Matrix44(t, ref ret);
			return ret;
		}

		/// <summary>
		/// Not a real transformation matrix: row 0 holds local position with w=1, row 1 the local
		/// rotation quaternion (x, y, z, w), and row 2 local scale with w=0. Row 3 stays at
		/// identity; Matrix442Transform reads the same rows back.
		/// </summary>
		public static void Transform2Matrix44(Transform t, ref Matrix4x4 mat)
		{
			mat = Matrix4x4.identity;
			mat.SetRow(0, new Vector4(t.localPosition.x, t.localPosition.y,t.localPosition.z, 1));
			mat.SetRow(1, new Vector4(t.localRotation.x, t.localRotation.y,t.localRotation.z, t.localRotation.w));
			mat.SetRow(2, new Vector4(t.localScale.x, t.localScale.y,t.localScale.z, 0));
		}

		public static void Matrix442Transform(ref Matrix4x4 mat, Transform t)
		{
			t.localPosition = new Vector3(mat.GetRow(0).x, mat.GetRow(0).y, mat.GetRow(0).z);
			t.localRotation = new Quaternion(mat.GetRow(1).x, mat.GetRow(1).y, mat.GetRow(1).z, mat.GetRow(1).w);
			t.localScale = new Vector3(mat.GetRow(2).x, mat.GetRow(2).y, mat.GetRow(2).z);
		}

		/// <summary>
		/// Pre-order walk: each child is added before its own subtree.
		/// </summary>
		private static void _FindAllSubObjects(GameObject obj, List<GameObject> l)
		{
			foreach (Transform tf in obj.transform)
			{
				if (tf.gameObject != null)
				{
					l.Add(tf.gameObject);
					_FindAllSubObjects(tf.gameObject, l);
				}
			}
		}

		/// <summary>
		/// float.Epsilon is the smallest positive float, so this is true only for 0 and -0.
		/// </summary>
		public static bool IsZero(float f)
		{
			return f > -float.Epsilon && f < float.Epsilon;
		}

	}

}
