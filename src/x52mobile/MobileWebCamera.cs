/*
 * Hands out one WebCamTexture per camera device, picked by index, creating each one when first
 * asked for and caching it in an array sized from the device count. Asking for a camera first
 * stops every playing texture, so only the requested one is left running. ReleaseWebCameraTexture
 * stops and destroys them all and clears the array, so the next request starts again.
 */
using UnityEngine;

namespace x52mobile
{
    // 手机摄像头：按序号取得摄像头图像
    public class MobileWebCamera : MonoBehaviour
    {
        protected WebCamTexture[] mWebCameraTextures = null;

        public int CameraNum
        {
            get { return WebCamTexture.devices.Length; }
        }

        public WebCamTexture GetWebCameraTexture(int index)
        {
            if (index < 0 || index >= CameraNum)
            {
                // An out-of-range index gives null, and so does any index when there is no device.
                return null;
            }
            if (mWebCameraTextures == null)
            {
                mWebCameraTextures = new WebCamTexture[CameraNum];
            }
            // Stops every other camera before Play. Asking for the same index twice stops it and
            // then restarts it.
            StopWebCameraTexture();
            if (mWebCameraTextures[index] == null)
            {
                mWebCameraTextures[index] = new WebCamTexture(WebCamTexture.devices[index].name);
            }
            mWebCameraTextures[index].Play();
            return mWebCameraTextures[index];
        }

        public void StopWebCameraTexture()
        {
            if (mWebCameraTextures == null)
            {
                return;
            }
            foreach (WebCamTexture tex in mWebCameraTextures)
            {
                if (tex != null && tex.isPlaying)
                {
                    tex.Stop();
                }
            }
        }

        public void ReleaseWebCameraTexture()
        {
            StopWebCameraTexture();
            if (mWebCameraTextures == null)
            {
                return;
            }
            foreach (WebCamTexture tex in mWebCameraTextures)
            {
                if (tex != null)
                {
                    Destroy(tex);
                }
            }
            mWebCameraTextures = null;
        }
    }
}
