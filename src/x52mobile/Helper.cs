using System;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
    public static class Helper //tools class.
    {
        //SEX-GENDER转换
        public static ResSex GenderToSex(EActorGender gender) //性别转换
        {
            // Any gender other than Female maps to MALE.
            return gender == EActorGender.Female ? ResSex.FEMALE : ResSex.MALE;
        }
        public static EActorGender IsMaleToGender(bool b) //convert type bool to type EactorGender
        {
            return b ? EActorGender.Male : EActorGender.Female;
        }
        public static ResSex IsMaleToResSex(bool b) //convert type bool to type ResSex
        {
            return b ? ResSex.MALE : ResSex.FEMALE;
        }
        /// <summary>
        /// Any string other than "true", ignoring case, maps to Female; a null string throws.
        /// </summary>
        public static EActorGender IsMaleToGender(string b) //convert type string to type EactorGender
        {
            if (b.ToLower() == "true")
			{
				return EActorGender.Male;
			}
			return EActorGender.Female;
        }
		/// <summary>
		/// Only "true", ignoring case, yields true; "1", "yes" or any other text yields false.
		/// </summary>
		public static bool StrToBool(string s)
		{	
			if(s.ToLower() == "true")
			{
				return true;
			}
			return false;
		}
    }
}
