using System;
using System.Xml;
using UnityEngine;

namespace IxteTra
{
    internal class ResType
	{
        public static Type BODY_PART_RES = typeof(BodyPartRes);
		public static Type ACTION_RES = typeof(ActionResource);
	}

    public class ACTFileInfoX52
    {
        public ACTFileInfoX52.ActionDataInfo mActionDataInfo;
        public ACTFileInfoX52.ActionDataInfo mRootMotionInfo;
        public string[] mExculsiveNames;

        public ACTFileInfoX52(XmlDocument xml)
        {
            XmlNode root = xml.SelectSingleNode("X52ActionResource");
            XmlNodeList actionList = root.SelectNodes("Action");
            foreach (XmlNode node in actionList)
            {
                ACTFileInfoX52.ActionDataInfo actionInfo = new ACTFileInfoX52.ActionDataInfo();
                actionInfo.mName = node.Attributes["Name"].Value;
                actionInfo.mPath = node.Attributes["Path"].Value;
                if (actionInfo.mName.ToLower().Contains("_root"))
                {
                    mRootMotionInfo = actionInfo;
                }
                else
                {
                    mActionDataInfo = actionInfo;
                }
            }
            XmlNodeList xmlNodeList = root.SelectNodes("ExclusiveRootBone");
            if (xmlNodeList.Count == 0)
                return;
            int num = 0;
            this.mExculsiveNames = new string[xmlNodeList.Count];
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                this.mExculsiveNames[num] = xmlNode.Attributes["Name"].Value;
                ++num;
            }
        }

        public class ActionDataInfo
        {
            public string mName;
            public string mPath;
            public ActionDataInfo()
            {
            }
        }
    }
}
