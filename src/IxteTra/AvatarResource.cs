/*
 * Reads an action description XML into the name and path of an action clip and of its root motion
 * clip, plus a list of exclusive root bone names. ResType keeps Type handles for the two resource
 * base classes.
 */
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
                // If the Name or Path attribute is missing, the indexer returns null and the Value
                // read throws.
                actionInfo.mName = node.Attributes["Name"].Value;
                actionInfo.mPath = node.Attributes["Path"].Value;
                // An Action whose Name contains _root, in any letter case, is the root motion
                // entry; when several Action nodes fall into the same group, the last one wins.
                if (actionInfo.mName.ToLower().Contains("_root"))
                {
                    mRootMotionInfo = actionInfo;
                }
                else
                {
                    mActionDataInfo = actionInfo;
                }
            }
            XmlNodeList exclusiveList = root.SelectNodes("ExclusiveRootBone");
            // With no ExclusiveRootBone nodes, mExculsiveNames stays null rather than empty.
            if (exclusiveList.Count == 0)
                return;
            int index = 0;
            this.mExculsiveNames = new string[exclusiveList.Count];
            foreach (XmlNode exclusiveNode in exclusiveList)
            {
                this.mExculsiveNames[index] = exclusiveNode.Attributes["Name"].Value;
                ++index;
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
