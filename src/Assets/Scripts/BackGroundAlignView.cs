/*
 * Draws a background image on a textured quad that fills an orthographic camera's view, and swaps
 * the quad's texture between two fixed images and a live webcam feed. Start adds the mesh
 * components and builds the quad. The switch methods change the texture and the UV layout
 * together. Update rebuilds the quad when the screen size changes and keeps the current UVs. The
 * webcam is reached through a MobileWebCamera component on the same object.
 */
using UnityEngine;
using x52mobile;

public class BackGroundAlignView : MonoBehaviour
{
    public const int Image0 = 0;
    public const int Image1 = 1;
    //使用的摄像机
    public Camera TargetCamera;

    //背景材质
    public Material BackgroundMat;

    //背景图片0
    public Texture BackImage0;

    //背景图片1
    public Texture BackImage1;

	private bool mIsCameraBackground;

    protected Mesh mMesh;
    protected MeshRenderer mMeshRenderer;
    protected MeshFilter mMeshFilter;
    protected int mScreenW = Screen.width;
    protected int mScreenH = Screen.height;

    //当前是否使用摄像头图像作为背景
    public bool IsCameraBackground
    {
        get { return mIsCameraBackground; }
        set { mIsCameraBackground = value; }
    }

    //切换背景图
    public void SwitchBackgroundImage(int imageID)
    {
        // mMeshRenderer is assigned in Start, so the switch methods must not run before Start has
        // added the renderer.
        if (mMeshRenderer.material == null)
        {
            return;
        }
        MobileWebCamera camera = GetComponent("MobileWebCamera") as MobileWebCamera;
        if (camera != null)
        {
            // The webcam is stopped before the id is checked. An id other than Image0 or Image1
            // still stops it, but leaves the texture, UVs and flag unchanged.
            camera.StopWebCameraTexture();
        }
        switch (imageID)
        {
            case Image0:
                mMesh.uv = CreateRegularUV();
                mMeshRenderer.material.mainTexture = BackImage0;
                mIsCameraBackground = false;
                break;
            case Image1:
                mMesh.uv = CreateRegularUV();
                mMeshRenderer.material.mainTexture = BackImage1;
                mIsCameraBackground = false;
                break;
        }
    }

    //获得摄像头数目
    public int GetWebCameraNum()
    {
        MobileWebCamera camera = GetComponent("MobileWebCamera") as MobileWebCamera;
        // Needs a MobileWebCamera on this object; without one, camera is null and this line
        // throws.
        return camera.CameraNum;
    }

    //用摄像机图片来做为背景图
    public bool SwitchBackgroundImageToCamera(int cameraIndex)
    {
        if (mMeshRenderer.material == null)
        {
            return false;
        }

        MobileWebCamera camera = GetComponent("MobileWebCamera") as MobileWebCamera;
        WebCamTexture webCameraTexture = camera.GetWebCameraTexture(cameraIndex);
        if (webCameraTexture != null)
        {
            mMeshRenderer.material.mainTexture = webCameraTexture;
            mMesh.uv = CreateWebCameraUV(cameraIndex);
            mIsCameraBackground = true;
            return true;
        }
        Debug.Log("获得摄像头图像失败");
        return false;
    }

    private Vector2[] CreateWebCameraUV(int cameraIndex)
    {
        // Vertex order is bottom-left, bottom-right, top-left, top-right. For index 0, u runs from
        // 1 at the bottom to 0 at the top and v from 0 on the left to 1 on the right, a quarter
        // turn. Any other index uses u from 0 at the bottom to 1 at the top, the same layout
        // flipped vertically.
        if (cameraIndex == 0)
        {
            return new Vector2[4] { new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 0), new Vector2(0, 1) };
        }

        return new Vector2[4] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1) };
    }

    //释放摄像机
    public void ReleaseWebCamera()
    {
        MobileWebCamera camera = GetComponent("MobileWebCamera") as MobileWebCamera;
        camera.ReleaseWebCameraTexture();
    }

    private Vector2[] CreateRegularUV()
    {
        return new Vector2[4] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
    }

    // Use this for initialization
    void Start()
    {
        mMeshFilter = gameObject.AddComponent<MeshFilter>();
        mMeshRenderer = gameObject.AddComponent<MeshRenderer>();
        mMesh = CreateQuadMesh();
        mMeshFilter.mesh = mMesh;
        mMeshRenderer.material = BackgroundMat;
    }

    // Update is called once per frame
    void Update()
    {
        //每次更新，检测分辨率是否有改变，如果改变，则调整四边形区域
        if (mScreenW != Screen.width ||
            mScreenH != Screen.height)
        {
            // The new mesh copies the old UVs so the current image or webcam layout survives the
            // resize. The old mesh is destroyed because a Mesh made with new is not freed when it
            // is dropped.
            Mesh old_mesh = mMesh;
            mMesh = CreateQuadMesh();
            mMesh.uv = old_mesh.uv;
            mMeshFilter.mesh = mMesh;
            Destroy(old_mesh);

            mScreenW = Screen.width;
            mScreenH = Screen.height;
        }
    }

    protected virtual Mesh CreateQuadMesh()
    {
        Mesh mesh = new Mesh();
        mesh.vertices = CreateVB();
        // The triangles (bottom-left, top-left, bottom-right) and (top-left, top-right,
        // bottom-right) wind clockwise when seen from the -z side, which is where the normals
        // point.
        mesh.triangles = new int[6]{0,2,1,
								     2,3,1};

        mesh.normals = new Vector3[4]{-Vector3.forward,
									   -Vector3.forward,
									   -Vector3.forward,
									   -Vector3.forward};

        mesh.tangents = new Vector4[4] { new Vector4(-1, 0, 0, 1),
								     new Vector4(-1, 0, 0, 1),
								     new Vector4(-1, 0, 0, 1),
								     new Vector4(-1, 0, 0, 1) };

        mesh.uv = new Vector2[4] { new Vector2(0, 0),
								    new Vector2(1, 0),
								    new Vector2(0, 1),
								    new Vector2(1, 1) };

        return mesh;
    }

    protected virtual Vector3[] CreateVB()
    {
        //使用camera外围来创建一个四边形
        float halfHeight = TargetCamera.orthographicSize;
        // Size follows orthographic size and aspect, so Update rebuilds the quad on resize. With
        // orthographicSize 5 and aspect 16/9, x spans -8.89 to 8.89 and y spans -5 to 5, at z =
        // nearClipPlane in this object's local space.
        float halfWidth = halfHeight * TargetCamera.aspect;

        //左下角
        Vector3 bottomLeft = new Vector3(-halfWidth, -halfHeight, TargetCamera.nearClipPlane);
        //右下角
        Vector3 bottomRight = new Vector3(halfWidth, -halfHeight, TargetCamera.nearClipPlane);
        //左上角
        Vector3 topLeft = new Vector3(-halfWidth, halfHeight, TargetCamera.nearClipPlane);
        //右上角
        Vector3 topRight = new Vector3(halfWidth, halfHeight, TargetCamera.nearClipPlane);

        return new Vector3[4] { bottomLeft, bottomRight, topLeft, topRight };
    }
}
