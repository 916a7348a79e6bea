/*
 * Swaps between two actors by sliding one off screen and bringing the other to a fixed shown spot.
 * Initialize derives three world positions from the camera: the shown spot, and hide spots one
 * screen width to its left and right. A finger drag moves the current actor along x. On release,
 * or on a ChangeNextActor command, actors are queued for automatic movement, and Update steps the
 * head of each queue toward its target every frame. While any queue is non-empty, drags and
 * releases are ignored and commands wait in mCmdQueue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace x52mobile
{
    public class ChangeActorMng : MonoBehaviour
    {
        public Camera CurrentCamera = null;
        public GameObject ActorLeft = null;
        public GameObject ActorRight = null;
        /// <summary>
        /// Multiplies the world x displacement of a drag before it is applied, together with
        /// Time.deltaTime.
        /// </summary>
        public float MoveRate = 1.0f;
        /// <summary>
        /// Distance in world units per second that an auto-moving actor covers, since it is
        /// multiplied by Time.deltaTime.
        /// </summary>
        public float AutoMoveSpeed = 0.1f;
        /// <summary>
        /// Fractions of screen width and height that place the shown spot, applied in Initialize.
        /// </summary>
        public float LocationForScreenX = 0.4905527f;
        public float LocationForScreenY = 0.4493409f;

        protected const string CMD_CHANGE_SEX_TOL = "ChangeActorSexToLeft";
        protected const string CMD_CHANGE_SEX_TOR = "ChangeActorSexToRight";
        /// <summary>
        /// Actor that owns the shown spot; drags move it, and releases and commands decide from it
        /// which way to swap.
        /// </summary>
        protected GameObject mCurrentObj = null;
        /// <summary>
        /// Counts move events since the finger went down, so the first move measures from the down
        /// position and later ones from the previous move.
        /// </summary>
        protected int mMoveCounter = 0;
        protected Queue<GameObject> mActorQueue = new Queue<GameObject>();

        /// <summary>
        /// Actors gliding to the shown spot; only this queue reports arrival through
        /// MoveGameObjectDone.
        /// </summary>
        protected Queue<GameObject> mMoveToOnShowQueue = new Queue<GameObject>();
        /// <summary>
        /// Actors gliding off to the left or right hide spot.
        /// </summary>
        protected Queue<GameObject> mMoveToLHideQueue = new Queue<GameObject>();
        protected Queue<GameObject> mMoveToRHideQueue = new Queue<GameObject>();

        protected Vector3 mOnShowLoc = Vector3.zero;
        protected Vector3 mOnHideLocL = Vector3.zero;
        protected Vector3 mOnHideLocR = Vector3.zero;
        /// <summary>
        /// Distance from the camera passed as z to ScreenToWorldPoint, so every derived position
        /// lies at this depth.
        /// </summary>
        protected float mLocUnit = 4.2f;
        /// <summary>
        /// World points at 25% and 75% of screen width; a released actor past them is swapped out
        /// instead of snapping back.
        /// </summary>
        protected Vector3 mHitPointLft = Vector3.zero;
        protected Vector3 mHitPointRit = Vector3.zero;


        /// <summary>
        /// int.MinValue means no finger is tracked; otherwise only this finger drives drags.
        /// </summary>
        protected int mDownFingerIndex = int.MinValue;
        protected Vector2 mDownFingerPos = Vector2.zero;

        protected Ray[] mFingerDownRay = new Ray[10];
        protected Queue<string> mCmdQueue = new Queue<string>();


        /// <summary>
        /// Per-finger screen positions indexed by finger index; SetFingerPos skips indices of ten
        /// or more.
        /// </summary>
        protected Vector2[] mFingerDownPos = new Vector2[]{
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
        };

        protected Vector2[] mFingerMovePos = new Vector2[]{
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
            Vector2.zero,
        };

        /// <summary>
        /// Must run after CurrentCamera, ActorLeft and ActorRight are assigned. It shows ActorLeft
        /// and parks ActorRight at the right hide spot.
        /// </summary>
        public void Initialize()
        {
            mCurrentObj = ActorLeft;

            float x = Screen.width * LocationForScreenX;
            float y = Screen.height * LocationForScreenY;
            mOnShowLoc = this.CurrentCamera.ScreenToWorldPoint(new Vector3(x, y, mLocUnit));
            float lfx = Screen.width * 0.25f;
            float rtx = Screen.width * 0.75f;

            mHitPointLft = this.CurrentCamera.ScreenToWorldPoint(new Vector3(lfx, y, mLocUnit));
            mHitPointRit = this.CurrentCamera.ScreenToWorldPoint(new Vector3(rtx, y, mLocUnit));
            Vector3 screen_l_start = this.CurrentCamera.ScreenToWorldPoint(new Vector3(0, y, mLocUnit));
            Vector3 screen_r_end = this.CurrentCamera.ScreenToWorldPoint(new Vector3(Screen.width, y, mLocUnit));

            // World width of the screen at mLocUnit depth; for a screen spanning x from -2 to 2
            // this is 4, so the hide spots sit at shown x minus 4 and plus 4.
            float offset = screen_r_end.x - screen_l_start.x;

            mOnHideLocL = new Vector3(mOnShowLoc.x - offset, mOnShowLoc.y, mOnShowLoc.z);
            mOnHideLocR = new Vector3(mOnShowLoc.x + offset, mOnShowLoc.y, mOnShowLoc.z);

            ActorLeft.transform.position = mOnShowLoc;
            ActorRight.transform.position = mOnHideLocR;
            mDownFingerIndex = int.MinValue;
            mCmdQueue.Clear();
        }

        /// <summary>
        /// After this, ChangeNextActor returns early and the finger handlers do nothing, because
        /// mCurrentObj is null.
        /// </summary>
        public void Release()
        {
            ActorLeft = null;
            ActorRight = null;
            mCurrentObj = null;
            mMoveToLHideQueue.Clear();
            mMoveToRHideQueue.Clear();
            mMoveToOnShowQueue.Clear();
            mDownFingerIndex = int.MinValue;
            mCmdQueue.Clear();
        }

        /// <summary>
        /// CMD_CHANGE_SEX_TOL hides ActorLeft to the left and brings ActorRight in;
        /// CMD_CHANGE_SEX_TOR does the mirror. Any other string, or a command that does not match
        /// the current actor, has no effect.
        /// </summary>
        public void ChangeNextActor(string s)
        {
            if (mCurrentObj == null
                || ActorLeft == null
                || ActorRight == null)
            {
                return;
            }

            // A request during motion is deferred; ProcessCmd replays it one per frame and
            // re-queues it until all three queues are empty.
            if (IsObjectAutoMoving())
            {
                mCmdQueue.Enqueue(s);
                return;
            }

            if (mCurrentObj.Equals(ActorLeft) && s == CMD_CHANGE_SEX_TOL)
            {
                mMoveToLHideQueue.Enqueue(ActorLeft);
                mCurrentObj = ActorRight;
                mMoveToOnShowQueue.Enqueue(mCurrentObj);
            }
            else if (mCurrentObj.Equals(ActorRight) && s == CMD_CHANGE_SEX_TOR)
            {
                mMoveToRHideQueue.Enqueue(ActorRight);
                mCurrentObj = ActorLeft;
                mMoveToOnShowQueue.Enqueue(mCurrentObj);
            }
        }


        private void Start()
        {
        }

        private void OnEnable()
        {
            FingerGestures.OnFingerDown += new FingerGestures.FingerDownEventHandler(FingerGestures_OnFingerDown);
            FingerGestures.OnFingerUp += new FingerGestures.FingerUpEventHandler(FingerGestures_OnFingerUp);
            FingerGestures.OnFingerMoveBegin += new FingerGestures.FingerMoveEventHandler(FingerGestures_OnFingerMoveBegin);
            FingerGestures.OnFingerMove += new FingerGestures.FingerMoveEventHandler(FingerGestures_OnFingerMove);
            FingerGestures.OnFingerMoveEnd += new FingerGestures.FingerMoveEventHandler(FingerGestures_OnFingerMoveEnd);
        }

        private void OnDisable()
        {
            FingerGestures.OnFingerDown -= new FingerGestures.FingerDownEventHandler(FingerGestures_OnFingerDown);
            FingerGestures.OnFingerUp -= new FingerGestures.FingerUpEventHandler(FingerGestures_OnFingerUp);
            FingerGestures.OnFingerMoveBegin -= new FingerGestures.FingerMoveEventHandler(FingerGestures_OnFingerMoveBegin);
            FingerGestures.OnFingerMove -= new FingerGestures.FingerMoveEventHandler(FingerGestures_OnFingerMove);
            FingerGestures.OnFingerMoveEnd -= new FingerGestures.FingerMoveEventHandler(FingerGestures_OnFingerMoveEnd);
        }


        /// <summary>
        /// Commands run before the movement steps, so a swap that a command starts begins moving in
        /// the same frame.
        /// </summary>
        private void Update()
        {
            ProcessCmd();
            MoveGameObjectsToLocation(mMoveToOnShowQueue, mOnShowLoc, AutoMoveSpeed, true);
            MoveGameObjectsToLocation(mMoveToLHideQueue, mOnHideLocL, AutoMoveSpeed, false);
            MoveGameObjectsToLocation(mMoveToRHideQueue, mOnHideLocR, AutoMoveSpeed, false);
        }

        /// <summary>
        /// Moves only the head of the queue, so queued actors travel one after another. With speed
        /// 0.1 and deltaTime 0.02, each frame covers 0.002 units, and the actor snaps to location
        /// once the remaining distance is no larger than that.
        /// </summary>
        private void MoveGameObjectsToLocation(Queue<GameObject> queue, Vector3 location, float speed, bool report_onend)
        {
            if (queue.Count == 0)
            {
                return;
            }

            GameObject obj = queue.Peek();
            Vector3 dir = location - obj.transform.position;

            float dist = dir.magnitude;

            float currentdist = speed * Time.deltaTime;

            if (dist <= currentdist)
            {
                obj.transform.position = location;
                queue.Dequeue();
                if (report_onend)
                {
                    // Unity SendMessage delivers this to components on the same GameObject,
                    // carrying the actor that arrived.
                    this.SendMessage("MoveGameObjectDone", obj);
                }
            }
            else
            {
                Vector3 unitDir = dir;
                unitDir.Normalize();
                Vector3 step = unitDir * currentdist;
                obj.transform.position = obj.transform.position + step;
            }
        }


        /// <summary>
        /// Only the x component of the world displacement is used; y and z of the actor stay fixed.
        /// </summary>
        private void CatchFingerMoveDist(Vector3 o)
        {
            if (IsObjectAutoMoving() || mCurrentObj == null)
            {
                return;
            }

            MoveGameObjectXAxis(mCurrentObj.transform, o.x);
        }


        /// <summary>
        /// ray_pos is not read; the decision rests on the current actor's x. ActorLeft dragged left
        /// of the 25% point, or ActorRight dragged right of the 75% point, is sent to its hide spot
        /// and the other actor becomes current. In every case the current actor is then queued to
        /// return to the shown spot.
        /// </summary>
        private void CatchFingerUp(Vector3 ray_pos)
        {
            if (IsObjectAutoMoving() || mCurrentObj == null)
            {
                return;
            }

            if (mCurrentObj.Equals(ActorLeft))
            {
                if (ActorLeft.transform.position.x < mHitPointLft.x)
                {
                    mMoveToLHideQueue.Enqueue(ActorLeft);
                    mCurrentObj = ActorRight;
                }

                mMoveToOnShowQueue.Enqueue(mCurrentObj);

            }
            else if (mCurrentObj.Equals(ActorRight))
            {
                if (ActorRight.transform.position.x > mHitPointRit.x)
                {
                    mMoveToRHideQueue.Enqueue(ActorRight);
                    mCurrentObj = ActorLeft;
                }

                mMoveToOnShowQueue.Enqueue(mCurrentObj);
            }
        }


        private void MoveGameObjectXAxis(Transform t, float _x)
        {
            // For a displacement x of 0.5, MoveRate 1 and deltaTime 0.02, the actor shifts 0.01
            // units.
            float dist_x = _x * MoveRate * Time.deltaTime;

            t.position = new Vector3(t.position.x + dist_x, t.position.y, t.position.z);
        }


        /// <summary>
        /// True while any of the three queues holds an actor, which blocks drags, releases and
        /// commands.
        /// </summary>
        private bool IsObjectAutoMoving()
        {
            if (mMoveToOnShowQueue.Count != 0
                || mMoveToLHideQueue.Count != 0
                || mMoveToRHideQueue.Count != 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Only the first finger down is tracked; later fingers are ignored until it is released.
        /// </summary>
        private void FingerGestures_OnFingerDown(int fingerIndex, Vector2 fingerPos)
        {
            if (mDownFingerIndex != int.MinValue)
            {
                return;
            }

            mDownFingerIndex = fingerIndex;
            mDownFingerPos = fingerPos;
            SetFingerPos(fingerIndex, mFingerDownPos, fingerPos);
            mFingerDownRay[fingerIndex] = this.CurrentCamera.ScreenPointToRay(new Vector3(fingerPos.x, fingerPos.y, 0));
            mMoveCounter = 0;
        }


        /// <summary>
        /// Intersects the ray with the plane y = 0 first, and with z = 0 only when that misses
        /// (Plane.Raycast fails when the ray is parallel or the hit is behind its origin). Returns
        /// false with outV zero when both miss.
        /// </summary>
        private bool RayCastWithScenePlane(Ray r, out Vector3 outV)
        {
            outV = Vector3.zero;

            Plane p0 = new Plane(new Vector3(0, 1, 0), new Vector3(0, 0, 0));
            Plane p1 = new Plane(new Vector3(0, 0, 1), new Vector3(0, 0, 0));

            float enter = 0.0f;

            if (p0.Raycast(r, out enter))
            {
                outV = r.GetPoint(enter);
                return true;
            }
            else if (p1.Raycast(r, out enter))
            {
                outV = r.GetPoint(enter);
                return true;
            }

            return false;
        }


        /// <summary>
        /// A release from a finger other than the tracked one is ignored; when no finger is
        /// tracked, the release is still handled.
        /// </summary>
        private void FingerGestures_OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
        {
            if (mDownFingerIndex != int.MinValue)
            {
                if (fingerIndex != mDownFingerIndex)
                {
                    return;
                }

                mDownFingerIndex = int.MinValue;
            }

            Ray ray = this.CurrentCamera.ScreenPointToRay(new Vector3(fingerPos.x, fingerPos.y, 0));
            Vector3 pos = Vector3.zero;

            if (RayCastWithScenePlane(ray, out pos))
            {
                CatchFingerUp(pos);
            }
        }


        private void FingerGestures_OnFingerMoveBegin(int fingerIndex, Vector2 fingerPos)
        {
        }

        private void FingerGestures_OnFingerMove(int fingerIndex, Vector2 fingerPos)
        {
            if (fingerIndex != mDownFingerIndex)
            {
                return;
            }

            mMoveCounter++;

            // Casts the current and the previous screen position onto the scene plane, so the drag
            // is measured in world units rather than pixels.
            Ray ray0 = this.CurrentCamera.ScreenPointToRay(new Vector3(fingerPos.x, fingerPos.y, 0));

            Vector2 screen_pos = mFingerDownPos[fingerIndex];
            if (mMoveCounter != 1)
            {
                screen_pos = mFingerMovePos[fingerIndex];
            }
            Ray ray1 = this.CurrentCamera.ScreenPointToRay(new Vector3(screen_pos.x, screen_pos.y, 0));

            Vector3 v0 = Vector3.zero;
            Vector3 v1 = Vector3.zero;

            if (RayCastWithScenePlane(ray0, out v0)
                && RayCastWithScenePlane(ray1, out v1))
            {
                Vector3 disp_v = v0 - v1;
                CatchFingerMoveDist(disp_v);
            }

            // Stored after use, so the next move measures from this position.
            SetFingerPos(fingerIndex, mFingerMovePos, fingerPos);
        }

        private void FingerGestures_OnFingerMoveEnd(int fingerIndex, Vector2 fingerPos)
        {
        }


        protected void SetFingerPos(int index, Vector2[] pcache, Vector2 pos)
        {
            if (index < pcache.Length)
            {
                pcache[index] = pos;
            }
        }


        /// <summary>
        /// Handles at most one command per frame.
        /// </summary>
        protected void ProcessCmd()
        {
            if (mCmdQueue.Count == 0)
            {
                return;
            }

            string cmd = mCmdQueue.Dequeue();

            switch (cmd)
            {
                case CMD_CHANGE_SEX_TOL:
                case CMD_CHANGE_SEX_TOR:
                    ChangeNextActor(cmd);
                    break;

                default:
                    break;
            }
        }
    }
}
