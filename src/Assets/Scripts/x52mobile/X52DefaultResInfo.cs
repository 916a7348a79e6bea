/*
 * Holds a default resource's name, bundle path and type, and each new instance adds itself to the
 * shared per-bundle list in X52DefaultResInfos.sBundleToRes.
 */
using System.Collections.Generic;

namespace x52mobile
{
	public class DefaultResInf
	{
		public string mResName = string.Empty;
		public string mBundlePath = string.Empty;
		public System.Type mType;
		
		public DefaultResInf (string name, string bundlePath, System.Type type)
		{
			mResName = name;
			mBundlePath = bundlePath;
			mType = type;
			// The first instance for a bundle path creates that path's list, and later ones are
			// appended without any duplicate check.
			if (X52DefaultResInfos.sBundleToRes.ContainsKey(bundlePath))
			{
				X52DefaultResInfos.sBundleToRes[bundlePath].Add(this);
			}
			else
			{
				List<DefaultResInf> res = new List<DefaultResInf>();
				res.Add(this);
				X52DefaultResInfos.sBundleToRes[bundlePath] = res;
			}
		}		
	}
}
