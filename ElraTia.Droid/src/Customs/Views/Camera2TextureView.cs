using Android.Content;
using Android.Util;
using Android.Views;

namespace ElraTia.Droid.Customs.Views
{
    /// <summary>
    /// The texture the Camera2 preview is drawn on, inflated from the test camera layout.
    /// </summary>
    public class Camera2TextureView : TextureView
    {
        public Camera2TextureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
