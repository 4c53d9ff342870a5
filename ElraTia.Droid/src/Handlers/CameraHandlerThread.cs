/*
 * Starts a named HandlerThread in its constructor and posts IVideoService.OpenCamera to that
 * thread's looper, so the camera opens off the calling thread.
 */
using Android.OS;
using ElraTia.Droid.Services.Interfaces;

namespace ElraTia.Droid.Handlers
{
    public class CameraHandlerThread : HandlerThread
    {
        private readonly IVideoService _videoService;
        private readonly int _width;
        private readonly int _height;

        private Handler _handler;

        public CameraHandlerThread(string name, IVideoService videoService, int width, int height) : base(name)
        {
            _videoService = videoService;
            _width = width;
            _height = height;
            // The thread must be started before Looper is read, since a HandlerThread has no
            // looper until it runs.
            Start();
            _handler = new Handler(Looper);
        }

        public void NotifyCameraOpened()
        {
            // Notify needs the object's monitor held.
            lock (this)
            {
                base.Notify();
            }
        }

        public void OpenCamera()
        {
            // Returns at once; OpenCamera runs later on this thread, in post order.
            _handler.Post(() => _videoService.OpenCamera());
        }
    }
}
