/*
 * Turns one-finger drags and two-finger pinches reported by FingerGestures into camera motion
 * inside a fixed box of world coordinates. OnEnable subscribes six handlers and OnDisable removes
 * the same six, so the two lists must stay in step. A pinch moves the camera along its forward
 * axis. A one-finger drag can raise or lower the camera along its up axis, and can also send a
 * "RotateActor" message to the components on this GameObject. PinchEndHandle and LateUpdate share
 * mPinchEndStamp, which blocks drags for a few frames after a pinch ends, and Start places the
 * camera once relative to CameraTarget.
 */
using UnityEngine;

namespace x52mobile
{
    public class MainCameraController : MonoBehaviour
    {

        /// <summary>
        /// Scales the vertical drag distance, times the frame time, into world units along the
        /// camera's up axis.
        /// </summary>
        public float RaiseSpeed = 0.04f;

        /// <summary>
        /// Scales the horizontal drag distance, times the frame time, into the value sent with the
        /// "RotateActor" message.
        /// </summary>
        public float RotateSpeed = 0.15f;

        public Transform CurrentCamera;

        /// <summary>
        /// Minimum movement in pixels per event, tested on each axis separately, before a drag
        /// raises the camera or rotates anything.
        /// </summary>
        public float MoveThreshold = 4;

        public Transform CameraTarget;

        /// <summary>
        /// Distance from CameraTarget toward -z that UpdateCamera uses.
        /// </summary>
        private float mCameraDistanceLimit = 4.0f;

        private Vector3 mSlideOffSet = Vector3.zero;

        #region Limit Value

        /// <summary>
        /// IsCameraInArea requires y strictly between mCameraButtom and mCameraTop, and z strictly
        /// between mCameraFar and mCameraNear.
        /// </summary>
        private float mCameraTop = 3.0f;
        /// <summary>
        /// Never assigned here, so it keeps the default 0 and the camera's y must stay above 0.
        /// </summary>
        private float mCameraButtom;
        private float mCameraNear = -3.0f;
        private float mCameraFar = -7.0f;
        #endregion

        #region member parameter

        /// <summary>
        /// Frames left during which drags are ignored after a pinch ends; PinchEndHandle sets it to
        /// 5 and LateUpdate counts it down.
        /// </summary>
        private int mPinchEndStamp = 0;

        /// <summary>
        /// Finger spacing at the previous pinch event, compared with the current spacing to choose
        /// the zoom direction.
        /// </summary>
        private float mLastFingerDistance = 0;

        /// <summary>
        /// Last position per finger index, the reference point for the next drag delta.
        /// </summary>
        private Vector2[] mLastFingerPos = new Vector2[] { Vector2.zero, Vector2.zero };//上一次手指的位置

        private Vector2 mLastFirstFingerPos = Vector2.zero;//上一次手指的位置

        protected Vector2 finger0Vec = new Vector2();

        private Vector2 finger1Vec;

        /// <summary>
        /// While true, drags do not send the rotate message; the only write here is FingerUpHandle
        /// setting it false.
        /// </summary>
        private bool mIsSliding;


        #endregion

        #region Register

        private void OnEnable()
        {

            FingerGestures.OnPinchMove += PinchHandle;
            FingerGestures.OnPinchBegin += PinchStartHandle;
            FingerGestures.OnFingerMove += FingerDragMovehandle;
            FingerGestures.OnPinchEnd += PinchEndHandle;            
            FingerGestures.OnFingerMoveBegin += FingerDragMoveStartHandle;
            FingerGestures.OnFingerUp += FingerUpHandle;           
        }

        public void FingerUpHandle(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
        {
            // Only the release of the second finger clears the sliding flag.
            if (fingerIndex == 1)
            {
                mIsSliding = false;
            }
        }

        /// <summary>
        /// Records where a drag began, so the first FingerDragMovehandle delta is measured from
        /// that point; indexes other than 0 and 1 are ignored.
        /// </summary>
        public void FingerDragMoveStartHandle(int fingerIndex, Vector2 fingerPos)
        {
            if (fingerIndex == 0)
            {
                mLastFingerPos[0] = fingerPos;
            }
            else if (fingerIndex == 1)
            {
                mLastFingerPos[1] = fingerPos;
            }
        }


        private void OnDisable()
        {
            FingerGestures.OnPinchMove -= PinchHandle;
            FingerGestures.OnPinchBegin -= PinchStartHandle;
            FingerGestures.OnFingerMove -= FingerDragMovehandle;
            FingerGestures.OnPinchEnd -= PinchEndHandle;
            FingerGestures.OnFingerMoveBegin -= FingerDragMoveStartHandle;
            FingerGestures.OnFingerUp -= FingerUpHandle;
        }
        #endregion        

        #region Pinch

        /// <summary>
        /// Seeds the spacing, so the first PinchHandle compares against the start of this pinch and
        /// not against a value left by an earlier one.
        /// </summary>
        public void PinchStartHandle(Vector2 fingerPos1, Vector2 fingerPos2)
        {
            mLastFingerDistance = (fingerPos1 - fingerPos2).magnitude;
        }

        /// <summary>
        /// 根据两个手指之间距离的变化缩放镜头
        /// </summary>
        /// <param name="fingerPos1"></param>
        /// <param name="fingerPos2"></param>
        /// <param name="delta"></param>
        public void PinchHandle(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
        {
            float fCurrentFingerDistance = (fingerPos1 - fingerPos2).magnitude;

            //与上次距离相差过大就会出错，手机会误认为把它识别为Pinch结束
            //只好做出补丁设置一个缓冲距离，少于它的都会认为是未结束，继续缩放
            float sPinch = 0.0f;
            // Changes within ±2 pixels leave sPinch at 0, so small jitter does not zoom; a larger
            // change always steps a fixed 0.2 units, whatever its size. Example: spacing going
            // from 100 to 105 gives +5, which moves the camera 0.2 units forward.
            if (fCurrentFingerDistance - mLastFingerDistance > 2)
            {
                sPinch = 0.2f;
            }
            else if (fCurrentFingerDistance - mLastFingerDistance < -2)
            {
                sPinch = -0.2f;
            }

            if (sPinch != 0.0f)
            {
                //进行伸缩移动,将相机所面对方向向量(CurrentCamera.forward)做sPinch倍的伸缩变换后和CurrentCamera.position相加
                Vector3 vtmppos = CurrentCamera.position + CurrentCamera.forward * sPinch;
                // A step that would leave the box is dropped whole, not clamped to the edge.
                if (IsCameraInArea(vtmppos))
                {
                    CurrentCamera.position = vtmppos;
                }
            }

            // Updated even when no step was taken, so the ±2 test compares consecutive events, not
            // the change since the last step.
            mLastFingerDistance = fCurrentFingerDistance;
        }

        /// <summary>
        /// PinchEnd
        /// </summary>
        /// <param name="fingerPos1"></param>
        /// <param name="fingerPos2"></param>
        public void PinchEndHandle(Vector2 fingerPos1, Vector2 fingerPos2)
        {
            // Starts the countdown that LateUpdate decrements; about five frames later drags are
            // accepted again.
            mPinchEndStamp = 5;
        }
        #endregion

        #region Drag
        /// <summary>
        /// 拖动,增加一个当开始Pinch缩放的时候还能受到PinchDrag拖动的消息的问题
        /// </summary>
        /// <param name="fingerIndex"></param>
        /// <param name="fingerPos"></param>
        public void FingerDragMovehandle(int fingerIndex, Vector2 fingerPos)
        {
            FingerGestures.IFingerList touches = FingerGestures.Touches;
            if (touches == null)
                return;

            // Only single-touch moves count, so the fingers of a pinch never drive rotation or
            // raising.
            if (touches.Count != 1)
                return;
            if (mPinchEndStamp != 0)
                return;

            // mLastFingerPos[0] is refreshed only when a move gets this far, so after skipped
            // moves the next delta spans from the last accepted position.
            if (fingerIndex == 0) //fingerIndex=0表示为第一个手指
            {
                Vector2 deltaMovement = Vector2.zero;
                deltaMovement = fingerPos - mLastFingerPos[0];
                // Negated so that the result runs opposite to the finger's motion.
                deltaMovement *= -1f;

                if (Mathf.Abs(deltaMovement.x) > MoveThreshold)
                {
                    // Example: the finger moves 10 px right, so deltaMovement.x is -10, which
                    // passes the threshold of 4 and sends -10 × 0.15 × Time.deltaTime.
                    float sRoatePlayer = deltaMovement.x * RotateSpeed * Time.deltaTime;

                    //发送旋转角色消息
                    if (!mIsSliding)
                        this.SendMessage("RotateActor", sRoatePlayer);
                }

                // The two axes are tested independently, so a diagonal drag can both rotate and
                // raise in one event.
                if (Mathf.Abs(deltaMovement.y) > MoveThreshold)
                {
                    Vector3 vOffsetRaise = CurrentCamera.up * deltaMovement.y * RaiseSpeed * Time.deltaTime;
                    Vector3 vNewCameraPos = CurrentCamera.position + vOffsetRaise;
                    if (IsCameraInArea(vNewCameraPos))
                    {
                        CurrentCamera.position = vNewCameraPos;
                    }
                }

                finger0Vec = fingerPos - mLastFingerPos[0];//保存手指0的轨迹向量，平移的时候用到，使平移与手指方向保持一致，无论角度和象限如何

                mLastFingerPos[0] = fingerPos;
            }


        }

        /// <summary>
        /// 判断当前镜头是否在规定的范围
        /// </summary>
        /// <param name="vdst"></param>
        /// <returns></returns>
        bool IsCameraInArea(Vector3 vdst)
        {
            // The comparisons are strict, so a position exactly on a bound counts as outside.
            if (vdst.y > mCameraButtom && vdst.y < mCameraTop && vdst.z < mCameraNear && vdst.z > mCameraFar)
                return true;

            return false;
        }
        #endregion


        void Start()
        {
            // Rotation is frozen only when the target carries a rigidbody.
            if (CameraTarget && CameraTarget.gameObject.rigidbody)
                CameraTarget.gameObject.rigidbody.freezeRotation = true;

            UpdateCamera();
        }

        void UpdateCamera()
        {
            // With no CameraTarget the camera keeps its placement in the scene.
            if (CameraTarget) //通过计算设置相机的值
            {
                Quaternion rotation = Quaternion.Euler(0, 0, 0); //返回一个以指定的角度转动的四元数

                // With zero rotation this is the target position moved 4 units toward -z, and the
                // next line lifts it by 1.5. Example: a target at the origin gives (0, 1.5, -4),
                // inside the y 0 to 3 and z -7 to -3 box.
                Vector3 pos = rotation * new Vector3(0.0f, 0.0f, -mCameraDistanceLimit) + CameraTarget.position + mSlideOffSet;

                CurrentCamera.rotation = rotation;
                CurrentCamera.position = pos + new Vector3(0, 1.5f, 0);
            }
        }


        /// <summary>
        /// 在Update之后做一些更新任务
        /// </summary>
        void LateUpdate()
        {
            // Decrements and clamps at 0 every frame, so the counter rests at 0 once drained.
            mPinchEndStamp--;
            if (mPinchEndStamp < 0) //为了统一使用，将mPinchEndStamp限制在正数
                mPinchEndStamp = 0;
        }

        public void ResetCamera()
        {
            // Only the field is reset; UpdateCamera, which reads it, is called from Start.
            mCameraDistanceLimit = 4.0f;
        }
    }
}
