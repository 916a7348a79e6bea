/*
 * Declares the scene-facing API, which addresses every object by its name string. ISceneObjectCtrl
 * creates, removes, activates and places objects and X52 actors. ISceneActorPresentCtrl dresses,
 * animates and colours actors that already exist. Both accept an ISendUnityMessage sender for
 * notifications. IX52Actor adds gender and a link to the IxteTra middle-layer actor on top of the
 * basic scene object.
 */
using UnityEngine;

using System.Security;


namespace x52mobile
{
    /// <summary>
    /// Three default outfits per gender.
    /// </summary>
    public enum DefDressType
    {
        MALE_0,
        MALE_1,
        MALE_2,
        FEMALE_0,
        FEMALE_1,
        FEMALE_2,
    }
    /// <summary>
    /// Female comes first here (0), unlike ResSex where MALE is 0; EACTOR_GENDER_END equals 2, the
    /// number of genders.
    /// </summary>
    public enum EActorGender
    {
		
        Female,
        Male,
        EACTOR_GENDER_END,
		
    };

    public enum ResSex
    {
        MALE,
        FEMALE,
    }
	
    /// <summary>
    /// Every message carries a name plus two string parameters.
    /// </summary>
    public interface ISendUnityMessage
    {
        void SendUnityMessage( string msg, string param1, string param2 );
        void SendUnityErrorMessage(string msg, string param1, string param2);
        void SendUnityLogMessage(string msg, string param1, string param2);
    };
	
    public interface ISceneObj
    {
        string GetName();	// 对象名称
        bool IsAvaliable(); // 对象是否有效，即是否被销毁    
		
        void SetActive(bool active); // 如果对象设置为不活动，则渲染系统会跳过该对象的RENDER到管线的记号，不会执行后面的PROCESS
		
        bool IsActive();	// 是否对象是处于活动状态

        // 场景坐标系，用坐标矩阵，包含坐标和旋转部分，在x52里面的坐标系可以不用比例SCALE，直接通过坐标获得单位矩阵就行
        Transform GetTransform();
        void Release(bool delete_res);// 销毁场景对象，如果delete_res为真，则同时卸载掉UNITY3D和NGUI的资源，否则只销毁场景对象的REFERENCE
    };
	
    public interface ISceneObjectCtrl
    {
		
        void SetUnityMessageSender(ISendUnityMessage sender ); // 挂载消息通知器
		
        /// <summary>
        /// One call creates both people and pets; isPet chooses which.
        /// </summary>
        IX52Actor CreateX52ActorInScene(string name, EActorGender gender, bool isPet);	// 创建X52 生物（人物角色 和 宠物）
		
        ISceneObj CreateSceneObjInScene(string inst_name, string res_name, string bundle_name); // 创建简单场景物体

// 将场景物体或生物对象从场景中移除，并销毁， 此处的DISPOSE如果为真，建议通过释放bundle操作同时释放掉bundle中unity3d/ngui的资源（如果是NGUI的组件，需要调用判有效才可以对外部全局变量加以引用，否则就不要进行引用，不应该引用）
        void RemoveSceneObjInScene(string name, bool release_res);
        void SetSceneObjActive(string obj_name, bool active);

        void SetSceneObjLookatPt(string obj_name, Vector3 pt);  // 使看到的物体总是朝向本地摄像机
        /// <summary>
        /// Objects are addressed by name, so names must be unique in the scene for these setters to
        /// be unambiguous.
        /// </summary>
        void SetSceneObjPosition( string obj_name, Vector3 pos ); // 以对象为名，设置对象的坐标
        Vector3 GetSceneObjPosition( string obj_name );

        void SetSceneObjRotation(string obj_name, Vector3 rot);   
        Vector3 GetSceneObjRotation(string obj_name);

        Camera GetCurrentCamera();	
    };
    
    public interface ISceneActorPresentCtrl
    {
        bool IsActorPresentInScene(string name);	// 检验场景里是否存在该模型
		
        void SetUnityMessageSender(ISendUnityMessage sender);	

        /// <summary>
        /// Bundles arrive as a rectangular two-dimensional string array, not a flat list.
        /// </summary>
        void SetBodyPartGroup(string actor_name, int group_id, string[ , ] bpt_bundles ); // 设置部件组

        void RemoveActorBodyPart(string actor_name, int pos);	// 卸装

        void SetActorAdorment(string actor_name, int task_id, int pos, string spe_name, string bundle_path);	// 设置挂件（需要描述在哪个场景里面，任务ID实际上是角色ID）

// 设置特效环（需要描述在哪个场景里面，任务ID实际上是角色ID），可以用来配置眼睛的在贴图，比如角色索引ID，通过脸部BONE可以获得上面按照要求进行角色面部特征的调整
        void SetActorSpeRing(string actor_name, int pos, string spe_name, string bundle_path);

        void SetActorAction(string actor_name, string act_name, string bundle_path, float tm, IxteTra.ActionPlayType pt);	// 设置角色动作
        void SetActorSkinColor(string actor_name, Vector4 color);	// 设置角色肤色

        /// <summary>
        /// type and pos select the part, using integer codes rather than the IxteTra enums.
        /// </summary>
        void SetActorDiffuseFactor(string actor_name, int type, int pos, Vector4 fc0, Vector4 fc1);	// 设置角色部件颜色
    };
	
    public interface IX52Actor : ISceneObj 
    {
        EActorGender GetGender();
		
        /// <summary>
        /// Bridges the scene object to its IxteTra actor, which exposes the avatar and action
        /// player.
        /// </summary>
        IxteTra.IMidActor GetMidActor();
    };
}
