/*
 * Enumerates the four phases a camera shake instance can be in.
 */
namespace EZCameraShake
{

    public enum CameraShakeState
    {
		FadingIn,

        FadingOut,

        Sustained,

        Inactive
    }

}
