using UnityEngine;

namespace IxteTra
{
	/// <summary>
	/// BodyPart基类，所有的BodyPart类型继承于该类
	/// </summary>
	public abstract class BodyPartRes : IMidLayerObj
	{
		public abstract void Release();
	}

    /// <summary>
    /// Action基类，所有的Action类型继承于该类
    /// </summary>
	public abstract class ActionResource : IMidLayerObj
	{
		/// <summary>
		/// 获取Action的Name
		/// </summary>
		/// <returns></returns>
		public abstract string Name();
		/// <summary>
		/// 释放资源
		/// </summary>
		public abstract void Release();
		
		/// <summary>
		/// Subclasses supply these values for each action resource.
		/// </summary>
		public abstract float Length();
		public abstract bool IsRootMotion();
	}

	/// <summary>
	/// SGE Effect基类，为ISGEffetc提供资源数据
	/// </summary>
	public abstract class EffectRes : IMidLayerObj
	{
        /// <summary>
        /// 释放资源
        /// </summary>
		public abstract void Release();
	}

	/// <summary>
	/// Prefab基类
	/// </summary>
	public abstract class PrefabRes : IMidLayerObj
	{
		/// <summary>
		/// 释放资源
		/// </summary>
		public abstract void Release();
	}
}
