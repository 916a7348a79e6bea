/*
 * Tracks a channel's clip names in order, remembering the newest one as Tail and handing out a
 * rotating number for new names.
 */
using System.Collections.Generic;

namespace IxteTra
{
    public class ChannelActionNameQueue
    {
        protected string mTail;
        protected int mStamp = -1;
        protected Queue<string> mQueue = new Queue<string>(2);

        public void Enqueue(string state)
        {
            mQueue.Enqueue(state);
            mTail = state;
        }

        public string Dequeue()
        {
            string ret = mQueue.Dequeue();
            // Tail stays on the newest name while older ones are removed; it becomes null only
            // when the queue empties.
            if (mQueue.Count == 0)
                mTail = null;
            return ret;
        }

        public void Clear()
        {
            mQueue.Clear();
            mTail = null;
            mStamp = -1;
        }

        public string Head
        {
            get
            {
                return mQueue.Count ==0? null: mQueue.Peek();
            }
        }

        public string Tail
        {
            get
            {
                return mTail;
            }
        }
        public int Count
        {
            get
            {
                return mQueue.Count;
            }
        }
        public int Stamp
        {
            get
            {
                // Reading Stamp advances it, cycling 0, 1, 2, 0 … from a cleared queue: at 2 it is
                // reset to -1 and then incremented.
                if(mStamp > 1)
                    mStamp = -1;
                return ++mStamp;
            }
        }
    }
}
