// Stand-in for Unity's legacy animation (host engine, not rebuilt): Animation, AnimationState, AnimationClip. Nothing is sampled and time does not advance by itself.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
        ClampForever = 8
    }

    public enum PlayMode
    {
        StopSameLayer = 0
    }

    public enum AnimationBlendMode
    {
        Blend = 0,
        Additive = 1
    }

    public sealed class AnimationClip : Object
    {
        public AnimationClip()
        {
        }

        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationState
    {
        internal readonly List<Transform> m_Mixing = new List<Transform>();

        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
            speed = 1f;
            blendMode = AnimationBlendMode.Blend;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; }
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }

        public void AddMixingTransform(Transform mix)
        {
            AddMixingTransform(mix, true);
        }

        /// <summary>
        /// recursive is ignored and the transform is only recorded. In Unity, passing false limits
        /// the mixing to that transform alone, without its children.
        /// </summary>
        public void AddMixingTransform(Transform mix, bool recursive)
        {
            m_Mixing.Add(mix);
        }

        public void RemoveMixingTransform(Transform mix)
        {
            m_Mixing.Remove(mix);
        }
    }

    public sealed class Animation : Behaviour
    {
        List<AnimationState> m_States = new List<AnimationState>();

        public Animation()
        {
            playAutomatically = true;
        }

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; }
        public WrapMode wrapMode { get; set; }

        public bool isPlaying
        {
            get { return m_States.Exists(s => s.enabled); }
        }

        public AnimationState this[string name]
        {
            get { return m_States.Find(s => s.name == name); }
        }

        // Under another name the state gets its own copy of the clip, named so, as in Unity.
        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            if (clip != null && clip.name != newName)
            {
                clip = (AnimationClip)Instantiate(clip);
                clip.name = newName;
            }
            AnimationState s = new AnimationState(clip, newName);
            s.wrapMode = clip != null && clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode;
            m_States.Add(s);
        }

        public void RemoveClip(string clipName)
        {
            m_States.RemoveAll(s => s.name == clipName);
        }

        public void RemoveClip(AnimationClip clip)
        {
            m_States.RemoveAll(s => s.clip == clip);
        }

        public bool IsPlaying(string name)
        {
            AnimationState s = this[name];
            return s != null && s.enabled;
        }

        // The default clip.
        public bool Play()
        {
            if (clip == null)
            {
                return false;
            }
            AnimationState s = m_States.Find(st => st.clip == clip);
            if (s == null)
            {
                AddClip(clip, clip.name);
                s = this[clip.name];
            }
            return Play(s.name, PlayMode.StopSameLayer);
        }

        public bool Play(string animation)
        {
            return Play(animation, PlayMode.StopSameLayer);
        }

        // Starts the state at once (without rewinding it) and stops the others of its layer.
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
                return false;
            }
            foreach (AnimationState o in m_States)
            {
                if (o != s && o.layer == s.layer && o.enabled)
                {
                    o.enabled = false;
                    o.time = 0f;
                }
            }
            s.enabled = true;
            s.weight = 1f;
            return true;
        }

        public void CrossFade(string animation)
        {
            CrossFade(animation, 0.3f, PlayMode.StopSameLayer);
        }

        public void CrossFade(string animation, float fadeLength)
        {
            CrossFade(animation, fadeLength, PlayMode.StopSameLayer);
        }

        // Nothing advances: the fade is taken as done, the others of the layer are faded out.
        public void CrossFade(string animation, float fadeLength, PlayMode mode)
        {
            AnimationState s = this[animation];
            if (s == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return;
            }
            foreach (AnimationState o in m_States)
            {
                if (o != s && o.layer == s.layer)
                {
                    o.enabled = false;
                    o.weight = 0f;
                }
            }
            s.enabled = true;
            s.weight = 1f;
        }

        public void Stop()
        {
            foreach (AnimationState s in m_States)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        /// <summary>
        /// Does nothing in this stub, whereas Unity's Sample applies the current state of the
        /// enabled animations to the animated objects at once.
        /// </summary>
        public void Sample()
        {
        }

        internal override void CopyFrom(Component src, Dictionary<Object, Object> map)
        {
            Animation a = (Animation)src;
            m_Enabled = a.m_Enabled;
            clip = a.clip;
            playAutomatically = a.playAutomatically;
            wrapMode = a.wrapMode;
            m_States = new List<AnimationState>();
            foreach (AnimationState s in a.m_States)
            {
                AnimationState c = new AnimationState(s.clip, s.name);
                c.enabled = s.enabled;
                c.time = s.time;
                c.speed = s.speed;
                c.weight = s.weight;
                c.layer = s.layer;
                c.wrapMode = s.wrapMode;
                c.blendMode = s.blendMode;
                foreach (Transform t in s.m_Mixing)
                {
                    c.m_Mixing.Add((Transform)CopyValue(t, map));
                }
                m_States.Add(c);
            }
        }
    }
}
