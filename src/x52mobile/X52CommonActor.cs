/*
 * Wraps one spawned figure GameObject and the mid actor built on it. Initialize records the name,
 * gender and pet flag, spawns the figure, and creates the mid actor on it with an X52 avatar and
 * an X52 role action player. Release destroys the figure and releases the mid actor. SetActive and
 * IsActive need a live figure, so call them only between Initialize and Release.
 */
using UnityEngine;
using IxteTra;

namespace x52mobile
{
    public class X52CommonActor : ISceneObj, IX52Actor
    {
        protected string mName = string.Empty;
        protected EActorGender mGender = EActorGender.EACTOR_GENDER_END;
        protected bool mIsPet = false;

        protected GameObject mFigInstance = null;
        protected IMidActor mMidActor = null;

        public X52CommonActor()
        {
        }

        public virtual void Initialize(string name, EActorGender gender, bool isPet)
        {
            mGender = gender;
            mName = name;
            mIsPet = isPet;

            mFigInstance = X52ActorFigMng.SpawnFigInstance(mName, gender, mIsPet);

            mMidActor = IxteTra.MidLayerTools.newActor(mFigInstance);
            mMidActor.InitAvatar(AvatarType.AvatarX52);
            mMidActor.InitActionPlayer(ActionType.ActionX52Role);
        }

        /// <summary>
        /// Both references are nulled, so a second call does nothing and IsAvaliable then returns
        /// false.
        /// </summary>
        public void Release(bool isReleaseRes)
        {
            if (mFigInstance != null)
            {
                UnityEngine.GameObject.Destroy(mFigInstance);
                mFigInstance = null;
            }
            if (mMidActor != null)
            {
                mMidActor.Release();
                mMidActor = null;
            }
        }

        public EActorGender GetGender()
        {
            return mGender;
        }

        public bool IsPet()
        {
            return mIsPet;
        }

        public string GetName()
        {
            return mName;
        }

        public Transform GetTransform()
        {
            // Returns null instead of failing when there is no figure.
            return mFigInstance == null ? null : mFigInstance.transform;
        }

        public void SetActive(bool active)
        {
            mFigInstance.SetActive(active);
        }

        public IMidActor GetMidActor()
        {
            return mMidActor;
        }

        public bool IsActive()
        {
            return mFigInstance.activeInHierarchy;
        }

        /// <summary>
        /// True from Initialize until Release.
        /// </summary>
        public bool IsAvaliable() 
        {
            return mFigInstance != null;
        }
    }
}
