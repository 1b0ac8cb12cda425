/*
 * Drives a video player on a child of an image target. Awake sets up the VideoPlayer hidden and
 * records the starting transform. Static calls from other code enable, play, enlarge or disable
 * it, and Update animates it toward full-screen targets. The static fields hold one controller,
 * and a later Awake replaces them. When preparation completes, the quad is sized against the
 * target's dimensions and the mesh is shown half a second later. ToFullScreen detaches the quad
 * and places it just past the camera's near plane, sized to fill the view; Disable reattaches and
 * resets it.
 */
using belvevik;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuforia;

public class VPController : MonoBehaviour
{
    public static VideoPlayer instance = null;
    
    public CustomRenderTexture renderTexture1;
    public GameObject cameraAR;

    GameObject mImageTarget;
    static MeshRenderer meshRend;
    static VPController vpController;

    Vector3 startPos;
    Vector3 startScale;
    Vector3 startRot;

    Vector3 posNew;
    Vector3 scaleNew;
    Vector3 rotNew;

    float animationSpeed = 15f;

    bool isFull;

    DeviceOrientation orientation;

    public static float targetWidth;
    public static float targetHeight;

    private void Awake()
    {
        mImageTarget = transform.parent.gameObject;
        // The screen stays portrait; landscape is handled by rotating the quad in Update, not the
        // screen.
        Screen.orientation = ScreenOrientation.Portrait;

        vpController = this;

        instance = GetComponent<VideoPlayer>();

        meshRend = GetComponent<MeshRenderer>();
        instance.isLooping = Constants.LOOP_PLAY;
        // Player and mesh start off; SetActive enables the player, and ShowVideo shows the mesh
        // only after preparation.
        instance.enabled = false;
        meshRend.enabled = false;

        instance.renderMode = VideoRenderMode.RenderTexture;

        instance.prepareCompleted += OnPrepareCompleted;
        instance.frame = 0;

        // ResetPosScaleRot restores this recorded transform whenever full screen ends.
        startPos = transform.position;
        startScale = transform.localScale;
        startRot = transform.localRotation.eulerAngles;
    }

    private void Start()
    {
        ResetPosScaleRot();
    }

    void Update()
    {
        if (isFull)
        {
            // The lerp factor is deltaTime times 15, about 0.25 at 60 fps. Each frame covers a
            // quarter of the remaining gap, so the motion eases out.
            float speed = Time.deltaTime * animationSpeed;
            transform.position = Vector3.Lerp(transform.position, posNew, speed);
            transform.localScale = Vector3.Lerp(transform.localScale, scaleNew, speed);

            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
            {
                // ChangeHeight runs only on the frame the orientation changes, switching the
                // target scale between the view's height and width.
                if (orientation != Input.deviceOrientation)
                {
                    ChangeHeight(true);
                }
                if (instance.isPlaying)
                {
                    // Left subtracts 90 degrees about z and right adds 90; the turn applies only
                    // while playing, so a paused video keeps its current rotation.
                    transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(rotNew - new Vector3(0, 0, 90)), speed);
                }
               
            }
            else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                if (orientation != Input.deviceOrientation)
                {
                    ChangeHeight(true);
                }
                if (instance.isPlaying)
                {
                    transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(rotNew + new Vector3(0, 0, 90)), speed);
                }             
            }
            else
            {
                if (orientation != Input.deviceOrientation)
                {
                    ChangeHeight(false);
                }
                orientation = Input.deviceOrientation;
                transform.localRotation = Quaternion.Lerp(transform.localRotation, Quaternion.Euler(rotNew), speed);
            }

            orientation = Input.deviceOrientation;
        }
    }

    private void ResetPosScaleRot()
    {
        // These are only targets for Update while full screen; the quad itself returns to its
        // recorded start transform.
        posNew = Vector3.zero;
        scaleNew = Vector3.one;
        rotNew = new Vector3(90, 0, 0);

        transform.position = startPos;
        transform.localPosition = startPos;
        transform.localScale = startScale;
        transform.localRotation = Quaternion.Euler(startRot);
    }

    public static void SetActive()
    {
        instance.enabled = true;

    }

    public static void SetActive(float width, float height)
    {
        instance.enabled = true;

        // OnPrepareCompleted reads these dimensions, so they must be set before preparation
        // finishes.
        targetHeight = height;
        targetWidth = width;
    }

    public static void Disable()
    {
        if (vpController != null)
        {
            // Reattaching to the image target before the reset makes the start values apply
            // relative to it again.
            vpController.transform.parent = vpController.mImageTarget.transform;
            vpController.isFull = false;
            vpController.ResetPosScaleRot();
            meshRend.enabled = false;
            instance.enabled = false;
            instance.frame = 0;

            // Resets the render texture to its initial content, so the last frame is not shown on
            // the next activation.
            vpController.renderTexture1.Initialize();
        }
    }


    public static void PlayVideo()
    {
        instance.Play();
    }

    public static bool IsActive()
    {
        if (instance != null)
        {
            return instance.enabled;
        }
        return false;
    }

    public static void ToFullScreen()
    {
        vpController.isFull = true;

        Camera cam = vpController.cameraAR.GetComponent<Camera>();

        vpController.transform.parent = null;

        // The quad sits 0.01 beyond the near clip plane so the camera does not clip it.
        float distance = cam.nearClipPlane + 0.01f;
        vpController.posNew = cam.transform.position + (cam.transform.forward * distance);

        vpController.transform.LookAt(cam.transform);
        vpController.rotNew = cam.transform.localRotation.eulerAngles;

        // edge is the visible height at that distance, 2·tan(fov/2)·distance. With fov 60 and near
        // plane 0.3, the distance is 0.31 and edge about 0.358. An aspect of 0.5625 then gives a
        // width of about 0.201, used as a uniform scale.
        float edge = Mathf.Tan((cam.fieldOfView * Mathf.Deg2Rad) * 0.5f) * distance * 2f;
        float width = edge * cam.aspect;
        vpController.scaleNew = new Vector3(width, width, width);
    }

    static void ChangeHeight(bool landscape)
    {
        Camera cam = vpController.cameraAR.GetComponent<Camera>();

        
        float distance = cam.nearClipPlane + 0.01f;
        float edge = Mathf.Tan((cam.fieldOfView * Mathf.Deg2Rad) * 0.5f) * distance * 2f;
        float areaWidth = edge * cam.aspect;
        // In landscape the rotated quad's width runs along the screen's height, so the visible
        // height is used; in portrait the visible width is used.
        if (landscape)
        {
            vpController.scaleNew = new Vector3(edge, edge, edge);
        }
        else
        {
            vpController.scaleNew = new Vector3(areaWidth, areaWidth, areaWidth);
        }
    }

    private void OnPrepareCompleted(VideoPlayer vp)
    {
        if (instance.isPrepared)
        {
            try
            {
                Texture tex = instance.texture;
                if (tex != null)
                {
                    int videoWidth = tex.width;
                    int videoHeight = tex.height;
                    // When target and video have the same orientation, the scale stays one. A
                    // landscape target with a portrait or square video scales by targetHeight; a
                    // portrait target with a landscape video scales by targetWidth. With equal
                    // target sides and a square video, the third branch applies.
                    if (targetWidth >= targetHeight && videoWidth > videoHeight)
                    {
                        instance.transform.localScale = Vector3.one;
                    }
                    else if (targetWidth <= targetHeight && videoWidth < videoHeight)
                    {
                        instance.transform.localScale = Vector3.one;
                    }
                    else if (targetWidth >= targetHeight && videoWidth <= videoHeight)
                    {
                        instance.transform.localScale = new Vector3(targetHeight, targetHeight, 1);
                    }
                    else if (targetWidth <= targetHeight && videoWidth >= videoHeight)
                    {
                        instance.transform.localScale = new Vector3(targetWidth, targetWidth, 1);
                    }
                }
            }
            catch
            {
                BelvevikDebug.LogLine("Error while resize video player");
            }
        }

        // The show coroutine starts even if the player was not prepared or resizing failed.
        StartCoroutine(ShowVideo());
    }

    IEnumerator ShowVideo()
    {
        yield return new WaitForSeconds(0.5f);
        // If Disable is called during the half-second wait, the mesh stays hidden.
        if (instance.enabled)
        {
            meshRend.enabled = true;
        }
    }

    public static void SetMaterialProp(Color alphaColor, bool useAlpha)
    {
        float threshold = Constants.ANDROID_ALPHA_THRESHOLD;

        meshRend.material.SetColor("_keyingColor", alphaColor);
        // When useAlpha is false, the threshold is set to -1 instead of the constant.
        meshRend.material.SetFloat("_keyingThreshold", useAlpha ? threshold : -1f);
    }
}
