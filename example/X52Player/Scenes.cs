// The scenes of the X52 mobile client, composed in code as the Unity editor's scene files would hold them.
using System;
using System.IO;
using UnityEngine;
using IxteTra;
using x52mobile;

public static class X52Scenes
{
    // The project's src/Assets, found upward from the executable or the current directory.
    public static string FindDataPath()
    {
        foreach (string start in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string assets = Path.Combine(d.FullName, "src", "Assets");
                if (Directory.Exists(assets))
                {
                    return assets.Replace('\\', '/');
                }
            }
        }
        return null;
    }

    // forceGC: ResourceMonitor's ForceGC, the inspector toggle that shows its GC button
    public static void Register(string resUrl, bool forceGC = false)
    {
        Host.RegisterScene("scene_entry", () => ComposeEntry(forceGC));
        Host.RegisterScene("empty", () => NewObject("MsgDispatcher", null).AddComponent<MsgDispatcher>());
        Host.RegisterScene("test", () =>
        {
            TestX52_NOGUI test = NewObject("TestX52_NOGUI", null).AddComponent<TestX52_NOGUI>();
            if (!string.IsNullOrEmpty(resUrl))
            {
                test.URLPrefix = resUrl;
            }
        });
    }

    static GameObject NewObject(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
        }
        return go;
    }

    static void ComposeEntry(bool forceGC)
    {
        // cameras: the main one stays in every mode (the empty scene uses Camera.main)
        GameObject mainCamObj = NewObject("MainShowCamera", null);
        mainCamObj.tag = "MainCamera";
        Camera mainCam = mainCamObj.AddComponent<Camera>();

        // resource loader
        GameObject defResObj = NewObject("DefaultResLoader", null);
        DefaultResLoader defRes = defResObj.AddComponent<DefaultResLoader>();
        defRes.MidLayerComponent = defResObj.AddComponent<MidLayerComponent>();

        // main room: MainShowRoom with its camera controller
        GameObject mainRoomObj = NewObject("MainShowRoom", null);
        MainShowRoom mainRoom = mainRoomObj.AddComponent<MainShowRoom>();
        mainRoom.DefResLoader = defRes;
        MainCameraController camCtrl = mainRoomObj.AddComponent<MainCameraController>();
        camCtrl.CurrentCamera = mainCamObj.transform;
        camCtrl.CameraTarget = NewObject("CameraTarget", mainRoomObj).transform;

        // dress room and empty scene: inactive until their mode is entered
        GameObject dressRoomObj = NewObject("DressRoomMng", null);
        DressRoomMng dressRoom = dressRoomObj.AddComponent<DressRoomMng>();
        dressRoom.ResourceLoaderObj = defResObj;
        dressRoom.CurrentCamera = mainCam;
        dressRoomObj.SetActive(false);

        GameObject emptyObj = NewObject("EmptySceneMng", null);
        emptyObj.AddComponent<EmptySceneMng>();
        emptyObj.SetActive(false);

        // choose-actor: its own camera and two actors
        GameObject chooseObj = NewObject("ChangeActorMng", null);
        ChangeActorMng changeActor = chooseObj.AddComponent<ChangeActorMng>();
        GameObject chooseCamObj = NewObject("ChooseActorCamera", chooseObj);
        chooseCamObj.transform.position = new Vector3(0, 1, -4.2f);
        changeActor.CurrentCamera = chooseCamObj.AddComponent<Camera>();
        changeActor.ActorLeft = NewObject("ActorLeft", chooseObj);
        changeActor.ActorRight = NewObject("ActorRight", chooseObj);

        // static objects: light, background camera, background with web camera
        GameObject staticObjs = NewObject("SceneStaticObjects", null);
        NewObject("Directional light", staticObjs).AddComponent<Light>();
        GameObject bgCamObj = NewObject("Camera", staticObjs);
        Camera bgCam = bgCamObj.AddComponent<Camera>();
        bgCam.orthographic = true;
        bgCam.depth = -1;
        GameObject bgObj = NewObject("Background", staticObjs);
        BackGroundAlignView bg = bgObj.AddComponent<BackGroundAlignView>();
        bg.TargetCamera = bgCam;
        bg.BackgroundMat = new Material(Shader.Find("Diffuse"));
        bg.BackImage0 = new Texture2D(4, 4);
        bg.BackImage1 = new Texture2D(4, 4);
        bgObj.AddComponent<MobileWebCamera>();

        // the monitor's frame rate comes before the scene logic's, which LockFrameRate sets
        GameObject monitorObj = NewObject("ResourceMonitor", null);
        ResourceMonitor monitor = monitorObj.AddComponent<ResourceMonitor>();
        monitor.DebugText = monitorObj.AddComponent<GUIText>();
        monitor.ForceGC = forceGC;

        // scene logic
        GameObject logicObj = NewObject("SceneLogicController", null);
        SceneLogicController logic = logicObj.AddComponent<SceneLogicController>();
        logic.ChooseSceneObjs = chooseObj;
        logic.MainSceneObjs = mainRoomObj;
        logic.DressRoomObjs = dressRoomObj;
        logic.EmptySceneObjs = emptyObj;
        logic.DefResLoaderObj = defResObj;
        logic.SceneStaticObjs = staticObjs;

        NewObject("SetActorPoseRole", null).AddComponent<SetActorPoseRole>();
        NewObject("SetActorPosePet", null).AddComponent<SetActorPosePet>();

        // the native side's entry point
        MsgDispatcher dispatcher = NewObject("MsgDispatcher", null).AddComponent<MsgDispatcher>();
        dispatcher.MainSceneMng = mainRoomObj;
        dispatcher.MainShowObject = mainRoomObj;
        dispatcher.DebugText = monitor.DebugText;
        dispatcher.SceneLogicObj = logicObj;
        dispatcher.DefaultResLoaderObj = defResObj;
    }
}
