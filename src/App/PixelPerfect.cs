/*
 * Every physics step recomputes the global screen scale factor from the screen size and, when it
 * has changed, sets the orthographic camera size to match. On mobile screens it also derives a
 * vertical camera offset for tall screens. With alignBottom set, it moves the camera to a fixed
 * origin raised by that offset.
 */
using UnityEngine;

public class PixelPerfect : MonoBehaviour {

    public float factor;
    public float currentScale;
    public float ratio;
    public bool alignBottom = true;

    Vector3 cameraPositionOrigin = new Vector3(2.099591f, 2.706228f, -10);
    Vector3 mobileCameraPositionOrigin = new Vector3(1.99f, 2.98f, -10);

    static float ratio_min = 1.3f;
    static float ratio_max = 1.5f;
    static float mobile_ratio_min = 1.5f;

    public void FixedUpdate () 
    {

        if( GLOBALS.IsMobileScreen == true )
        {
            float height = Screen.height;
            float width = Screen.width;

            ratio = height / width;//h/w

            // Example: a 1080x1920 screen gives ratio 1.777, which is above 1.5, so scaling
            // follows the width and the camera is raised by (1.777 - 1.5) * 2 ≈ 0.56.
            if(ratio >= mobile_ratio_min ) // <=720 x 1280
            {
                GLOBALS.screenScaleFactor = width / GLOBALS.mobileScreenWidth;

                GLOBALS.cameraPositionYOffset = ratio - mobile_ratio_min;
                GLOBALS.cameraPositionYOffset*=2f;
            }
            else 
            {
                GLOBALS.cameraPositionYOffset = 0;

                GLOBALS.screenScaleFactor = height / GLOBALS.mobileScreenHeight;
            }
        }
        else
        {
            float height = UnityEngine.Screen.height;
            float width = UnityEngine.Screen.width;

            float ratio = width / height;
            
            if( ratio >= ratio_min ) // < 800 x 480
            {
                GLOBALS.screenScaleFactor = height / GLOBALS.screenHeight;
            }
            else 
            {
                GLOBALS.screenScaleFactor = width / GLOBALS.screenWidth;
            }
        }

        factor = GLOBALS.screenScaleFactor;
        
        if( factor != currentScale )
        {
            currentScale = factor;
            // Screen height in world units at 100 pixels per unit, halved and divided by the
            // factor; for example, 1920 px at factor 2 gives 4.8.
            camera.orthographicSize = UnityEngine.Screen.height / 100f / (2f * factor);
        }
        
        if( GLOBALS.IsMobileScreen == true && alignBottom == true )
        {
            Vector3 position = mobileCameraPositionOrigin;
            position.y+=GLOBALS.cameraPositionYOffset;

            transform.position = position;
        }

    }
}
