/*
 * Hosts a scene that creates, tracks and removes actors and static scene objects by name, and
 * forwards dress, action and colour requests to the dress and action controllers. A resource
 * loader must be set with SetResourceLoader before EnterEmptyScene, because entering switches the
 * three controllers on with that loader and leaving switches them off. Actors live in two maps at
 * once, the actor map and the scene object map, so one name can't be shared between an actor and a
 * static object. The transform setters and getters check the current camera's name first and then
 * fall back to the scene object map.
 */
using System.Collections.Generic;
using UnityEngine;
using IxteTra;

namespace x52mobile
{
	public class EmptySceneMng : MonoBehaviour, ISceneActorPresentCtrl, ISceneObjectCtrl
	{
		protected bool 									mEntered = false;
		protected IResourceLoader						mLoader	= null;

		/// <summary>
		/// Keyed by instance name; holds static objects and actors alike, so releasing every entry
		/// here also releases the actors.
		/// </summary>
		protected Dictionary<string, ISceneObj> 		mSceneObjs = new Dictionary<string, ISceneObj>();
		/// <summary>
		/// Holds the same actors as mSceneObjs, typed as actors, for the dress, action and
		/// per-frame update paths.
		/// </summary>
		protected Dictionary<string, IX52Actor> 		mX52Actors = new Dictionary<string, IX52Actor>();

		protected X52ActorDressCtrl						mDressCtrl 		= new X52ActorDressCtrl();
		protected X52ActorActionCtrl					mActionCtrl		= new X52ActorActionCtrl();
		protected X52SceneObjLoader						mSceneObjLoader = new X52SceneObjLoader();

		private void Start()
		{}

		private void OnDestroy()
		{}

		public void SetResourceLoader(IResourceLoader loader)
		{
			mLoader = loader;
		}

		/// <summary>
		/// If no loader was set, only mEntered changes and the controllers are not activated.
		/// </summary>
		public void EnterEmptyScene()
		{
			mEntered = true;
			if(mLoader != null)
			{
				mDressCtrl.SetActive(true, mLoader, this);
				mActionCtrl.SetActive(true, mLoader);
				mSceneObjLoader.SetActive(true, mLoader);
			}
		}

		public void LeaveEmptyScene()
		{
			mEntered = false;
			if(mLoader != null)
			{
				mDressCtrl.SetActive(false, mLoader, this);
				mActionCtrl.SetActive(false, mLoader);
				mSceneObjLoader.SetActive(false, mLoader);
			}
		}

		/// <summary>
		/// Clears the actor map first because every actor is also in mSceneObjs; the loop then
		/// destroys each object and unloads its cached resource.
		/// </summary>
		public void ShutDownEmptyScene()
		{
			mX52Actors.Clear();

			// destory all gameobjects and unload resource!
			foreach(ISceneObj scene_obj in mSceneObjs.Values)
			{
				scene_obj.Release(true);
			}
			mSceneObjs.Clear();
		}

		// create scene objects .. 
		public IX52Actor CreateX52ActorInScene(string name, EActorGender gender, bool isPet)
		{
			// A name already used by an actor or by any scene object makes creation return null
			// instead of overwriting the entry.
			if(mX52Actors.ContainsKey(name))
			{
				return null;
			}
			if(mSceneObjs.ContainsKey(name))
			{
				return null;
			}
			X52CommonActor actor = new X52CommonActor();
			actor.Initialize(name, gender, isPet);
			mX52Actors.Add(name, actor);
			mSceneObjs.Add(name, actor);
			return actor;
		}

		public ISceneObj CreateSceneObjInScene(string inst_name, string res_name, string bundle_name)
		{
			if(mSceneObjs.ContainsKey(inst_name))
			{
				return null;
			}
			// The returned object may have no GameObject yet if its bundle is still loading;
			// IsAvaliable stays false until the bundle arrives.
			X52StaticSceneObj scene_obj = mSceneObjLoader.CreateStaticObject(inst_name, res_name, bundle_name);
			mSceneObjs.Add(inst_name, scene_obj);
			return scene_obj;
		}
		
		public void RemoveSceneObjInScene(string name, bool release_res)
		{
			// destroy x52 actor !
			IX52Actor x52actor = null;
			// With release_res true, the actor is first stripped of all dress, and then its scene
			// object entry is released with the same flag.
			if(mX52Actors.TryGetValue(name, out x52actor))
			{
				if(release_res)
				{
					mDressCtrl.UnDressMidActor(x52actor.GetMidActor(), AvatarUnDressType.ALL);
				}
				mX52Actors.Remove(name);
			}
			// destroy scene object
			ISceneObj scene_obj = null;
			// This lookup also finds actors, since they were added here too, so a removed actor is
			// released as well as unmapped.
			if(mSceneObjs.TryGetValue(name, out scene_obj))
			{
				scene_obj.Release(release_res);
				mSceneObjs.Remove(name);
			}
		}

		// editor tool control : actor and scene object
		public void SetSceneObjActive(string obj_name, bool active)
		{
			ISceneObj scene_obj = GetSceneObj(obj_name);
			if(scene_obj != null && scene_obj.IsAvaliable())
			{
				scene_obj.SetActive(active);
				return;
			}
		}
		public void SetSceneObjLookatPt(string obj_name, Vector3 pt)
		{
			// A camera whose name equals obj_name wins over a scene object of the same name; every
			// transform accessor below checks in this order.
			Camera cam = GetCurrentCamera();
			if(cam != null && cam.name == obj_name)
			{
				cam.transform.LookAt(pt);
				return;
			}
			ISceneObj scene_obj = GetSceneObj(obj_name);
			if(scene_obj != null && scene_obj.IsAvaliable())
			{
				scene_obj.GetTransform().LookAt(pt);
				return;
			}
		}
		public void SetSceneObjPosition(string obj_name, Vector3 pos)
		{
			Camera cam = GetCurrentCamera();
			if(cam != null && cam.name == obj_name)
			{
				cam.transform.position = pos;
				return;
			}
			ISceneObj scene_obj = GetSceneObj(obj_name);
			if(scene_obj != null && scene_obj.IsAvaliable())
			{
				scene_obj.GetTransform().position = pos;
				return;
			}
		}
		public Vector3 GetSceneObjPosition(string obj_name)
		{
			Camera cam = GetCurrentCamera();
			if(cam != null && cam.name == obj_name)
			{
				Vector3 cam_pos = new Vector3(cam.transform.position.x, cam.transform.position.y, cam.transform.position.z);
				return cam_pos;
			}
			ISceneObj scene_obj = GetSceneObj(obj_name);
			if(scene_obj != null && scene_obj.IsAvaliable())
			{
				Transform trans = scene_obj.GetTransform();
				Vector3 trans_pos = new Vector3(trans.position.x, trans.position.y, trans.position.z);
				return trans_pos;
			}
			// Returns a zero vector when neither the camera nor an available scene object matches,
			// which can't be told apart from a real origin position.
			return new Vector3();
		}
		public void SetSceneObjRotation(string obj_name, Vector3 rot)
		{
			Camera cam = GetCurrentCamera();
			if(cam != null && cam.name == obj_name)
			{
				cam.transform.eulerAngles = rot;
				return;
			}
			ISceneObj scene_obj = GetSceneObj(obj_name);
			if(scene_obj != null && scene_obj.IsAvaliable())
			{
				scene_obj.GetTransform().eulerAngles = rot;
				return;
			}
		}
		public Vector3 GetSceneObjRotation(string obj_name)
		{
			Camera cam = GetCurrentCamera();
			if(cam != null && cam.name == obj_name)
			{
				Vector3 cam_rot = new Vector3(cam.transform.eulerAngles.x, cam.transform.eulerAngles.y, cam.transform.eulerAngles.z);
				return cam_rot;
			}
			ISceneObj scene_obj = GetSceneObj(obj_name);
			if(scene_obj != null && scene_obj.IsAvaliable())
			{
				Transform trans = scene_obj.GetTransform();
				Vector3 trans_rot = new Vector3(trans.eulerAngles.x, trans.eulerAngles.y, trans.eulerAngles.z);
				return trans_rot;
			}
			return new Vector3();
		}

		// utility functions
		public Camera GetCurrentCamera()
		{
			// Camera.main is preferred; Camera.current is the fallback and may also be null.
			return Camera.main != null ? Camera.main : Camera.current;
		}
		public ISceneObj GetSceneObj(string name)
		{
			ISceneObj scene_obj = null;
			if(mSceneObjs.TryGetValue(name, out scene_obj))
			{
				return scene_obj;
			}
			return null;
		}
		public IX52Actor GetX52Actor(string name)
		{
			IX52Actor x52actor = null;
			if(mX52Actors.TryGetValue(name, out x52actor))
			{
				return x52actor;
			}
			return null;
		}
		public bool IsActorPresentInScene(string name)
		{
			return mX52Actors.ContainsKey(name);
		}

		// controller
		public void SetUnityMessageSender(ISendUnityMessage sender)
		{
			// Only the dress and action controllers receive the sender; the scene object loader
			// doesn't.
			mDressCtrl.SetUnityMessageSender(sender);
			mActionCtrl.SetUnityMessageSender(sender);
		}

		public void SetBodyPartGroup(string actor_name, int group_id, string[,] bpt_bundles)
		{
		}
		public void RemoveActorBodyPart(string actor_name, int pos)
		{
			IX52Actor x52actor = GetX52Actor(actor_name);
			if(x52actor != null)
			{
				mDressCtrl.RemoveBodyPartFromMidActor(pos, x52actor.GetMidActor());
			}
		}

		public void SetActorAdorment(string actor_name, int task_id, int pos, string spe_name, string bundle_path)
		{
			IX52Actor x52actor = GetX52Actor(actor_name);
			if(x52actor != null)
			{
				mDressCtrl.SetAdromentToMidActor(bundle_path, spe_name, task_id, pos, x52actor.GetMidActor());
			}
		}
		public void SetActorSpeRing(string actor_name, int pos, string spe_name, string bundle_path)
		{
			IX52Actor x52actor = GetX52Actor(actor_name);
			if(x52actor != null)
			{
				mDressCtrl.SetSpeRingToMidActor(bundle_path, spe_name, pos, x52actor.GetMidActor());
			}
		}

		public void SetActorAction(string actor_name, string act_name, string bundle_path, float tm, ActionPlayType pt)
		{
			IX52Actor x52actor = GetX52Actor(actor_name);
			if(x52actor != null)
			{
				// Actions always go to the body channel here.
				mActionCtrl.SetActionToMidActor(act_name, bundle_path, (int)ActionChannels.Body, tm, pt, x52actor.GetMidActor());
			}
		}

		public void SetActorSkinColor(string actor_name, Vector4 color)
		{
			IX52Actor x52actor = GetX52Actor(actor_name);
			if(x52actor != null)
			{
				mDressCtrl.SetSkinColorToMidActor(x52actor.GetMidActor(), color);
			}
		}
		public void SetActorDiffuseFactor(string actor_name, int type, int pos, Vector4 fc0, Vector4 fc1)
		{
			IX52Actor x52actor = GetX52Actor(actor_name);
			if(x52actor != null)
			{
				mDressCtrl.SetDiffuseColorToMidActor(x52actor.GetMidActor(), type, pos, fc0, fc1);
			}
		}

		void LateUpdate()
		{
			// for editor!!
			foreach(IX52Actor x52actor in mX52Actors.Values)
			{
				// Advances every registered actor's mid actor by Time.deltaTime once per frame,
				// after all Update calls.
				x52actor.GetMidActor().LateUpdate(Time.deltaTime);
			}
		}
	}
}
