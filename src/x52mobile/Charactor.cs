/*
 * Groups a character's name, its actor decorator, its spawned GameObject and its default dress
 * list so they can be passed around and released together.
 */
using System.Collections.Generic;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
    public class Charactor
    {
        public string mName;
        public X52ActorDecorator actor;
        public GameObject FigInstance;
        public List<DefaultResInf> mDefaultDressInfo = null;

        public Charactor(string _name, X52ActorDecorator _actor, GameObject _go, List<DefaultResInf> _dress_infos)
        {
            mName = _name;
            actor = _actor;
            FigInstance = _go;
            mDefaultDressInfo = _dress_infos;
        }
        /// <summary>
        /// Releases the decorator and empties the dress list, but leaves FigInstance as it is.
        /// </summary>
        public void Release()
        {
            actor.Release();
            actor = null;
            mDefaultDressInfo.Clear();
        }
    }
}
