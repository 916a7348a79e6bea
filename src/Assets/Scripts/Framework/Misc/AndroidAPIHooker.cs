/*
 * Sends each native call to the static method of that name on one Android Java class, chosen when
 * the hooker is made, passing the arguments as given.
 */
using UnityEngine;

namespace x52mobile
{
    // 通过 AndroidJavaClass 调用 Android 端的静态方法
    public class AndroidAPIHooker : NativeAPIHooker
    {
        protected AndroidJavaClass mNativeClass;

        public AndroidAPIHooker(string class_name)
        {
            mNativeClass = new AndroidJavaClass(class_name);
        }

        public override void CallMethod(string method_name, object[] _params)
        {
            mNativeClass.CallStatic(method_name, _params);
        }
    }
}
