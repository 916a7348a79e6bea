/*
 * Declares the middle layer between scene code and assets. IMidActor owns an avatar, set up by
 * InitAvatar, and an action player, set up by InitActionPlayer. The avatar exposes body parts,
 * adornments and effect rings through small accessor interfaces, and the player plays animations
 * on indexed channels. IResourceLoader manages resident and on-demand bundles and reports progress
 * through events. IResourceParser builds a resource either from the Resources folder or from a
 * bundle.
 */
using UnityEngine;
using System;
using System.Collections;

namespace IxteTra
{
    /// <summary>
    /// Chosen when calling IMidActor.InitAvatar.
    /// </summary>
    public enum AvatarType
    {
       AvatarX52,
	   AvatarX52Editor,
    };
	
    /// <summary>
    /// Chosen when calling IMidActor.InitActionPlayer.
    /// </summary>
    public enum ActionType
    {
        ActionX52Role,
        ActionX52Pet,
    };
	
    /// <summary>
    /// How a channel behaves at the end of a clip; used by IActionChannel.SetAction and by the
    /// scene layer's SetActorAction.
    /// </summary>
    public enum ActionPlayType
    {
        EndToLastFrame,
        Loop,
        StopAfterLastFrame,
    };

    /// <summary>
    /// Slot keys for IAvatar.SetAdorment; with implicit numbering from 0, ACTOR_ADORNMENT_OVER
    /// equals 13, the count of real slots.
    /// </summary>
    public enum AdornmentType
    {
        LeftWrist,
        RightWrist,
        Tail,
        LeftHand,
        RightHand,
        Back,
        HeadGear,
        FaceGear,
        Earring,
        NeckLace,
        Bracelet,
        Anklets,
        ChestBadger,

        ACTOR_ADORNMENT_OVER,
    };


	/// <summary>
	/// Selects which category IAvatar.UnDress removes, or ALL for every category.
	/// </summary>
	public enum AvatarUnDressType
	{
		BodyPart,
		Adorment,
		SpeRing,
		ALL,
	};

    public enum ActionTransitionMode
    {
        None,
        CrossFade, // 普通的混合
        CrossFadeFixFoot,   // 混合动作的过程时间固定步子
    };

    public enum QUAD_MODE
    {
        BB_SIMPLE,
        BB_SINGLE, //For range mesh
        BB_AXIS,
        BB_DECAL, //For decal
    };

    public delegate void VoidEventHandler();    // 空回调

    public delegate void OneEventHandler<T>( T v );  // 单个回调

    public delegate void TwoEventHandler<T1, T2>(T1 v1, T2 v2);  // 两个回调

    /* 中间层基类 */
    public interface IMidLayerObj
    {
        /// <summary>
        /// Shared teardown for loaders and actors, which both inherit it.
        /// </summary>
        void Release();
    };

    /* Note: 资源加载器
	 * */
    public interface IResourceLoader : IMidLayerObj
    {
        /// <summary>
        /// Progress is reported through delegate types declared in ResourceMngTools.
        /// </summary>
        event ResourceMngTools.BundleLoadingCallback OnBundleLoading;
        event ResourceMngTools.ResourceLoadingCallback OnResourceLoading;
        event ResourceMngTools.ResourceLoadedCallback OnResourceLoaded;

        /* 添加常驻bundle，比如各种共享的贴图 */
        void AddGlobalBundle(string Bundle);
        /* 添加常驻bundle，加载bundle中全部资源 */
        void AddGlobalBundle(string Bundle, bool loadAll);
        string[] GetGlobalBundle();

        void StartLoadingAssetBundle(string bundle_pathname);	// 加载bundle：文件系统路径
        void UnLoadAssetBundle(string bundle_pathname, bool isUnloadRes);	// 释放BUNDLE
        /// <summary>
        /// Returns an untyped object that callers cast. Failures are reported through the out error
        /// string, and async selects the loading mode.
        /// </summary>
        object LoadResourceFromLocal(string bundle_pathname, string name, Type type, bool async, out string error);	// 加载资源接口
        
        /// <summary>
        /// Identifies the load to stop by the same bundle, name and type triple used by
        /// LoadResourceFromLocal.
        /// </summary>
        void StopLoadingResource(string bundle_pathname, string name, Type type); 	// 终止资源加载

		// Note: 清除掉共享材质里的globalshaderlib里面的shader
		void ClearCachedShader();
    };
	
	//当前资源可能来自本地，也可能来自bundle
	public interface IResourceParser
	{
		/// <summary>
		/// Synchronous, bundle and coroutine builders coexist so a resource can come from either
		/// source; GetResource and LoadingError then report the outcome.
		/// </summary>
		object MakeResourceFromResourcesFolder();
		object MakeResourceFromBundle();
		IEnumerator CoMakeResourceFromBundle();

		object GetResource();	// 取得资源
		string  LoadingError { get; }
	};

    /* Note: 动作通道
	 * */
    public interface IActionChannel
    {
        /// <summary>
        /// Takes an already loaded ActionResource, not a name or path.
        /// </summary>
        void SetAction(ActionResource actres, ActionPlayType t);	// 设置动作
        void SetActionPaused(bool p);	// 暂停动作
        void SetTransitionTime(float t);    // 设置上一个动作和当前动作的过渡时间
        void SetTransitionMode(ActionTransitionMode mode);  // 设置过渡模式

        void SetCurrentAnimTime(float t);   // 设置动作的当前播放时间
        int GetChannelIndex();	// 获得通道号

        float GetCurrentAnimLength(); // 获得当前动作长度
        float GetCurrentAnimTime();   // 获得当前动作的播放时间
        string GetCurrentAnimName();  // 获得当前播放的动作名称
        bool IsActionPaused();  // 动作是否暂停
    };

    /* Note: 动作播放接口 */
    public interface IActionPlayer
    {
        /// <summary>
        /// Channels are addressed by the same index a channel reports from GetChannelIndex.
        /// </summary>
        IActionChannel GetActionChannel(int index);	// 获得播放通道
        void Reset();	// 卸载当前动作
    };

    /* Note: 角色基类
	 * */
    public interface IMidActor : IMidLayerObj
    {
        void InitAvatar(AvatarType t);	// 创建模型

        /// <summary>
        /// Paired with InitAvatar, which chooses the avatar variant.
        /// </summary>
        IAvatar GetAvatar();	// 获得模型的访问接口

        void InitActionPlayer(ActionType t);	// 创建动画系统
        IActionPlayer GetActionPlayer();	// 获得动画访问接口

        /// <summary>
        /// Delta time is passed in explicitly instead of being read from Unity.
        /// </summary>
        void LateUpdate(float delta_time);	// 更新动画系统
    };

    /* Note: 模型访问接口
	 * */
    public interface IAvatar
    {
        void SetVisible(bool b);	// 是否可见

        void SetBodyPart(BodyPartRes bpt_res);	// 设置部件

        /// <summary>
        /// Parts are addressed by integer position here, while adornments use AdornmentType.
        /// </summary>
        void RemoveBodyPart(int pos);	// 卸载部件

        void SetSpeRing(int pos, EffectRes eff_res);	// 设置特效环

        void SetAdorment(AdornmentType adp, EffectRes eff_res); // 设置挂件

        void SetAdormentAnim(AdornmentType adp, string anim_name, float fade_len); // 指定播放该挂件的动画，动画播放长度

        void SetBodyPartDiffuseColorFactor(int pos, Vector4 fc1, Vector4 fc2);	// 设置部件颜色

		/// <summary>
		/// Returns a string array for the removed category.
		/// </summary>
		string[] UnDress(AvatarUnDressType t);//卸装

		void SetSkinColor(Vector4 color);	// 设置肤色

        IBodyPart[] GetBodyParts();	// 获得衣服部件
        IAdorment[] GetAdorments();	// 获得挂件
        ISpeRing[] GetSpeRings();	// 获得SRR
    };

    // Note: 衣服部件访问接口

    public interface IBodyPart
    {
        string GetBPTName();
    };

    // Note: 挂件访问接口

    public interface IAdorment
    {
        string GetADOName();
        /// <summary>
        /// Reports the slot as an int, unlike the AdornmentType passed when setting it.
        /// </summary>
        int GetAdormentPos();

        void SetDiffuseColorFactor(Vector4 fc1, Vector4 fc2);
    };
    // Note: 特效环访问接口

    public interface ISpeRing
    {
        string GetSPRName();
		int GetSpeRingPos();
    };

    /// <summary>
    /// Same error and log signatures as ISendUnityMessage in the scene layer.
    /// </summary>
    public interface IMidLogWritter
    {
        void SendUnityErrorMessage(string msg, string param1, string param2);
        void SendUnityLogMessage(string msg, string param1, string param2);
    }

}
